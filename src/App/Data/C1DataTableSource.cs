/*
 * A licensed data-table component that validates its license when constructed and releases it on
 * dispose. It exposes the base class's data set typed as C1DataSet, and the base DiagramEntityName
 * as TableView. The assembly captured when the instance was created is returned through
 * GetCallingAssembly.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Reflection;
using C1.Win;

using C1.Util.Localization;

namespace App.Data
{
    [ToolboxBitmap(typeof(C1DataTableSource))]
    [LicenseProvider(typeof(ProviderInfo))]
    public class C1DataTableSource:BaseDataTableSource, ICallingAssemblyProvider
	{
		private License license = null;
		/// <summary>
		/// The initializer runs inside the constructor, so this records the assembly of the code
		/// that created the instance, not the assembly that later calls GetCallingAssembly.
		/// </summary>
		private Assembly _runAssm = System.Reflection.Assembly.GetCallingAssembly();

		public C1DataTableSource() : base()
		{
			// LicenseManager.Validate throws a LicenseException when no valid license is granted,
			// so construction fails in that case.
			license = LicenseManager.Validate(typeof(C1DataTableSource), this);
		}
		
		protected override void Dispose(bool disposing)
		{
			if( license != null )
			{
				license.Dispose();
				// Clearing the field makes a repeated Dispose call skip the license.
				license = null;
			}

			base.Dispose( disposing );
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual Assembly GetCallingAssembly()
		{
			return _runAssm;
		}

		/// <summary>
		/// Gets or sets the C1DataSet to which this component belongs
		/// </summary>
		[LocalizedDescription("C1DataTableSource.DataSet", "Gets or sets the C1DataSet to which this component belongs."), 
		LocalizedCategory("Schema")]
		new public C1DataSet DataSet
		{
			get
			{
				// The cast throws InvalidCastException if the base class holds a data set that is
				// not a C1DataSet.
				return (C1DataSet) base.DataSet;
			}
			set
			{
				base.DataSet = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the table view represented by this component
		/// </summary>
		[LocalizedDescription("C1DataTableSource.TableView", "Gets or sets the name of the table view represented by this component."), 
		LocalizedCategory("Schema"),
        Editor("C1.Data.Design.DiagramEntityNameEditor, C1.Data.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public string TableView
		{
			get
			{
				return DiagramEntityName;
			}
			set
			{
				DiagramEntityName = value;
			}
		}
	}
}
