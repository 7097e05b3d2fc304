/*
 * Builds the pick list shown in a property-grid drop-down and reports which item the user chose.
 * The caller first sets the context properties: Service, SelectedEntity, SimpleEntity, ParentTable
 * and ChildTable or the two diagram entities, and SchemaInfo. It then sets ItemType, whose setter
 * clears the list and refills it from those fields or from the designer's global schema and
 * database tree. Next it sets SelectedObject so the current value is highlighted, and shows the
 * control through the editor service. A click, a double-click or Enter on a single item copies
 * that item's Tag into SelectedObject and closes the drop-down, after which the caller reads
 * SelectedObject back. The order matters: the context setters do not refresh the list, and the
 * SelectedObject setter can only highlight items that already exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using C1.Data.SchemaObjects;
using C1.Data.Designer;
using C1.Data.Designer.GUI;
using App.Data;

namespace C1.Data.Designer.Design
{
	/// <summary>
	/// Summary description for EntityItemEditorCtrl.
	/// </summary>
	public class EntityItemEditorCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The only child control. Each item's Tag holds the object handed back as the result,
		/// which may be a schema object, a plain string or null.
		/// </summary>
		private System.Windows.Forms.ListView listEntities;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Assigned through Service. While it is null, choosing an item still records the
		/// selection, but nothing closes the drop-down.
		/// </summary>
		private IWindowsFormsEditorService _EditorService = null;
		/// <summary>
		/// Compared against the Consts image-index constants to choose which list to build. The
		/// same constants are also used as the items' ImageIndex values.
		/// </summary>
		private int _ItemType = 0;
		/// <summary>
		/// The table whose fields or table views are listed. For the database-field list it must be
		/// a DbTable, because the setter casts it without checking.
		/// </summary>
		private Table _EntityRef = null;
		/// <summary>
		/// Keeps only those table views of a composite table whose underlying Table is this exact
		/// object.
		/// </summary>
		private Table _SimpleEntityRef = null;
		/// <summary>
		/// When this and _ParentDiagramEntity are both set, they override _ParentTable/_ChildTable
		/// and switch relation matching to the strict two-direction mode.
		/// </summary>
		private TableView _ChildDiagramEntity = null;
		private TableView _ParentDiagramEntity = null;
		/// <summary>
		/// The result read by the caller. If the user closes the list without picking exactly one
		/// item, it keeps whatever value was assigned before.
		/// </summary>
		private object _SelectedObject = null;
		/// <summary>
		/// Read only by the connection list, so it must be non-null before ItemType is set to the
		/// connection type.
		/// </summary>
		private Schema _Schema = null;
		private Table _ParentTable = null;
		private Table _ChildTable = null;
        
		public EntityItemEditorCtrl()
		{
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Shares the main form's image list, so the Consts indexes given to ImageIndex pick
            // the designer's own icons.
            listEntities.SmallImageList = MainForm.Instance.imageListMain;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
				    components.Dispose();
			}
			base.Dispose( disposing );
		}
        
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
        this.listEntities = new System.Windows.Forms.ListView();
        this.SuspendLayout();
        // 
        // listEntities
        // 
        this.listEntities.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.listEntities.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listEntities.HideSelection = false;
        this.listEntities.Name = "listEntities";
        this.listEntities.Size = new System.Drawing.Size(150, 150);
        this.listEntities.TabIndex = 0;
        this.listEntities.View = System.Windows.Forms.View.SmallIcon;
        this.listEntities.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listEntities_KeyDown);
        this.listEntities.Click += new System.EventHandler(this.listEntities_Click);
        this.listEntities.DoubleClick += new System.EventHandler(this.listEntities_DoubleClick);
        // 
        // EntityItemEditorCtrl
        // 
        this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                      this.listEntities});
        this.Name = "EntityItemEditorCtrl";
        this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// The null check lets the control work without an editor service. Selection still updates
        /// in that case; only the closing step is skipped.
        /// </summary>
        private void CloseDropDown()
        {
            if (_EditorService != null) 
            {
                _EditorService.CloseDropDown();
            }
        }

        private void listEntities_DoubleClick(object sender, System.EventArgs e)
        {
            // With zero or several items selected the earlier result is kept, but the drop-down
            // still closes.
            if(this.listEntities.SelectedItems.Count == 1)
            {
                _SelectedObject = listEntities.SelectedItems[0].Tag;
            }
            CloseDropDown();
        }

        private void listEntities_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Enter behaves like a click. Every other key is left to the ListView's default
            // handling.
            if(e.KeyCode == Keys.Enter)
            {
                if(this.listEntities.SelectedItems.Count == 1)
                {
                    _SelectedObject = listEntities.SelectedItems[0].Tag;
                }
                CloseDropDown();
            }
        }

        public IWindowsFormsEditorService Service
        {
            get
            {
                return _EditorService;
            }
            set
            {
                _EditorService = value;
            }
        }

        /// <summary>
        /// Each assignment rebuilds the list from scratch. Every branch except the last returns
        /// once it has filled the list, so only one kind of item appears at a time, and an unknown
        /// value leaves the list empty.
        /// </summary>
        public int ItemType
        {
            get
            {
                return _ItemType;
            }
            set
            {
                _ItemType = value;
                this.listEntities.Items.Clear();

                // Lists database table names from the designer's tree. The Tag is the node's text
                // string, not a schema object.
                if(_ItemType == Consts.imgDatabaseTable)
                {
                    for(int i = 0; i < MainForm.Designer.mDatabaseTables.Nodes.Count; i++)
                    {
                        ListViewItem item = this.listEntities.Items.Add(MainForm.Designer.mDatabaseTables.Nodes[i].Text);
                        item.ImageIndex = Consts.imgDatabaseTable;
                        item.Tag = MainForm.Designer.mDatabaseTables.Nodes[i].Text;
                    }
                    return;
                }
                // Relations are matched in one of two ways, depending on which pair of endpoints
                // was supplied.
                if(_ItemType == Consts.imgRelation)
                {
                    Table tableParentRef = null;
                    Table tableChildRef = null;
                    bool viewRelationRequired = false;

                    if(_ParentTable != null && _ChildTable != null)
                    {
                        tableParentRef = _ParentTable;
                        tableChildRef = _ChildTable;
                    }

                    // Checked after the table pair, so when both pairs are set the diagram
                    // entities win and strict matching is used.
                    if(_ParentDiagramEntity != null && _ChildDiagramEntity != null)
                    {
                        tableParentRef = _ParentDiagramEntity.Table;
                        tableChildRef = _ChildDiagramEntity.Table;
                        viewRelationRequired = true;
                    }

                    // With no usable pair of endpoints the list stays empty.
                    if(tableParentRef == null || tableChildRef == null)
                    {
                        return;
                    }

                    for(int i = 0; i < MainForm.CurrentSchema.Relations.Count; i++)
                    {
                        Relation relation = MainForm.CurrentSchema.Relations[i];
                        bool add = false;
                        bool inversionRequired = false;
                        // Relations that lack a parent or a child are never listed.
                        if(relation.Parent != null && relation.Child != null)
                        {
                            // Strict mode accepts a relation in either direction and flags the
                            // reversed case. Example: with parent A and child B, a relation whose
                            // Parent is B and Child is A is still added, but its name gets the
                            // inversion suffix.
                            if(viewRelationRequired == true)
                            {
                                if(relation.Parent == tableParentRef && relation.Child == tableChildRef)
                                {
                                    add = true;
                                }
                                else if(relation.Child == tableParentRef && relation.Parent == tableChildRef)
                                {
                                    add = true;
                                    inversionRequired = true;
                                }
                            }
                            else
                            {
                                // Loose mode accepts only the parent-to-child direction. A
                                // composite table matches an end when any of its table views is
                                // built on that relation table; a plain table must be the same
                                // object.
                                bool parentFound = false;
                                bool childFound = false;
                                if(tableParentRef is CompositeTable)
                                {
                                    CompositeTable compositeTable = tableParentRef as CompositeTable;
                                    for(int j = 0; j < compositeTable.CompositeTableDef.TableViews.Count; j++)
                                    {
                                        if(compositeTable.CompositeTableDef.TableViews[j].Table == relation.Parent)
                                        {
                                            parentFound = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if(tableParentRef == relation.Parent)
                                    {
                                        parentFound = true;
                                    }
                                }
                                
                                if(tableChildRef is CompositeTable)
                                {
                                    CompositeTable compositeTable = tableChildRef as CompositeTable;
                                    for(int j = 0; j < compositeTable.CompositeTableDef.TableViews.Count; j++)
                                    {
                                        if(compositeTable.CompositeTableDef.TableViews[j].Table == relation.Child)
                                        {
                                            childFound = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if(tableChildRef == relation.Child)
                                    {
                                        childFound = true;
                                    }
                                }

                                if(parentFound == true)
                                {
                                    if(childFound == true)
                                    {
                                        add = true;
                                    }
                                }
                            }
                        }
                        if(add == true)
                        {
                            // Only the text shown in the list is changed; the Tag remains the
                            // relation itself.
                            string name = relation.Name;
                            if(inversionRequired == true)
                            {
                                name += Consts.strInversionRequired;
                            }
                            ListViewItem item = this.listEntities.Items.Add(name);
                            item.ImageIndex = Consts.imgRelation;
                            item.Tag = MainForm.CurrentSchema.Relations[i];
                        }
                    }
                    return;
                }
                // Only DbTable instances from the current schema are listed.
                if(_ItemType == Consts.imgDbTable)
                {
                    for(int i = 0; i < MainForm.CurrentSchema.Tables.Count; i++)
                    {
                        if(MainForm.CurrentSchema.Tables[i] is DbTable)
                        {
                            ListViewItem item = this.listEntities.Items.Add(MainForm.CurrentSchema.Tables[i].Name);
                            item.ImageIndex = Consts.imgDbTable;
                            item.Tag = MainForm.CurrentSchema.Tables[i];
                        }
                    }
                    return;
                }
                // Only CompositeTable instances from the current schema are listed.
                if(_ItemType == Consts.imgCompositeTable)
                {
                    for(int i = 0; i < MainForm.CurrentSchema.Tables.Count; i++)
                    {
                        if(MainForm.CurrentSchema.Tables[i] is CompositeTable)
                        {
                            ListViewItem item = this.listEntities.Items.Add(MainForm.CurrentSchema.Tables[i].Name);
                            item.ImageIndex = Consts.imgCompositeTable;
                            item.Tag = MainForm.CurrentSchema.Tables[i];
                        }
                    }
                    return;
                }
                // Every table is listed, and its icon is chosen by whether it is composite.
                if(_ItemType == Consts.imgTable)
                {
                    for(int i = 0; i < MainForm.CurrentSchema.Tables.Count; i++)
                    {
                        ListViewItem item = this.listEntities.Items.Add(MainForm.CurrentSchema.Tables[i].Name);
                        item.ImageIndex = MainForm.CurrentSchema.Tables[i] is CompositeTable ? Consts.imgCompositeTable : Consts.imgDbTable;
                        item.Tag = MainForm.CurrentSchema.Tables[i];
                    }
                    return;
                }
                if(_ItemType == Consts.imgTableField)
                {
                    // With no table set the field list stays empty.
                    if(_EntityRef == null)
                    {
                        return;
                    }
                    for(int i = 0; i < _EntityRef.Fields.Count; i++)
                    {
                        ListViewItem item = this.listEntities.Items.Add(_EntityRef.Fields[i].Name);
                        item.ImageIndex = Consts.imgTableField;
                        item.Tag = _EntityRef.Fields[i];
                    }
                    return;
                }
                if(_ItemType == Consts.imgTableView)
                {
                    // A missing or non-composite table gives an empty list. If _SimpleEntityRef is
                    // null, only views whose Table is also null would match.
                    if(this._EntityRef == null || !(this._EntityRef is CompositeTable))
                    {
                        return;
                    }
                    CompositeTable compositeTable = (CompositeTable)this._EntityRef;
                    for(int i = 0; i < compositeTable.CompositeTableDef.TableViews.Count; i++)
                    {
                        if(_SimpleEntityRef == compositeTable.CompositeTableDef.TableViews[i].Table)
                        {
                            ListViewItem item = this.listEntities.Items.Add(compositeTable.CompositeTableDef.TableViews[i].Name);
                            item.ImageIndex = Consts.imgTableView;
                            item.Tag = compositeTable.CompositeTableDef.TableViews[i];
                        }
                    }
                    return;
                }
                if(_ItemType == Consts.imgSchemaConnection)
                {
                    // allow empty connection
                    this.listEntities.Items.Add(Consts.strNone);
                    for(int i = 0; i < _Schema.Connections.Count; i++)
                    {
                        ListViewItem item = this.listEntities.Items.Add(_Schema.Connections[i].Name);
                        item.ImageIndex = Consts.imgSchemaConnection;
                        item.Tag = _Schema.Connections[i];
                    }
                    return;
                }
                if(_ItemType == Consts.imgDatabaseTableField)
                {
                    // The name must equal a tree node's text exactly. Only the first matching
                    // node's children are listed, and if nothing matches the list stays empty.
                    string tablename = ((DbTable)this._EntityRef).DbTableName;
                    for(int i = 0; i < MainForm.Designer.mDatabaseTables.Nodes.Count; i++)
                    {
                        TreeNode treeNodeTable = MainForm.Designer.mDatabaseTables.Nodes[i];
                        if(treeNodeTable.Text == tablename)
                        {
                            for(int j = 0; j < treeNodeTable.Nodes.Count; j++)
                            {
                                ListViewItem item = this.listEntities.Items.Add(treeNodeTable.Nodes[j].Text);
                                item.ImageIndex = Consts.imgDatabaseTableField;
                                item.Tag = treeNodeTable.Nodes[j].Text;
                            }
                            return;
                        }
                    }
                    return;
                }
                // _ParentTable must be a CompositeTable here, because it is cast without a check.
                // Items are named "view.field", hidden related fields are skipped, and primary-key
                // fields get their own icon.
                if(_ItemType == Consts.imgTableViewField)
                {
                    // An explicit null entry, so the user can clear the value.
                    ListViewItem itemNone = this.listEntities.Items.Add(Consts.strNone);
                    itemNone.ImageIndex = -1;
                    itemNone.Tag = null;

                    CompositeTable compositeTable = (CompositeTable)_ParentTable;
                    for(int i = 0; i < compositeTable.CompositeTableDef.TableViews.Count; i++)
                    {
                        TableView cmtv = compositeTable.CompositeTableDef.TableViews[i];
                        for(int j = 0; j < cmtv.Fields.Count; j++)
                        {
                            if(C1DataSchemaManager.IsHiddenRelatedField(cmtv.Fields[j]) == false)
                            {
                                ListViewItem item = this.listEntities.Items.Add(cmtv.Name + "." + cmtv.Fields[j].Name);
                                if(cmtv.Fields[j].PrimaryKey)
                                {
                                    item.ImageIndex = Consts.imgKeyTableViewField;
                                }
                                else
                                {
                                    item.ImageIndex = Consts.imgTableViewField;
                                }
                                item.Tag = cmtv.Fields[j];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// None of these context setters rebuild the list. Assign them before ItemType.
        /// </summary>
        public Table SelectedEntity
        {
            get
            {
                return _EntityRef;
            }
            set
            {
                _EntityRef = value;
            }
        }

        public Table SimpleEntity
        {
            get
            {
                return _SimpleEntityRef;
            }
            set
            {
                _SimpleEntityRef = value;
            }
        }

        public TableView ChildDiagramEntity
        {
            get
            {
                return _ChildDiagramEntity;
            }
            set
            {
                _ChildDiagramEntity = value;
            }
        }

        private void listEntities_Click(object sender, System.EventArgs e)
        {
            if(this.listEntities.SelectedItems.Count == 1)
            {
                _SelectedObject = listEntities.SelectedItems[0].Tag;
            }
            CloseDropDown();
        }

        public TableView ParentDiagramEntity
        {
            get
            {
                return _ParentDiagramEntity;
            }
            set
            {
                _ParentDiagramEntity = value;
            }
        }

        /// <summary>
        /// The setter compares each Tag to the value with object ==, so the match is by reference.
        /// It selects every matching item and never clears selections made earlier.
        /// </summary>
        public object SelectedObject
        {
            get
            {
                return _SelectedObject;
            }
            set
            {
                _SelectedObject = value;
                for(int i = 0; i < listEntities.Items.Count; i++)
                {
                    if(listEntities.Items[i].Tag == value)
                    {
                        listEntities.Items[i].Selected = true;
                    }
                }
            }
        }

        public Schema SchemaInfo
        {
            get
            {
                return _Schema;
            }
            set
            {
                _Schema = value;
            }
        }

        public Table ParentTable
        {
            get
            {
                return _ParentTable;
            }
            set
            {
                _ParentTable = value;
            }
        }

        public Table ChildTable
        {
            get
            {
                return _ChildTable;
            }
            set
            {
                _ChildTable = value;
            }
        }
    }
}
