/*
 * Adapts the base collection editor to a table's field collection. It covers adding, removing with
 * confirmation, renaming, sorting, swapping, clipboard copy and paste, and the icon for each
 * field. The first call to BeforeEdit adds a retrieve-fields drop-down button to the editor
 * toolbar when the table is a DbTable. That button's menu items and OnCustomAction all go through
 * PerformRetrieveNewFieldsAction, which checks the table's connection and data source before
 * asking the designer to reload the fields. AfterEdit then tells the designer which kind of table
 * changed, so it can refresh.
 */
using System;
using C1.Data.SchemaObjects;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Collections;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using App.Data;

namespace C1.Data.Designer
{
	/// <summary>
	/// Summary description for FieldCollectionEditor.
	/// </summary>
	public class FieldCollectionEditor : BaseCollectionEditor
	{
        /// <summary>
        /// Makes BeforeEdit add the toolbar button only once per editor instance, even when it is
        /// called again.
        /// </summary>
        private bool _HandlerAdded = false;
        public FieldCollectionEditor(System.Type type) : base(type)
        {
            // Turns on renaming in the base editor and sets the caption shown for the field list.
            _enableRename = true;
            _caption = Consts.strFields2;
        }

        public override void BeforeEdit()
        {
            if (_HandlerAdded == false)
            {
                TableFieldCollection tableFields = (TableFieldCollection)_collection;
                // Only database tables get the retrieve button. The flag below is set for other
                // tables too, so the check is not repeated for them.
                if (tableFields.Table is DbTable)
                {
                    ToolBarButton separator = new ToolBarButton("");
                    ContextMenu ctxmenu = new ContextMenu();
                    // The default entry retrieves all fields, passing mode true. The second entry
                    // passes false.
                    MenuItem defaultItem = ctxmenu.MenuItems.Add(Consts.strRetrieveAllFields, new EventHandler(this.OnRetrieveAllFieldsClick));
                    defaultItem.DefaultItem = true;
                    ctxmenu.MenuItems.Add(Consts.strRetrieveNewFields, new EventHandler(this.OnRetrieveNewFieldsClick));
                    separator.Style = ToolBarButtonStyle.Separator;
                    _ctrlEditor.toolBar.Buttons.Add(separator);
                    ToolBarButton btn = new ToolBarButton("");
                    btn.Style = ToolBarButtonStyle.DropDownButton;
                    btn.ImageIndex = Consts.imgRetrieveFields;
                    btn.ToolTipText = Consts.strRetrieveFields;
                    btn.DropDownMenu = ctxmenu;
                    _ctrlEditor.toolBar.Buttons.Add(btn);
                }
                _HandlerAdded = true;
            }
        }
		
		/// <summary>
		/// The kind of field created follows the table kind. Each new field starts as a string and
		/// gets a prefixed name that is unique in the collection. For a table that is neither kind,
		/// null is returned and nothing is added.
		/// </summary>
		public override object AddItem(){
			TableFieldCollection tableFields = (TableFieldCollection)_collection;
            TableField fld = null;

            if (tableFields.Table is DbTable)
            {
                fld = new DbTableField((Table)null);
                fld.Type = typeof(string);
                fld.Name = Schema.GetUniqueName(tableFields, Consts.strTableField + "_", Consts.strTableField);
                tableFields.Add(fld);
            }

            if (tableFields.Table is CompositeTable)
            {
                fld = new CompositeTableField((CompositeTable)null);
                fld.Type = typeof(string);
                fld.Name = Schema.GetUniqueName(tableFields, Consts.strCompositeTableField + "_", Consts.strCompositeTableField);
                tableFields.Add(fld);
            }

            return fld;
        }

