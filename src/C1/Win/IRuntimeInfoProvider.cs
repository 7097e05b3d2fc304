/*
 * Internal contract with one parameterless method that returns runtime support information as a
 * string.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace C1.Win
{
	internal interface IRuntimeInfoProvider
	{
		string GetRuntimeSupportInfo();
	}
}
