/*
 * Internal contract with one parameterless method that returns an Assembly.
 */
using System.Reflection;
using System.Drawing.Design;

namespace C1.Win
{
	internal interface ICallingAssemblyProvider
	{
		Assembly GetCallingAssembly();
	}
}
