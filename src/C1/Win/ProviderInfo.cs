using System;
using System.ComponentModel;

namespace C1.Win
{
	/// <summary>The licence provider of the components.</summary>
	internal class ProviderInfo : LicenseProvider
	{
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			throw new NotImplementedException();
		}
	}
}
