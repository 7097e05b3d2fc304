using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace C1.Win
{
	/// <summary>
	/// The licence provider of the components. There is no licence key: the runtime components
	/// get an evaluation licence, and design-time use (the designer program, or a design-time
	/// licence context) is refused.
	/// </summary>
	internal class ProviderInfo : LicenseProvider
	{
		// The key of the evaluation licence names where the component runs; it grants nothing.
		private const string EvaluationKey = "Evaluation";
		private const string WebEvaluationKey = "Evaluation;WebApplication";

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

			/// <summary>True when the licence was given to a component running in a web application.</summary>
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

		/// <summary>The licence of an unlicensed copy, which runs in evaluation mode.</summary>
		private class EvaluationLicense : License
		{
			private string _key;

			internal EvaluationLicense(string key)
			{
				_key = key;
			}

			public override string LicenseKey
			{
				get { return _key; }
			}

			public override void Dispose()
			{
			}
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			// The designer program and design-time use need a licence, and there is none.
			if (context.UsageMode == LicenseUsageMode.Designtime || typeof(Form).IsAssignableFrom(type))
			{
				if (allowExceptions)
					throw new LicenseException(type);
				return null;
			}
			return new EvaluationLicense(System.Web.Hosting.HostingEnvironment.IsHosted ? WebEvaluationKey : EvaluationKey);
		}

		/// <summary>No key carries a web licence; the evaluation key tells whether it was given in a web application.</summary>
		internal static LicenseKeyInfo ParseLicenseKey(string licenseKey)
		{
			return new LicenseKeyInfo(licenseKey == WebEvaluationKey, false);
		}

		internal static void ShowAboutBox(Component component)
		{
			Assembly assembly = component.GetType().Assembly;
			AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
			string name = product != null ? product.Product : assembly.GetName().Name;
			MessageBox.Show(
				string.Format(C1.Util.Localization.Localizer.Text("{0}\nVersion {1}\n\n{2}: this copy is not licensed and runs in evaluation mode."),
					name, assembly.GetName().Version, component.GetType().Name),
				C1.Util.Localization.Localizer.Text("About ") + name, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
