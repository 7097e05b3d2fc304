/*
 * A wizard dialog that adds database tables, columns and relations that the current schema lacks
 * for a chosen connection. It has three pages: a welcome screen (connection, object types, and
 * fields/relations check boxes), a field picker and a relation picker. Only one page is visible at
 * a time, and the Next/Back handlers decide what to do by testing which page is visible. Next on
 * the welcome page calls PrepareImport to open a SchemaImporter, then fills the field or relation
 * tree. FillRelationsTree depends on what was selected on the field page. Finish calls DoImport,
 * which builds schema objects from the Tag of each selected node.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Design;
using System.Collections.Generic;

namespace C1.Data.Designer.GUI
{
   public class ImportNewFieldsForm : System.Windows.Forms.Form
   {
      private System.Windows.Forms.Panel panel2;
      private System.Windows.Forms.Button buttonBack;
      private System.Windows.Forms.Button buttonCancel;
      private System.Windows.Forms.Button buttonOK;
      private System.Windows.Forms.Panel panel1;
      private ImportWelcomeScreenCtrl importWelcomeScreenCtrl1;
      private ImportNewObjectsCtrl importFieldsControl;
      private ImportNewObjectsCtrl importRelationsControl;
      /// <summary>
      /// Importer created by PrepareImport. It supplies the database tables in InternalDataSet and
      /// the foreign-key candidates in RelationCandidates.
      /// </summary>
      private C1.Data.Design.SchemaImporter mImporter;
   
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;
      /// <summary>
      /// Connection chosen on the welcome page. It keeps its earlier value if the combo's selection
      /// is not a Connection.
      /// </summary>
      private C1.Data.SchemaObjects.Connection mCurrConn = null;
      /// <summary>
      /// Names of database tables that are selected on the field page but not yet in the schema.
      /// FillRelationsTree uses this list to let relations reference such tables.
      /// </summary>
      private StringCollection mExistingTables = new StringCollection();
		
      public ImportNewFieldsForm()
      {
         //
         // Required for Windows Form Designer support
         //
         InitializeComponent();
         // This setup runs only outside design mode and reads the running MainForm's image list
         // and current schema.
         if( !this.DesignMode )
         {
            this.importWelcomeScreenCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.importFieldsControl.Visible = false;
            this.importRelationsControl.Visible = false;
            this.importFieldsControl.AvailableObjectsTree.ImageList =
               this.importFieldsControl.SelectedObjectsTree.ImageList = MainForm.Instance.imageListMain;
            this.importRelationsControl.AvailableObjectsTree.ImageList =
                  this.importRelationsControl.SelectedObjectsTree.ImageList = MainForm.Instance.imageListMain;
            this.importRelationsControl.AvailableObjectsTree.ShowLines = 
                  this.importRelationsControl.SelectedObjectsTree.ShowLines = false;
            this.importRelationsControl.AvailableObjectsTree.FullRowSelect = 
                  this.importRelationsControl.SelectedObjectsTree.FullRowSelect = true;
            // The first object type is checked by default. PrepareImport reads index 0 as tables,
            // 1 as views and 2 as aliases.
            this.importWelcomeScreenCtrl1.objectTypesList.SetItemCheckState( 0, CheckState.Checked );
            for (int cnt = 0; cnt < MainForm.CurrentSchema.Connections.Count; cnt++)
            {
               this.importWelcomeScreenCtrl1.connectionComboBox.Items.Add( MainForm.CurrentSchema.Connections[cnt] );
            }
            // The first connection is preselected when any exist, so Next can proceed without the
            // user picking one.
            if( MainForm.CurrentSchema.Connections.Count > 0 )
               this.importWelcomeScreenCtrl1.connectionComboBox.SelectedIndex = 0;
         }
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
         {
            if (components != null) 
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }
		
      #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.panel2 = new System.Windows.Forms.Panel();
         this.buttonBack = new System.Windows.Forms.Button();
         this.buttonCancel = new System.Windows.Forms.Button();
         this.buttonOK = new System.Windows.Forms.Button();
         this.panel1 = new System.Windows.Forms.Panel();
         this.importRelationsControl = new C1.Data.Designer.GUI.ImportNewObjectsCtrl();
         this.importFieldsControl = new C1.Data.Designer.GUI.ImportNewObjectsCtrl();
         this.importWelcomeScreenCtrl1 = new C1.Data.Designer.GUI.ImportWelcomeScreenCtrl();
         this.panel2.SuspendLayout();
         this.panel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // panel2
         // 
         this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                             this.buttonBack,
                                                                             this.buttonCancel,
                                                                             this.buttonOK});
         this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.panel2.Location = new System.Drawing.Point(0, 333);
         this.panel2.Name = "panel2";
         this.panel2.Size = new System.Drawing.Size(570, 40);
         this.panel2.TabIndex = 1;
         // 
         // buttonBack
         // 
         this.buttonBack.Enabled = false;
         this.buttonBack.Location = new System.Drawing.Point(320, 8);
         this.buttonBack.Name = "buttonBack";
         this.buttonBack.TabIndex = 0;
         this.buttonBack.Text = "< Back";
         this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
         // 
         // buttonCancel
         // 
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Location = new System.Drawing.Point(480, 8);
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.TabIndex = 2;
         this.buttonCancel.Text = "Cancel";
         // 
         // buttonOK
         // 
         this.buttonOK.Location = new System.Drawing.Point(400, 8);
         this.buttonOK.Name = "buttonOK";
         this.buttonOK.TabIndex = 1;
         this.buttonOK.Text = "Next >";
         this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
         // 
         // panel1
         // 
         this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
         this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                              this.importRelationsControl,
                                                                              this.importFieldsControl,
                                                                              this.importWelcomeScreenCtrl1});
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(570, 330);
         this.panel1.TabIndex = 0;
         // 
         // importRelationsControl
         // 
         this.importRelationsControl.AvailableObjectsText = "&Available relations:";
         this.importRelationsControl.BottomText = "Press Finish to insert selected objects to the schema. Press Cancel to exit.";
         this.importRelationsControl.Location = new System.Drawing.Point(336, 24);
         this.importRelationsControl.Name = "importRelationsControl";
         this.importRelationsControl.SelectedObjectsText = "&Selected relations:";
         this.importRelationsControl.Size = new System.Drawing.Size(160, 264);
         this.importRelationsControl.TabIndex = 2;
         // 
         // importFieldsControl
         // 
         this.importFieldsControl.AvailableObjectsText = "&Available tables and fields:";
         this.importFieldsControl.BottomText = "Press Next if you have selected all necessary tables and fields. Press Cancel to " +
            "exit.";
         this.importFieldsControl.Location = new System.Drawing.Point(160, 24);
         this.importFieldsControl.Name = "importFieldsControl";
         this.importFieldsControl.SelectedObjectsText = "&Selected tables and fields:";
         this.importFieldsControl.Size = new System.Drawing.Size(136, 264);
         this.importFieldsControl.TabIndex = 1;
         // 
         // importWelcomeScreenCtrl1
         // 
         this.importWelcomeScreenCtrl1.Location = new System.Drawing.Point(16, 8);
         this.importWelcomeScreenCtrl1.Name = "importWelcomeScreenCtrl1";
         this.importWelcomeScreenCtrl1.Size = new System.Drawing.Size(104, 280);
         this.importWelcomeScreenCtrl1.TabIndex = 0;
         // 
         // ImportNewFieldsForm
         // 
         this.AcceptButton = this.buttonOK;
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.CancelButton = this.buttonCancel;
         this.ClientSize = new System.Drawing.Size(570, 373);
         this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                      this.panel1,
                                                                      this.panel2});
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ImportNewFieldsForm";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "Add absent database objects";
         this.panel2.ResumeLayout(false);
         this.panel1.ResumeLayout(false);
         this.ResumeLayout(false);

      }
		#endregion

      /// <summary>
      /// Builds a fresh importer for the selected connection. It first clears all four trees and
      /// the new-table list so that no nodes from an earlier pass remain.
      /// </summary>
      private void PrepareImport()
      {
         if ( importWelcomeScreenCtrl1.connectionComboBox.SelectedItem is C1.Data.SchemaObjects.Connection )
         {
            mCurrConn = (C1.Data.SchemaObjects.Connection)importWelcomeScreenCtrl1.connectionComboBox.SelectedItem;
         }
         // If no connection was ever chosen, the method returns before creating an importer. The
         // Fill methods then return early because mImporter is null.
         if (mCurrConn == null)
            return;
         // Custom providers are refused by throwing. buttonOK_Click catches the exception and
         // shows its message.
         if (mCurrConn.ConnectionType == ConnectionTypeEnum.Custom)
            throw new Exception( Consts.strCantImportDatabaseStructureForCustomProvider );
         this.importFieldsControl.AvailableObjectsTree.Nodes.Clear();
         this.importFieldsControl.SelectedObjectsTree.Nodes.Clear();
         this.importRelationsControl.AvailableObjectsTree.Nodes.Clear();
         this.importRelationsControl.SelectedObjectsTree.Nodes.Clear();
         mExistingTables.Clear();
         mImporter = new C1.Data.Design.SchemaImporter(MainForm.CurrentSchema, mCurrConn.ConnectionType);
         // CheckedIndices.IndexOf(n) > -1 tests whether item n of the object type list is checked.
         mImporter.IncludeTables = this.importWelcomeScreenCtrl1.objectTypesList.CheckedIndices.IndexOf(0) > -1;
         mImporter.IncludeViews = this.importWelcomeScreenCtrl1.objectTypesList.CheckedIndices.IndexOf(1) > -1;
         mImporter.IncludeAliases = this.importWelcomeScreenCtrl1.objectTypesList.CheckedIndices.IndexOf(2) > -1;
         mImporter.Open(mCurrConn.ConnectionString);
      }

      /// <summary>
      /// Fills the available tree with two kinds of root nodes. The first kind is database tables
      /// read by the importer, listing only columns not yet mapped. The second kind is SQL-based
      /// entities on this connection, listing only result columns not yet present as fields. A root
      /// with no child nodes is omitted.
      /// </summary>
      private void FillFieldsTree()
      {
         if ( mCurrConn == null || mImporter == null)
            return;
         C1.Data.SchemaObjects.Schema mSchema = MainForm.CurrentSchema;
         
         this.importFieldsControl.AvailableObjectsTree.Nodes.Clear();
         this.importFieldsControl.SelectedObjectsTree.Nodes.Clear();

         // Collects DbTables that use the current connection and have non-empty select text. The
         // IndexOf check keeps each table listed once.
         ArrayList DbTables = new ArrayList();
         // Get list of SQL-based entities
         for (int idx = 0; idx < mSchema.Tables.Count; idx++)
         {
            if (mSchema.Tables[idx] is C1.Data.SchemaObjects.DbTable)
            {
               C1.Data.SchemaObjects.DbTable dbTable = (C1.Data.SchemaObjects.DbTable)mSchema.Tables[idx];
               if (ReferenceEquals(dbTable.Connection, mCurrConn) && dbTable.SelectCommandText != "" && dbTable.SelectCommandText != null &&
                  DbTables.IndexOf(dbTable) == -1)
               {
                  DbTables.Add(dbTable);
               }
            }
         }

         // Fill available tables and fields
         for (int idxTable = 0; idxTable < mImporter.InternalDataSet.Tables.Count; idxTable++)
         {
            DataTable dt = mImporter.InternalDataSet.Tables[idxTable];
            // The Tag records whether the table is already in the schema: an existing DbTable if
            // found, otherwise the raw DataTable. DoImport and FillRelationsTree branch on this
            // type.
            C1.Data.SchemaObjects.DbTable ormDbTable = C1DataSchemaManager.GetDbTable(mCurrConn, dt.TableName);
            TreeNode tnTable = new TreeNode(dt.TableName);
            tnTable.Tag = ormDbTable == null ? (object)dt : ormDbTable;
            tnTable.ImageIndex = tnTable.SelectedImageIndex = Consts.imgDbTable;
            for ( int idxCol = 0; idxCol < dt.Columns.Count; idxCol++ )
            {
               DataColumn dc = dt.Columns[idxCol];
               // Columns that already have a matching field in the existing entity are skipped.
               if ( C1DataSchemaManager.GetDbTableField(ormDbTable, dc.ColumnName ) != null)
                  continue; 
               TreeNode tnCol = tnTable.Nodes.Add(dc.ColumnName);
               tnCol.Tag = dc;
               tnCol.ImageIndex = tnCol.SelectedImageIndex = Consts.imgTableField;
            }
            if (tnTable.Nodes.Count > 0)
               this.importFieldsControl.AvailableObjectsTree.Nodes.Add(tnTable);
         }

         // Add SQL-based entities
         for ( int i = 0; i < DbTables.Count; i++ )
         {
            C1.Data.SchemaObjects.DbTable sbTable = (C1.Data.SchemaObjects.DbTable)DbTables[i];
            // The name gets a mark to tell SQL-based entities apart from plain database tables in
            // the tree.
            TreeNode tnTable = new TreeNode(sbTable.Name + Consts.strSqlBasedMark);
            tnTable.Tag = sbTable;
            tnTable.ImageIndex = tnTable.SelectedImageIndex = Consts.imgTable;
            // Reads the result schema of the entity's select command. Each row's ColumnName is
            // compared case-insensitively with the existing DbFieldName values. Only unmatched
            // rows become nodes, tagged with their DataRow.
            System.Data.DataTable schema = SchemaImporter.ReadSchemaTable(sbTable, null, CommandTypeEnum.Text);
            if (schema != null)
            {
               for (int idxFld = 0; idxFld < schema.Rows.Count; idxFld++)
               {
                  String fieldName = (String)schema.Rows[idxFld]["ColumnName"];
                  bool mark = false;
                  for (int existingFldIdx = 0; existingFldIdx < sbTable.Fields.Count; existingFldIdx++)
                  {
                     C1.Data.SchemaObjects.DbTableField entFld = (C1.Data.SchemaObjects.DbTableField)sbTable.Fields[existingFldIdx];
                     if (String.Compare(entFld.DbFieldName, fieldName, true) == 0)
                     {
                        mark = true;
                        break;
                     }
                  }
                  if (mark)
                     continue;
                  TreeNode tnField = tnTable.Nodes.Add(fieldName);
                  tnField.Tag = schema.Rows[idxFld];
                  tnField.ImageIndex = tnField.SelectedImageIndex = Consts.imgTableField;
               }
            }
            if (tnTable.Nodes.Count > 0)
               this.importFieldsControl.AvailableObjectsTree.Nodes.Add( tnTable );
         }
      }

      /// <summary>
      /// Lists foreign-key candidates whose parent and child each either exist in the schema or are
      /// selected as new tables on the field page. Candidates already present as relations are left
      /// out.
      /// </summary>
      private void FillRelationsTree()
      {
         if (mCurrConn == null || mImporter == null)
            return;
         C1.Data.SchemaObjects.Schema mSchema = MainForm.CurrentSchema;
         this.mExistingTables.Clear();
         this.importRelationsControl.AvailableObjectsTree.Nodes.Clear();
         this.importRelationsControl.SelectedObjectsTree.Nodes.Clear();
         // Only nodes tagged with a DataTable are new tables. Nodes for existing DbTables carry
         // the schema object instead.
         for (int idxNewTables = 0; idxNewTables < this.importFieldsControl.SelectedObjectsTree.Nodes.Count; idxNewTables++)
         {
            TreeNode tnSelected = this.importFieldsControl.SelectedObjectsTree.Nodes[idxNewTables];
            if (tnSelected.Tag is DataTable)
               this.mExistingTables.Add(((DataTable)tnSelected.Tag).TableName);
         }
         foreach ( C1.Data.Design.SchemaImporter.RelationCandidate relInfo in mImporter.RelationCandidates.Values )
         {
            C1.Data.SchemaObjects.Table parTbl = C1DataSchemaManager.GetDbTable( mCurrConn, relInfo.ParentTableName );
            C1.Data.SchemaObjects.Table chTbl = C1DataSchemaManager.GetDbTable( mCurrConn, relInfo.ChildTableName );
            // A candidate is skipped when either end is neither a schema table nor a newly
            // selected table.
            if (parTbl == null && this.mExistingTables.IndexOf(relInfo.ParentTableName) == -1)
               continue;
            if (chTbl == null && this.mExistingTables.IndexOf(relInfo.ChildTableName) == -1)
               continue;
            // Both tables exist, so the candidate is dropped if an existing relation already links
            // this parent to this child. A SimpleRelation counts as the same relation only if
            // every candidate field pair matches one of its joins case-insensitively. Any other
            // relation type with the same ends always counts as the same. For example, a candidate
            // on ID→OrderID matches a join ID/OrderID, but not a join ID/Other, so in the second
            // case it is offered.
            if ( parTbl != null && chTbl != null )
            {//Both - parent and child - tables exists in schema
               bool mark = false;
               // Check wheter the specified relation exists
               for ( int i = 0; i < mSchema.Relations.Count; i++ )
               {
                  bool sameRel = false;
                  if (ReferenceEquals(mSchema.Relations[i].Parent, parTbl) && ReferenceEquals(mSchema.Relations[i].Child, chTbl))
                  {
                     sameRel = true;
                     if (mSchema.Relations[i] is C1.Data.SchemaObjects.SimpleRelation)
                     {
                        // Pairs are matched by index: ParentFieldNames[k] goes with
                        // ChildFieldNames[k].
                        for ( int fieldIdx = 0; fieldIdx < relInfo.ChildFieldNames.Count; fieldIdx++)
                        {
                           bool fieldExists = false;
                           for (int joinIdx = 0; joinIdx < ((C1.Data.SchemaObjects.SimpleRelation)mSchema.Relations[i]).Joins.Count; joinIdx++)
                           {
                              C1.Data.SchemaObjects.JoinCondition j = ((C1.Data.SchemaObjects.SimpleRelation)mSchema.Relations[i]).Joins[joinIdx];
                              if ( j.ParentField is C1.Data.SchemaObjects.DbTableField && j.ChildField is C1.Data.SchemaObjects.DbTableField)
                              {
                                 C1.Data.SchemaObjects.DbTableField parFld = (C1.Data.SchemaObjects.DbTableField)j.ParentField;
                                 C1.Data.SchemaObjects.DbTableField chlFld = (C1.Data.SchemaObjects.DbTableField)j.ChildField;
                                 if (String.Compare(parFld.DbFieldName, relInfo.ParentFieldNames[fieldIdx], true) == 0 && String.Compare(chlFld.DbFieldName, relInfo.ChildFieldNames[fieldIdx], true) == 0)
                                 {
                                    fieldExists = true;
                                 }
                              }
                           }
                           if (! fieldExists)
                           {
                              sameRel = false;
                              break;
                           }
                        }
                     }
                  }
                  if ( sameRel )
                  {
                     mark = true;
                     break;
                  }
               }
               if ( ! mark )
               {
                  TreeNode newNode = this.importRelationsControl.AvailableObjectsTree.Nodes.Add( relInfo.ParentTableName + " - " + relInfo.ChildTableName );
                  newNode.ImageIndex = newNode.SelectedImageIndex = Consts.imgRelation;
                  newNode.Tag = relInfo;
               }
            }
            else
            {//One of table doesn't exists in schema
               bool parExists = true;
               bool chlExists = true;
               if (parTbl == null)
               {
                  TreeNode parTn = null;
                  for (int tIdx = 0; tIdx < this.importFieldsControl.SelectedObjectsTree.Nodes.Count; tIdx++)
                  {
                     if (this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx].Tag is System.Data.DataTable)
                     {
                        System.Data.DataTable dt= (DataTable)this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx].Tag;
                        if (String.Compare(dt.TableName, relInfo.ParentTableName, true) == 0)
                        {
                           parTn = this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx];
                           break;
                        }
                     }
                  }
                  // The parent table name is known, but its node is not found among the selected
                  // DataTable nodes, so the candidate is dropped.
                  if (parTn == null)
                     continue;
                  for (int fldIdx = 0; fldIdx < relInfo.ParentFieldNames.Count; fldIdx++)
                  {
                     bool fldExists = false;
                     for (int realFldIdx = 0; realFldIdx < parTn.Nodes.Count; realFldIdx++)
                     {
                        if (parTn.Nodes[realFldIdx].Tag is System.Data.DataColumn)
                        {
                           System.Data.DataColumn realDc = (DataColumn)parTn.Nodes[realFldIdx].Tag;
                           if ( String.Compare(realDc.ColumnName, relInfo.ParentFieldNames[fldIdx], true) == 0)
                           {
                              fldExists = true;
                              break;
                           }
                        }
                     }
                     if ( ! fldExists )
                     {
                        parExists = false;
                        break;
                     }
                  }
               }
               if ( parExists )
               {
                  if (chTbl == null)
                  {
                     TreeNode chTn = null;
                     for (int tIdx = 0; tIdx < this.importFieldsControl.SelectedObjectsTree.Nodes.Count; tIdx++)
                     {
                        if (this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx].Tag is System.Data.DataTable)
                        {
                           System.Data.DataTable dt = (DataTable)this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx].Tag;
                           if (String.Compare(dt.TableName, relInfo.ChildTableName, true) == 0)
                           {
                              chTn = this.importFieldsControl.SelectedObjectsTree.Nodes[tIdx];
                              break;
                           }
                        }
                     }
                     // Same check for the child end: no matching selected node means the candidate
                     // is dropped.
                     if (chTn == null)
                        continue;
                     for (int fldIdx = 0; fldIdx < relInfo.ChildFieldNames.Count; fldIdx++)
                     {
                        bool fldExists = false;
                        for (int realFldIdx = 0; realFldIdx < chTn.Nodes.Count; realFldIdx++)
                        {
                           if (chTn.Nodes[realFldIdx].Tag is System.Data.DataColumn)
                           {
                              System.Data.DataColumn realDc = (DataColumn)chTn.Nodes[realFldIdx].Tag;
                              if ( String.Compare(realDc.ColumnName, relInfo.ChildFieldNames[fldIdx], true) == 0 )
                              {
                                 fldExists = true;
                                 break;
                              }
                           }
                        }
                        if (!fldExists)
                        {
                           chlExists = false;
                           break;
                        }
                     }
                  }
               }
               // chlExists stays true when the child table is already in the schema, so only the
               // missing ends are checked.
               if ( parExists && chlExists )
               {
                  TreeNode newNode = this.importRelationsControl.AvailableObjectsTree.Nodes.Add(relInfo.ParentTableName + " - " + relInfo.ChildTableName);
                  newNode.ImageIndex = newNode.SelectedImageIndex = Consts.imgRelation;
                  newNode.Tag = relInfo;
               }
            }
         }
      }

      /// <summary>
      /// Applies the selections. Tables are processed first, and each selected column or result row
      /// becomes a new DbTableField. Relations are processed second, so their parent and child
      /// lookups by connection and table name run after the new tables have been created.
      /// </summary>
      private void DoImport()
      {
         C1.Data.SchemaObjects.Schema mSchema = MainForm.CurrentSchema;
         // Import selected entities
         for (int idxTable = 0; idxTable < this.importFieldsControl.SelectedObjectsTree.Nodes.Count; idxTable++)
         {
            TreeNode tnSelected = this.importFieldsControl.SelectedObjectsTree.Nodes[idxTable];
            C1.Data.SchemaObjects.DbTable dbTable = null;
            // A DbTable tag means new fields are added to an existing entity. A DataTable tag
            // means a new entity is created for that database table.
            if ( tnSelected.Tag is C1.Data.SchemaObjects.DbTable)
               dbTable = (C1.Data.SchemaObjects.DbTable)tnSelected.Tag;
            else
            {
               System.Data.DataTable dt = (DataTable)tnSelected.Tag;
               dbTable = new C1.Data.SchemaObjects.DbTable( mSchema );
               dbTable.Connection = mCurrConn;
               // The entity name is made unique among mSchema.Tables, starting from the database
               // table name, while DbTableName keeps the real name.
               dbTable.Name = C1.Data.SchemaObjects.Schema.GetUniqueName( mSchema.Tables, dt.TableName + "_", dt.TableName, dbTable );
               dbTable.DbTableName = dt.TableName;
            }
            // Import fields
            for (int idxFld = 0; idxFld < tnSelected.Nodes.Count; idxFld++)
            {
               C1.Data.SchemaObjects.DbTableField fld = new C1.Data.SchemaObjects.DbTableField(dbTable);
               // Field properties come from a DataColumn for database tables, or from a schema
               // DataRow for SQL-based entities.
               if (tnSelected.Nodes[idxFld].Tag is System.Data.DataColumn)
                  C1.Data.Design.SchemaImporter.AssignFieldProperties( fld, (System.Data.DataColumn)tnSelected.Nodes[idxFld].Tag);
               else
               {
                  if (tnSelected.Nodes[idxFld].Tag is System.Data.DataRow)
                     C1.Data.Design.SchemaImporter.AssignFieldProperties(fld, (System.Data.DataRow)tnSelected.Nodes[idxFld].Tag);
               }
               C1.Data.SchemaObjects.C1DataSchemaManager.ReassignRefFieldNames(fld);
            }
         }
         for (int idxRel = 0; idxRel < this.importRelationsControl.SelectedObjectsTree.Nodes.Count; idxRel++)
         {
            TreeNode tnSelected = this.importRelationsControl.SelectedObjectsTree.Nodes[idxRel];
            C1.Data.Design.SchemaImporter.RelationCandidate rItem = (C1.Data.Design.SchemaImporter.RelationCandidate)tnSelected.Tag;
            C1.Data.SchemaObjects.SimpleRelation newRel = new C1.Data.SchemaObjects.SimpleRelation( mSchema );
            // The relation name is made unique among mSchema.Relations, based on the node text of
            // the form "Parent - Child".
            newRel.Name = C1.Data.SchemaObjects.Schema.GetUniqueName( mSchema.Relations, tnSelected.Text + "_", tnSelected.Text);
            newRel.Parent = C1DataSchemaManager.GetDbTable( mCurrConn, rItem.ParentTableName );
            newRel.Child = C1DataSchemaManager.GetDbTable( mCurrConn, rItem.ChildTableName );
            // One JoinCondition is created per field pair, built against newRel.Joins. Each field
            // is looked up by name on the resolved parent and child tables.
            for (int fldIdx = 0; fldIdx < rItem.ChildFieldNames.Count; fldIdx++)
            {
               JoinCondition jc = new JoinCondition( newRel.Joins );
               jc.ParentField = C1DataSchemaManager.GetDbTableField( newRel.Parent, rItem.ParentFieldNames[fldIdx] );
               jc.ChildField = C1DataSchemaManager.GetDbTableField( newRel.Child, rItem.ChildFieldNames[fldIdx] );
            }
            MainForm.Designer.RegisterRelation(newRel);
         }
      }

      /// <summary>
      /// Advances the wizard according to the visible page. A button whose DialogResult is OK
      /// closes the dialog after this handler has run, so setting OK turns Next into Finish.
      /// </summary>
      private void buttonOK_Click(object sender, System.EventArgs e)
      {
         if (this.importWelcomeScreenCtrl1.Visible)
         {
            // Without a connection the wizard stays on the welcome page. The return still passes
            // through the finally block.
            if (this.importWelcomeScreenCtrl1.connectionComboBox.SelectedIndex == -1)
            {
               MessageBox.Show(Consts.strSpecifyConnecion, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
               return;
            }
            try
            {
               MainForm.Instance.Cursor = Cursors.WaitCursor;
               this.PrepareImport();
               // Tables and fields need to be imported
               if ( this.importWelcomeScreenCtrl1.checkBoxFields.Checked )
               {
                  this.FillFieldsTree();
                  this.importFieldsControl.Visible = true;
                  this.importFieldsControl.Dock = DockStyle.Fill;
                  if (!this.importWelcomeScreenCtrl1.checkBoxRelations.Checked)
                  { // Relations don't need to be imported, so Next button becomes Finish button
                     // With no relation page to follow, this click already finishes the wizard:
                     // the next click on the field page calls DoImport and closes.
                     this.buttonOK.DialogResult = DialogResult.OK;
                     this.buttonOK.Text = Consts.strFinish;
                     this.importFieldsControl.BottomText = Consts.strAddAbsentFieldsPressFinishOrCancel;
                  }
                  else
                     this.importFieldsControl.BottomText = Consts.strAddAbsentFieldsPressNextOrCancel;
                  this.importWelcomeScreenCtrl1.Visible = false;
                  this.buttonBack.Enabled = true;
               }
               else if ( this.importWelcomeScreenCtrl1.checkBoxRelations.Checked )
               {//Only relations need to be imported. Move to next step - import relations
                  this.FillRelationsTree();
                  this.importRelationsControl.Dock = DockStyle.Fill;
                  this.importRelationsControl.Visible = true;
                  this.buttonOK.DialogResult = DialogResult.OK;
                  this.buttonOK.Text = Consts.strFinish;
                  this.importWelcomeScreenCtrl1.Visible = false;
                  this.buttonBack.Enabled = true;
               }
               else
               {
                  // If neither fields nor relations are checked, there is nothing to import and
                  // the page does not change.
                  MessageBox.Show(Consts.strWarningNoCategoriesToImport, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                  return;
               }
            }
            catch (Exception ex)
            {
               // Errors from PrepareImport or the fill methods, such as a Custom provider or a
               // failed connection, are shown here and keep the welcome page visible.
               MessageBox.Show(ex.Message, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
               MainForm.Instance.Cursor = Cursors.Default;
            }
         }
         else if ( this.importFieldsControl.Visible )
         {
            // With relations requested, the relation tree is filled now, so it reflects the
            // columns chosen on the field page.
            if ( this.importWelcomeScreenCtrl1.checkBoxRelations.Checked )
            {// Move to next step - import relations
               this.FillRelationsTree();
               this.buttonOK.Text = Consts.strFinish;
               this.buttonOK.DialogResult = DialogResult.OK;
               this.importRelationsControl.Dock = DockStyle.Fill;
               this.importRelationsControl.Visible = true;
               this.importFieldsControl.Visible = false;
            }
            else
               this.DoImport();
         }
         else // Import relations and finish
            this.DoImport();
      }

      /// <summary>
      /// Steps back one page and sets DialogResult to None so that the OK button no longer closes
      /// the dialog. From the relation page it returns to the field page when fields were
      /// requested, otherwise to the welcome page, where Back is disabled.
      /// </summary>
      private void buttonBack_Click(object sender, System.EventArgs e)
      {
         if ( this.importFieldsControl.Visible )
         {
            this.importWelcomeScreenCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.importWelcomeScreenCtrl1.Visible = true;
            this.importFieldsControl.Visible = false;
            this.buttonBack.Enabled = false;
            this.buttonOK.DialogResult = DialogResult.None;
            this.buttonOK.Focus();
            this.buttonOK.Text = Consts.strNext;
            return;
         }
         if (this.importRelationsControl.Visible)
         {
            if ( this.importWelcomeScreenCtrl1.checkBoxFields.Checked )
            {
               this.importFieldsControl.Dock = DockStyle.Fill;
               this.importFieldsControl.Visible = true;
            }
            else
            {
               this.importWelcomeScreenCtrl1.Dock = DockStyle.Fill;
               this.importWelcomeScreenCtrl1.Visible = true;
               buttonBack.Enabled = false;
            }
            this.importRelationsControl.Visible = false;
            this.buttonOK.DialogResult = DialogResult.None;
            this.buttonOK.Focus();
            this.buttonOK.Text = Consts.strNext;
         }
      }
   }

}
