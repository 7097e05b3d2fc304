using System.ComponentModel;
using App.Data;
using C1.Data.Designer.GUI;
using C1.Win;
using Xunit;

namespace C1.Data.Tests
{
	public class LicenceTests
	{
		private class EvaluatedDataSet : C1DataSet
		{
			internal bool WebLimits
			{
				get { return WAppInfoEnabled; }
			}
		}

		[Fact]
		public void DesignerProgramIsRefused()
		{
			Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(MainForm), null));
		}

		[Fact]
		public void DataSetOutsideWebRunsInEvaluationWithoutWebLimits()
		{
			EvaluatedDataSet dataSet = new EvaluatedDataSet();
			Assert.False(dataSet.WebLimits);

			License licence = LicenseManager.Validate(typeof(C1DataSet), dataSet);
			ProviderInfo.LicenseKeyInfo info = ProviderInfo.ParseLicenseKey(licence.LicenseKey);
			Assert.False(info.IsWAppInfo);
			Assert.False(info.HasWebLicense);
		}
	}
}
