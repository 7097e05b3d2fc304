/*
 * Edits a table's select command in the property grid. For stored procedure commands it shows a
 * drop-down list of the procedures available through the table's connection; for any other command
 * type it opens a modal SQL text form. Command type, connection type and connection string are
 * read from the edited instance, trying IExpressTable before DbTable.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using App.Data;
using C1.Data.SchemaObjects;
using System.Collections.Specialized;

namespace C1.Data.Design
{
	public class SelectSqlEditor: UITypeEditor
	{
		/// <summary>
		/// Set only while the drop-down is open, so that the list's Click handler can close it.
		/// </summary>
		private IWindowsFormsEditorService edSvc;

		/// <summary>
		/// Without a context the instance is unknown, so the modal text editor is used.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context == null)
			{
				return UITypeEditorEditStyle.Modal;
			}
			SchemaObjects.CommandTypeEnum eCmdType = GetSelectCommandType(context.Instance);
			if (eCmdType == SchemaObjects.CommandTypeEnum.StoredProcedure)
			{
				return UITypeEditorEditStyle.DropDown;
			}
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{ 
			if (context == null)
			{
				return value;
			}

			SchemaObjects.CommandTypeEnum eCmdType = GetSelectCommandType(context.Instance);

			if(eCmdType == SchemaObjects.CommandTypeEnum.StoredProcedure)
			{
				edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (edSvc == null)
				{
					return value;
				}

				ListBox lbTemp = new ListBox();
				// With no usable instance, the lookup gets OleDb and an empty connection string.
				StringCollection strs = SchemaImporter.GetStoredProcedures(
					GetConnectionType(context.Instance),
					GetInternalConnectionString(context.Instance));
				foreach (string str in strs)
				{
					lbTemp.Items.Add(str);
				}
				// Sorting happens before IndexOf, so the current value is found at its sorted
				// position.
				lbTemp.Sorted = true;
				lbTemp.Click += new EventHandler(this.Selected);
				lbTemp.BorderStyle = System.Windows.Forms.BorderStyle.None;
				int iIndex = -1;
				if (value != null)
				{
					iIndex = lbTemp.Items.IndexOf((string)value);
				}
				if (iIndex > -1)
				{
					lbTemp.SelectedIndex = iIndex;
				}

				// DropDownControl returns only once the drop-down closes, either through Selected
				// or when the user leaves it.
				edSvc.DropDownControl(lbTemp);
				edSvc = null;
				// With nothing selected the old value is kept, so closing without choosing changes
				// nothing.
				if (lbTemp.SelectedItem == null) 
				{
					return value;
				} 
				else 
				{
					return lbTemp.Items[lbTemp.SelectedIndex];
				}
			}
			else
			{
				SelectSqlEditorForm frm = new SelectSqlEditorForm();
				frm.sqlTextBox.Text = value != null ? value.ToString() : "";
				if(frm.ShowDialog() == DialogResult.OK)
				{
					// The text replaces the value only when OK was pressed and the text differs
					// from the old value.
					if(!frm.sqlTextBox.Text.Equals(value))
					{
						return frm.sqlTextBox.Text;
					}
				}
				return value;
			}
		}

		/// <summary>
		/// Null or any instance that is neither IExpressTable nor DbTable falls back to Text, which
		/// selects the modal editor.
		/// </summary>
		private C1.Data.SchemaObjects.CommandTypeEnum GetSelectCommandType(object instance)
		{
			if (instance == null)
			{
				return CommandTypeEnum.Text;
			}
			IExpressTable expressTable = instance as IExpressTable;
			if(expressTable != null) 
			{
				return expressTable.CommandType;
			}

			DbTable dt = instance as DbTable;
			if (dt != null)
			{
				return dt.SelectCommandType;
			}
			return CommandTypeEnum.Text;
		}

		private C1.Data.SchemaObjects.ConnectionTypeEnum GetConnectionType(object instance)
		{
			if (instance == null)
			{
				return C1.Data.SchemaObjects.ConnectionTypeEnum.OleDb;
			}
			IExpressTable expressTable = instance as IExpressTable;
			if(expressTable != null) 
			{
				return expressTable.ConnectionType;
			}

			DbTable dt = instance as DbTable;
			if (dt != null && dt.Connection != null)
			{
				return dt.Connection.ConnectionType;
			}
			return C1.Data.SchemaObjects.ConnectionTypeEnum.OleDb;
		}
		
		private string GetInternalConnectionString(object instance)
		{
			if (instance == null)
			{
				return "";
			}
			IExpressTable expressTable = instance as IExpressTable;
			if(expressTable != null) 
			{
				return expressTable.InternalConnectionString;
			}

			DbTable dt = instance as DbTable;
			if (dt != null && dt.Connection != null)
			{
				return dt.Connection.ConnectionString;
			}
			return "";
		}

		private void Selected(object sender, EventArgs e)
		{
			
			// Any click in the list closes the drop-down, so the item under the click becomes the
			// result.
			edSvc.CloseDropDown();
		}
	}
}
