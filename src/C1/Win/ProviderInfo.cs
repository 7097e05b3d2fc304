using System;
using System.ComponentModel;

namespace C1.Win
{
	/// <summary>The licence provider of the components.</summary>
	internal class ProviderInfo : LicenseProvider
	{
		/// <summary>What a licence key grants, as read by ParseLicenseKey.</summary>
		internal class LicenseKeyInfo
		{
			private bool _isWAppInfo;
			private bool _hasWebLicense;

			internal LicenseKeyInfo(bool isWAppInfo, bool hasWebLicense)
			{
				_isWAppInfo = isWAppInfo;
				_hasWebLicense = hasWebLicense;
			}

			/// <summary>True for an evaluation key.</summary>
			internal bool IsWAppInfo
			{
				get { return _isWAppInfo; }
			}

			/// <summary>True if the key licenses use in web applications.</summary>
			internal bool HasWebLicense
			{
				get { return _hasWebLicense; }
			}
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			throw new NotImplementedException();
		}

		internal static LicenseKeyInfo ParseLicenseKey(string licenseKey)
		{
			throw new NotImplementedException();
		}

		internal static void ShowAboutBox(Component component)
		{
			throw new NotImplementedException();
		}
	}
}