        public override bool RemoveItem(object obj){
            // A referenced field needs the user's confirmation, and answering No cancels the
            // removal.
            if(C1DataSchemaManager.IsFieldReferenced((TableField)obj, true) == true)
            {
                DialogResult result = MessageBox.Show(string.Format(Consts.strFieldInUse, obj), Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if(result == DialogResult.No)
                {
                    return false;
                }
            }

            TableFieldCollection tableFields = (TableFieldCollection)_collection;
            TableField fld = (TableField)obj;
            int indx = tableFields.IndexOf(fld);
            // A field that is not in the collection reports failure and leaves the collection
            // unchanged.
            if(indx > -1)
            {
                tableFields.RemoveAt(indx);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Every custom toolbar action runs the retrieve-all path.
        /// </summary>
        public override bool OnCustomAction(ToolBarButton btn){
            return PerformRetrieveNewFieldsAction(true);
        }

        public override string GetItemText(object obj) 
        {
            return ((TableField)obj).Name;
        }

        public override void CopyItemsToClipboard(ArrayList items) 
        {
            MainForm.Designer.ClipboardManager.CopyEntityFields(items);
        }

        public override void PasteFromClipboard() 
        {
            MainForm.Designer.ClipboardManager.Paste(MainForm.CurrentSchema, _collection);
        }

        /// <summary>
        /// Each table kind has its own designer notification, and a table of any other kind
        /// triggers none.
        /// </summary>
        public override void AfterEdit() 
        {
            TableFieldCollection tableFields = (TableFieldCollection)_collection;
            Table table = tableFields.Table;
            if (table is DbTable) 
            {
                MainForm.Designer.DbTableChanged((DbTable)table);
            }
            else if (table is CompositeTable) 
            {
                MainForm.Designer.CompositeTableChanged((CompositeTable)table, true, null);
            }
        }

        /// <summary>
        /// Names are compared without regard to case, and the field being renamed is skipped.
        /// Example: with fields "Id" and "Name", renaming "Name" to "ID" is rejected, while
        /// renaming "Name" to "NAME" is accepted.
        /// </summary>
        public override bool RenameItem(object obj, string newName){
            Table table = ((TableField)obj).Table;
            bool found = false;
            for(int i = 0; i < table.Fields.Count; i++)
            {
                if(string.Compare(table.Fields[i].Name, newName, true) == 0)
                {
                    if(table.Fields[i] != obj)
                    {
                        found = true;
                        break;
                    }
                }
            }
            if(!found)
            {
                ((TableField)obj).Name = newName;
            }
            return !found;
        }

        public override int GetObjectId(object obj)
        {
            TableField field = (TableField)obj;
            // Icons are chosen in priority order: a free primary-key field, then a primary key,
            // then a bound field, and a calculated field otherwise.
            if(C1DataSchemaManager.IsFreePrimaryKeyField(field))
            {
                return Consts.imgLockedTableField;
            }
            else if(field.PrimaryKey)
            {
                return Consts.imgKeyTableField;
            }
            else if(field.Bound)
            {
                return Consts.imgTableField;
            }
            else
            {
                return Consts.imgCalcField;
            }
        }

        public override int GetNewObjectId()
        {
            return Consts.imgNewTableField;
        }

        public override bool CanPaste()
        {
            return MainForm.Designer.ClipboardManager.Paste(MainForm.CurrentSchema, _collection, true);
        }

        public override bool CanCopy(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only a composite field can be refused. That happens when it is a free primary-key field
        /// and no other field in the same table points at the same TableViewField. Every field of
        /// that table is cast to CompositeTableField.
        /// </summary>
        public override bool CanRemove(object obj)
        {
            TableField fld = (TableField) obj;
            if (fld is CompositeTableField) 
            {
                CompositeTableField tableField = (CompositeTableField)fld;
                bool lastField = true;
                for (int i = 0; i < tableField.Table.Fields.Count; i++) 
                {
                    CompositeTableField testTableField = (CompositeTableField)tableField.Table.Fields[i];
                    if (testTableField != tableField && testTableField.TableViewField == tableField.TableViewField) 
                    {
                        lastField = false;
                        break;
                    }
                }
                if (C1DataSchemaManager.IsFreePrimaryKeyField((TableField)obj)) 
                {
                    if (lastField) 
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override void DoSwap(int index1, int index2) 
        {
            TableFieldCollection fields = (TableFieldCollection)_collection;
            TableField fld1 = (TableField)fields[index1];
            TableField fld2 = (TableField)fields[index2];
            fields.SwapItems(index1, index2);
        }

        /// <summary>
        /// A selection sort by Name using string.CompareTo. Example: b, c, a becomes a, c, b after
        /// the first pass and a, b, c after the second. The comparison is strict, so among equal
        /// names the first one found stays put.
        /// </summary>
        public override void Sort() 
        {
            TableFieldCollection fields = (TableFieldCollection)_collection;
            for (int i = 0; i < fields.Count; i++) 
            {
                TableField curfield = fields[i];
                int minidx = i;
                for (int j = i; j < fields.Count; j++) 
                {
                    if (fields[j].Name.CompareTo(curfield.Name) < 0) 
                    {
                        curfield = fields[j];
                        minidx = j;
                    }
                }
                if (i != minidx) 
                {
                    fields.SwapItems(i, minidx);
                }
            }
        }
    
		//----------------Event Handlers---------------
        private void OnRetrieveAllFieldsClick(object sender, EventArgs e)
        {
            this.PerformRetrieveNewFieldsAction(true);
        }
		private void OnRetrieveNewFieldsClick(object sender, EventArgs e){
            this.PerformRetrieveNewFieldsAction(false);
        }

        /// <summary>
        /// The mode flag is passed straight to the designer. The all-fields menu item and
        /// OnCustomAction pass true; the new-fields item passes false.
        /// </summary>
        private bool PerformRetrieveNewFieldsAction(bool mode){
            // The collection's table is expected to be a DbTable.
            DbTable dbTable = ((TableFieldCollection)_collection).Table as DbTable;
            // The checks run in order: a connection with a non-empty connection string, then the
            // SQL text for SQL-based tables or the table name otherwise. The first failure shows a
            // message and returns false.
            if (dbTable.Connection == null || dbTable.Connection.ConnectionString == "")
            {
                MessageBox.Show(Consts.strCouldNotRetrieveFields_NoConnection, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            if(dbTable.DataMode == DataModeEnum.SqlBased)
            {
                if(dbTable.SelectCommandText == "")
                {
                    MessageBox.Show(Consts.strCouldNotRetrieveFields_NoSelectCommandText, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            else
            {
                if(dbTable.DbTableName == "")
                {
                    MessageBox.Show(Consts.strCouldNotRetrieveFields_NoDbTable, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }

            try
            {
                // The finally block puts the cursor back even if the update throws, and the
                // exception still propagates.
                MainForm.Instance.Cursor = Cursors.WaitCursor;
                MainForm.Designer.UpdateDbTableFields2(dbTable, mode);
            }
            finally
            {
                MainForm.Instance.Cursor = Cursors.Default;
            }
            return true;
        }

        public override bool CanSort
        {
            get { return true; }
        }
    }
}
