/*
 * Edits one schema table in a property grid docked on top, with the table's fields in a collection
 * editor that fills the space below a splitter. Setting SchemaObject stores the table and
 * refreshes the view, which loads both the grid and the field editor. Edits made in the grid are
 * passed to MainForm.Designer. A Name change re-registers the table name. For a DbTable with a
 * connection, a change to the column source reloads its fields. The grid's share of the control
 * height is kept as a fraction, so it survives both resizing and splitter drags.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using App.Data;
using C1.Data.Design;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
   public class EntityDesignerCtrl : SchemaItemDesignerBaseCtrl
   {
      private C1.Data.SchemaObjects.Table mTable;
      private FieldCollectionEditor fieldCollectionEditor;
      internal BaseCollectionEditorCtrl fieldsEditor;
      private System.Windows.Forms.PropertyGrid pgdProps;
      private System.Windows.Forms.Splitter splitter1;
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;
      /// <summary>
      /// Fraction of the control height given to the property grid. It starts at one half, is
      /// recomputed when the splitter moves, and is reapplied on every resize.
      /// </summary>
      double propsHeightPercent = 0.5;
		
      public EntityDesignerCtrl()
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();

         // Editor for TableField items, shared by RefreshObjectInfo (which binds it to the fields
         // editor control) and RefreshEntityField (which updates single tree nodes).
         this.fieldCollectionEditor = new FieldCollectionEditor(typeof(C1.Data.SchemaObjects.TableField));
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
		
		#region Component Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.fieldsEditor = new BaseCollectionEditorCtrl();
			this.pgdProps = new System.Windows.Forms.PropertyGrid();
			this.SuspendLayout();
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 184);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(368, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			this.splitter1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter1_SplitterMoved);
			// 
			// fieldsEditor
			// 
			this.fieldsEditor.Collection = null;
			this.fieldsEditor.CollectionEditor = null;
			this.fieldsEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fieldsEditor.Location = new System.Drawing.Point(0, 187);
			this.fieldsEditor.ModelessEditing = true;
			this.fieldsEditor.Name = "fieldsEditor";
			this.fieldsEditor.Size = new System.Drawing.Size(368, 77);
			this.fieldsEditor.SplitterPosition = 0.35F;
			this.fieldsEditor.TabIndex = 0;
			// 
			// pgdProps
			// 
			this.pgdProps.CommandsVisibleIfAvailable = true;
			this.pgdProps.Dock = System.Windows.Forms.DockStyle.Top;
			this.pgdProps.LargeButtons = false;
			this.pgdProps.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.pgdProps.Name = "pgdProps";
			this.pgdProps.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			this.pgdProps.Size = new System.Drawing.Size(368, 184);
			this.pgdProps.TabIndex = 0;
			this.pgdProps.Text = "propertyGrid1";
			this.pgdProps.ViewBackColor = System.Drawing.SystemColors.Window;
			this.pgdProps.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.pgdProps.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.pgdProps_PropertyValueChanged);
			// 
			// EntityDesignerCtrl
			// 
			this.Controls.Add(this.fieldsEditor);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.pgdProps);
			this.Name = "EntityDesignerCtrl";
			this.Resize += new System.EventHandler(this.EntityDesignerCtrl_Resize);
			this.ResumeLayout(false);

		}
		#endregion

      #region SchemaItemDesignerBaseCtrl members

      public override object SchemaObject
      {
         get {
            return base.SchemaObject;
         }
         // The base setter runs first so that RefreshObjectInfo reads the new value. Any non-null
         // object that is not a Table throws, and null is accepted without error.
         set {
            base.SchemaObject = value;
            if (value is C1.Data.SchemaObjects.Table)
               this.mTable = (C1.Data.SchemaObjects.Table)value;
            else if (value != null)
               throw new Exception("Entity designer can be used to edit entities only");
            this.RefreshObjectInfo();
         }
      }

      public override void RefreshObjectInfo( bool captionOnly )
      {
         base.RefreshObjectInfo( captionOnly );
         if( !captionOnly )
         {
            // The previous InitDone value is restored afterwards, not forced to true, so a refresh
            // during initialisation leaves the caller's state unchanged.
            bool oldInitDone = this.InitDone;
            this.InitDone = false; // Ignore property grid events
            this.pgdProps.SelectedObject = this.SchemaObject;
            if( this.mTable != null )
               fieldCollectionEditor.ModelessEdit( fieldsEditor, this.mTable, "Fields", this.mTable.Fields );
            this.InitDone = oldInitDone;
         }
      }

      #endregion

      #region External refresh routines (called from outside

      /// <summary>
      /// Acts only on fields whose Table is this control's table. A field still found in Fields
      /// gets its tree node inserted or updated, while a field that has left the collection has its
      /// node removed.
      /// </summary>
      public void RefreshEntityField( C1.Data.SchemaObjects.TableField f )
      {
         // Refresh entity field only if it belongs to the entity
         if( ReferenceEquals( f.Table, this.mTable ) )
         {
            int idx = this.mTable.Fields.IndexOf( f );
            if( idx > -1 )
               fieldCollectionEditor.UpsertTreeNode( f );
            else
               fieldCollectionEditor.RemoveTreeNode( f ); // Remove field that is no longer in the entity
         }
      }

      #endregion

      #region Event handlers

      private void EntityDesignerCtrl_Resize(object sender, System.EventArgs e)
      {
         // Below 30 pixels the ratio is not applied. For example, with Height 300 and a ratio of
         // 0.5 the grid becomes 150 pixels high.
         if (Height < 30)
            return;
         pgdProps.Height = (int)(propsHeightPercent * Height);
      }

      private void splitter1_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
      {
         // For example, if the grid is 120 pixels high in a 300-pixel control, the ratio becomes
         // 0.4 and later resizes keep that proportion.
         propsHeightPercent = (double)pgdProps.Height / (double)Height;
      }

      private void pgdProps_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
      {
         // A Name change passes the old name so the designer can re-register the table. Any other
         // property is considered only for a DbTable, and only when the new value is non-null with
         // a non-empty string form.
         if (e.ChangedItem.PropertyDescriptor.Name == "Name")
            MainForm.Designer.RegisterTableName( mTable, mTable.Schema.Tables, e.OldValue );
         else if ( (this.mTable is C1.Data.SchemaObjects.DbTable) && e.ChangedItem.Value != null && e.ChangedItem.Value.ToString() != "")
         {
            C1.Data.SchemaObjects.DbTable _dbTable = (C1.Data.SchemaObjects.DbTable)this.mTable;
            // Without a connection or connection string the table's fields cannot be read, so no
            // field refresh happens.
            if (_dbTable.Connection == null || _dbTable.Connection.ConnectionString == "")
            {
               return;
            }
            // Refresh child fields if necessary
            if ((e.ChangedItem.PropertyDescriptor.Name == "SelectCommandText" && _dbTable.DataMode == DataModeEnum.SqlBased) || 
                  (e.ChangedItem.PropertyDescriptor.Name == "DbTableName" && _dbTable.DataMode == DataModeEnum.Bound))
            {
               MainForm.Designer.RefreshTableFields(_dbTable, true);
            }
         }
      }

      #endregion
   }
}
