using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>
	/// Drop-down editor of a name property: a list of the names that the property takes from the
	/// schema of the component being edited; a click picks one.
	/// </summary>
	public abstract class NameListEditor : UITypeEditor
	{
		private IWindowsFormsEditorService edSvc;

		/// <summary>Adds the names that the property of instance can take.</summary>
		protected abstract void AddNames(object instance, IList names);

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || provider == null)
			{
				return value;
			}
			edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null)
			{
				return value;
			}
			ListBox lbTemp = new ListBox();
			lbTemp.BorderStyle = System.Windows.Forms.BorderStyle.None;
			lbTemp.Sorted = true;
			AddNames(context.Instance, lbTemp.Items);
			lbTemp.SelectedIndex = value != null ? lbTemp.Items.IndexOf(value) : -1;
			lbTemp.Click += new EventHandler(this.Selected);
			edSvc.DropDownControl(lbTemp);
			edSvc = null;
			// Nothing selected means the user dismissed the list, so the old value is kept.
			return lbTemp.SelectedItem == null ? value : lbTemp.SelectedItem;
		}

		private void Selected(object sender, EventArgs e)
		{
			edSvc.CloseDropDown();
		}

		/// <summary>The table views of the data set definition that dataSet is based on.</summary>
		protected static void AddTableViews(C1DataSet dataSet, IList names)
		{
			if (dataSet == null)
			{
				return;
			}
			dataSet.EnsureSchema();
			if (dataSet.Diagram != null)
			{
				foreach (TableView tableView in dataSet.Diagram.TableViews)
				{
					names.Add(tableView.Name);
				}
			}
		}
	}
}
