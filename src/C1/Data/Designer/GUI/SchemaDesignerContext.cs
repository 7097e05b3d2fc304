using System;
using System.Collections;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Designer.Common;

namespace C1.Data.Designer.GUI
{
	/// <summary>The controller of the designer: the views of the schema, its changes and clipboards.</summary>
	internal class SchemaDesignerContext : SchemaObjectChangeListener
	{
		/// <summary>The schema shown by the designer.</summary>
		internal Schema CurrentSchema;
		/// <summary>True when the schema has changes not yet saved.</summary>
		internal bool IsModified;
		/// <summary>The tree of the verification output.</summary>
		internal TreeView VerificationTree;

		// The trees of the tool windows; each window registers its own.
		internal TreeView EntitiesTree;
		internal TreeView SchemaConnectionsTreeView;
		internal TreeView m_SolutionTree;
		internal TreeView DiagramListInstance;
		/// <summary>The tables of the connected database.</summary>
		internal TreeView mDatabaseTables;

		/// <summary>True while a relation designer applies a change itself.</summary>
		internal bool HandlingDataChange;

		// The clipboards of the tables (and of the table views copied in the diagrams),
		// connections, relations, table fields, data set definitions, table view fields, and of
		// drag and drop.
		internal SchemaClipboard CopyPasteBuffer;
		internal SchemaClipboard Clipboard;
		internal SchemaClipboard m_ClipManager;
		internal SchemaClipboard ClipboardManager;
		internal SchemaClipboard DiagramClipboard;
		internal SchemaClipboard DiagramEntityFieldClipboard;
		internal SchemaClipboard DragDropBuffer;

		internal SchemaDesignerContext()
		{
			CopyPasteBuffer = new SchemaClipboard();
			Clipboard = new SchemaClipboard();
			m_ClipManager = new SchemaClipboard();
			ClipboardManager = new SchemaClipboard();
			DiagramClipboard = new SchemaClipboard();
			DiagramEntityFieldClipboard = new SchemaClipboard();
			DragDropBuffer = new SchemaClipboard();
		}

		// FillTables, FillDataSetDefs, FillRelations and FillConnections fill the four views of the schema objects.
		/// <summary>
		/// The tables: two groups, simple tables (Nodes[0]) and composite tables (Nodes[1]), each
		/// table with its fields. Only table nodes carry their object in Tag.
		/// </summary>
		internal void FillTables()
		{
			EntitiesTree.BeginUpdate();
			EntitiesTree.Nodes.Clear();
			AddNode(EntitiesTree.Nodes, Consts.strDbTables, Consts.imgDbTables, null);
			AddNode(EntitiesTree.Nodes, Consts.strCompositeTables, Consts.imgCompositeTables, null);
			foreach (Table table in CurrentSchema.Tables)
			{
				ShowTable(table);
			}
			EntitiesTree.Nodes[0].Expand();
			EntitiesTree.Nodes[1].Expand();
			EntitiesTree.EndUpdate();
		}

		/// <summary>The data set definitions.</summary>
		internal void FillDataSetDefs()
		{
			FillList(DiagramListInstance, CurrentSchema.DataSetDefs, Consts.imgDataSetDef);
		}

		/// <summary>The relations.</summary>
		internal void FillRelations()
		{
			FillList(m_SolutionTree, CurrentSchema.Relations, Consts.imgRelation);
		}

		/// <summary>The connections.</summary>
		internal void FillConnections()
		{
			FillList(SchemaConnectionsTreeView, CurrentSchema.Connections, Consts.imgSchemaConnection);
		}

		private static TreeNode AddNode(TreeNodeCollection nodes, string text, int image, object tag)
		{
			TreeNode node = nodes.Add(text);
			node.ImageIndex = node.SelectedImageIndex = image;
			node.Tag = tag;
			return node;
		}

		private static void FillList(TreeView tree, CollectionBase objects, int image)
		{
			tree.BeginUpdate();
			tree.Nodes.Clear();
			foreach (object o in objects)
			{
				AddNode(tree.Nodes, Consts.GetObjectName(o), image, o);
			}
			tree.EndUpdate();
		}

		/// <summary>Adds the node of a table of the schema, or refills the one it has, with its fields.</summary>
		private void ShowTable(Table table)
		{
			TreeNode node = ComCtrlServices.FindTreeNodeByTag(EntitiesTree, table);
			if (node == null)
			{
				node = table is CompositeTable
					? AddNode(EntitiesTree.Nodes[1].Nodes, "", Consts.imgCompositeTable, table)
					: AddNode(EntitiesTree.Nodes[0].Nodes, "", Consts.imgDbTable, table);
			}
			node.Text = Consts.GetObjectName(table);
			node.Nodes.Clear();
			foreach (TableField field in table.Fields)
			{
				AddNode(node.Nodes, Consts.GetObjectName(field), field.Bound ? Consts.imgTableField : Consts.imgCalcField, null);
			}
		}

		/// <summary>Adds the node of a new object of the schema to a list, if it has none yet.</summary>
		private void ShowInList(TreeView tree, object o, int image)
		{
			if (ComCtrlServices.FindTreeNodeByTag(tree, o) == null)
			{
				AddNode(tree.Nodes, Consts.GetObjectName(o), image, o);
			}
			SetDirty();
		}

		/// <summary>Drops the node of a removed object and closes its designer.</summary>
		private void RemoveFromList(TreeView tree, object o)
		{
			TreeNode node = ComCtrlServices.FindTreeNodeByTag(tree, o);
			if (node != null)
			{
				node.Remove();
			}
			MainForm.Instance.CloseSchemaItemTab(o);
			SetDirty();
		}

		/// <summary>Shows a new name in the node and in the caption of the object's designer.</summary>
		private void ShowName(TreeView tree, object o)
		{
			TreeNode node = ComCtrlServices.FindTreeNodeByTag(tree, o);
			if (node != null)
			{
				node.Text = Consts.GetObjectName(o);
			}
			propertyGridEx1_PropertyValueChanged(o, true);
			SetDirty();
		}

		/// <summary>The open designer of the diagram (a data set definition's, a composite table's) shows it again.</summary>
		private void RefreshDiagramView(Diagram diagram)
		{
			if (diagram != null)
				propertyGridEx1_PropertyValueChanged(DiagramOwner(diagram), false);
		}

		/// <summary>The graph of the schema, when shown, shows its tables and relations again.</summary>
		private void RefreshGraph()
		{
			if (MainForm.Instance.DiagramDesigner != null)
				MainForm.Instance.DiagramDesigner.RefreshObjectInfo(false);
		}

		/// <summary>The object whose designer shows a diagram: the data set definition, or the composite table.</summary>
		private static object DiagramOwner(Diagram diagram)
		{
			CompositeTableDef def = diagram as CompositeTableDef;
			return def != null ? def.CompositeTable : (object) diagram;
		}

		/// <summary>Closes the designer tabs.</summary>
		internal void CloseTabs()
		{
			MainForm.Instance.CloseAllSchemaItemTabs();
		}

		/// <summary>Sets whether the schema has unsaved changes.</summary>
		internal void SetModified(bool changed)
		{
			IsModified = changed;
			MainForm.Instance.schemaStatusPanel.Text = changed ? Consts.strModified : "";
		}

		/// <summary>True when the graph of the schema is shown.</summary>
		internal bool IsGraphShown(Schema schema)
		{
			return MainForm.Instance.FindSchemaItemDesigner(schema) != null;
		}

		/// <summary>
		/// Applies a name pasted into the property grid: a name another object of the collection
		/// has already (in any case) is refused and the old one is put back.
		/// </summary>
		internal void PasteName(object obj, CollectionBase collection, object oldValue)
		{
			TakeName(obj, collection, oldValue);
		}

		private bool TakeName(object obj, CollectionBase collection, object oldValue)
		{
			string name = Consts.GetObjectName(obj);
			foreach (object o in collection)
			{
				if (o != obj && string.Compare(Consts.GetObjectName(o), name, true) == 0)
				{
					MessageBox.Show(string.Format(Consts.strCouldNotRenameSchemaObject, Consts.GetObjectTypeName(obj), name), Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					obj.GetType().GetProperty("Name").SetValue(obj, oldValue, null);
					return false;
				}
			}
			MainForm.Instance.UpdateTitle();
			return true;
		}

		/// <summary>Opens the designer of a table in a tab (a composite table's shows its definition too), or shows the one open.</summary>
		internal void EditTable(object table)
		{
			if (!MainForm.Instance.ShowSchemaObjectTab(table))
				Open(table is CompositeTable ? (SchemaItemDesignerBaseCtrl) new ComplexEntityDesignerCtrl() : new EntityDesignerCtrl(), table);
		}

		internal void EditConnection(object connection)
		{
			if (!MainForm.Instance.ShowSchemaObjectTab(connection))
				Open(new ConnectionDesignerCtrl(), connection);
		}

		/// <summary>Opens the diagram of a data set definition, or the designer of the composite table whose definition it is.</summary>
		internal void EditDiagram(Diagram diagram)
		{
			object owner = DiagramOwner(diagram);
			if (owner != diagram)
				EditTable(owner);
			else if (!MainForm.Instance.ShowSchemaObjectTab(diagram))
				Open(new DataSetDefDesignerCtrl(), diagram);
		}

		/// <summary>Opens the designer of any object of the schema: a table, a relation, a connection, a data set definition.</summary>
		internal void ShowPropertyPage(object obj)
		{
			if (obj is Table)
				EditTable(obj);
			else if (obj is Connection)
				EditConnection(obj);
			else if (obj is Diagram)
				EditDiagram((Diagram) obj);
			else if (obj is Relation && !MainForm.Instance.ShowSchemaObjectTab(obj))
				Open(new RelationshipDesignerCtrl(), obj);
		}

		private static void Open(SchemaItemDesignerBaseCtrl designer, object obj)
		{
			designer.SchemaObject = obj;
			designer.InitDone = true;
			designer.ShowInTab();
		}

		internal void RefreshTables()
		{
			FillTables();
		}

		internal void RefreshSolutionTree()
		{
			FillRelations();
		}

		/// <summary>Refills the relations; with keepSelection the selected relation stays selected.</summary>
		internal void RefreshSolutionTree(bool keepSelection)
		{
			object selected = m_SolutionTree.SelectedNode != null ? m_SolutionTree.SelectedNode.Tag : null;
			FillRelations();
			if (keepSelection && selected != null)
			{
				m_SolutionTree.SelectedNode = ComCtrlServices.FindTreeNodeByTag(m_SolutionTree, selected);
			}
		}

		internal void ReBindControlBase()
		{
			FillConnections();
		}

		internal void DiagramsListUpdate()
		{
			FillDataSetDefs();
		}

		/// <summary>
		/// The table's DbTableName or SelectCommandText changed: with the "Create fields
		/// automatically" option its fields are retrieved again, after asking (with ask) whether
		/// the existing ones may go.
		/// </summary>
		internal void RefreshTableFields(DbTable dbTable, bool ask)
		{
			if (!MainForm.Instance.Options.AutoCreateFields)
				return;
			if (ask && dbTable.Fields.Count > 0 && MessageBox.Show(Consts.strConfirmRetrieveDbFields, Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			UpdateDbTableFields2(dbTable, true);
		}

		/// <summary>
		/// Retrieves all the fields of the table from the database, or only the new ones; before
		/// all the fields are replaced, the user is asked when some are used by other objects.
		/// A failure is reported, not thrown.
		/// </summary>
		internal void UpdateDbTableFields2(DbTable dbTable, bool all)
		{
			if (all)
			{
				foreach (TableField field in dbTable.Fields)
				{
					if (C1DataSchemaManager.IsSchemaObjectUsed(field))
					{
						if (MessageBox.Show(Consts.strTableFieldsInUse, Consts.strProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
							return;
						break;
					}
				}
			}
			try
			{
				C1.Data.Design.SchemaImporter.RetrieveFields(dbTable, all);
			}
			catch (Exception e)
			{
				MessageBox.Show(Consts.strCouldNotRetrieveFields + Environment.NewLine + e.Message, Consts.strProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			propertyGridEx1_PropertyValueChanged(dbTable, false);
		}

		/// <summary>The fields of a table view were edited: its diagram shows them.</summary>
		internal void UpdateFieldList(Diagram diagram, TableView tableView)
		{
			RefreshDiagramView(diagram);
			SetDirty();
		}

		/// <summary>A table added in the Tables window: the graph of the schema, when shown, shows it.</summary>
		internal void OnDbTableAdded(DbTable table)
		{
			propertyGridEx1_PropertyValueChanged(CurrentSchema, false);
		}

		internal void OnCompositeTableAdded(CompositeTable table)
		{
			propertyGridEx1_PropertyValueChanged(CurrentSchema, false);
		}

		/// <summary>The fields of a table were edited in the collection editor.</summary>
		internal void DbTableChanged(DbTable table)
		{
			ShowTableChange(table);
		}

		internal void CompositeTableChanged(CompositeTable table, bool b, object obj)
		{
			ShowTableChange(table);
		}

		internal void RegisterTableName(Table table, TableCollection tables, object oldName)
		{
			TakeName(table, tables, oldName);
		}

		internal void RelationChangeName(Relation relation, RelationCollection relations, object oldName)
		{
			TakeName(relation, relations, oldName);
		}

		/// <summary>Takes a data set definition's new name; false when it is refused.</summary>
		internal bool PropChanged(DataSetDef dataSetDef, DataSetDefCollection dataSetDefs, object oldValue)
		{
			return TakeName(dataSetDef, dataSetDefs, oldValue);
		}

		/// <summary>A property of a data set definition may have changed; when changed is set, the schema has a change to save.</summary>
		internal void DataSetDefChanged(bool changed)
		{
			if (changed)
				SetDirty();
		}

		/// <summary>A relation made by the designer (an import) shows in the Relations window and the schema graph.</summary>
		internal void RegisterRelation(Relation relation)
		{
			ShowInList(m_SolutionTree, relation, Consts.imgRelation);
			RefreshGraph();
		}

		internal void SetChanged(bool changed)
		{
			SetModified(changed);
		}

		/// <summary>
		/// An item of a constraint or calculation collection was removed; the collections do not
		/// tell the schema, and the designer keeps no undo history: the schema has a change to save.
		/// </summary>
		internal void EnableUndo()
		{
			SetDirty();
		}

		/// <summary>The object of the designer tab shown (the property type editors choose by it).</summary>
		internal object GetEditorSelectedObject()
		{
			return MainForm.Instance.SelectedSchemaObject;
		}

		/// <summary>
		/// A property of the object changed (its name, with captionOnly, as when a label of a tool
		/// window is edited): its open designer and the title show it.
		/// </summary>
		internal void propertyGridEx1_PropertyValueChanged(object obj, bool captionOnly)
		{
			SchemaItemDesignerBaseCtrl designer = MainForm.Instance.FindSchemaItemDesigner(obj);
			if (designer != null)
			{
				designer.RefreshObjectInfo(captionOnly);
			}
			MainForm.Instance.UpdateTitle();
		}

		internal override void SetDirty()
		{
			SetModified(true);
		}

		/// <summary>The views follow the inserts of a paste one by one, so nothing is prepared.</summary>
		internal override void OnBeginPaste(object destObject)
		{
		}

		// The notifications below come from the schema objects (through C1DataSchemaManager) after
		// each change: the views follow them and the schema is marked as changed. The views show
		// the designer's schema (CurrentSchema) only.

		/// <summary>The place of a table or table view in a diagram changed.</summary>
		internal override void DesignTimeInfoChangeComplete(object schemaObject)
		{
			SetDirty();
		}

		/// <summary>A table view was given another table (and took its fields).</summary>
		internal override void DiagramEntity_EntityDefChangeComplete(TableView de)
		{
			RefreshDiagramView(de.Diagram);
			SetDirty();
		}

		/// <summary>The free key fields of a composite table changed with its definition.</summary>
		internal override void ComplexEntityField_CheckFreePrimaries(TableView tv)
		{
			ComplexEntityDesignerCtrl designer = MainForm.Instance.FindSchemaItemDesigner(DiagramOwner(tv.Diagram)) as ComplexEntityDesignerCtrl;
			if (designer != null)
			{
				designer.RefreshFieldsList();
			}
			ShowTableChange(((CompositeTableDef) tv.Diagram).CompositeTable);
		}

		/// <summary>The fields of a table view were taken again from its table.</summary>
		internal override void RetrieveFields(TableView tv)
		{
			ComplexEntityDesignerCtrl designer = MainForm.Instance.FindSchemaItemDesigner(DiagramOwner(tv.Diagram)) as ComplexEntityDesignerCtrl;
			if (designer != null)
			{
				designer.RefreshDiagramEntity(tv);
			}
			SetDirty();
		}

		// The schema never calls OnSchemaReset, OnObjectChanged, OnEntityChanged,
		// OnDiagramEntityAdded or OnDiagramEntityRemoved: there is nothing to do.
		internal override void OnSchemaReset()
		{
		}

		internal override void OnObjectChanged(object obj)
		{
		}

		internal override void Entities_InsertComplete(Table e)
		{
			if (e.Schema != CurrentSchema) return;
			ShowTable(e);
			RefreshGraph();
			SetDirty();
		}

		internal override void Entities_RemoveComplete(Table e)
		{
			if (e.Schema != CurrentSchema) return;
			RemoveFromList(EntitiesTree, e);
			RefreshGraph();
		}

		internal override void Entity_NameChangeComplete(Table e)
		{
			if (e.Schema != CurrentSchema) return;
			ShowName(EntitiesTree, e);
			RefreshGraph();
		}

		internal override void OnEntityChanged(Table table)
		{
		}

		/// <summary>Shows the fields of a table of the schema again, after a change of them.</summary>
		private void ShowTableChange(Table table)
		{
			if (table == null || table.Schema != CurrentSchema) return;
			if (ComCtrlServices.FindTreeNodeByTag(EntitiesTree, table) != null)
			{
				ShowTable(table);
			}
			RefreshGraph();
			SetDirty();
		}

		internal override void EntityFields_InsertComplete(TableField f)
		{
			ShowFieldChange(f);
			ShowTableChange(f.Table);
		}

		internal override void EntityFields_RemoveComplete(TableField f)
		{
			ShowFieldChange(f);
			ShowTableChange(f.Table);
		}

		/// <summary>The open designer of the field's table lists the field added (a paste), or no longer lists it.</summary>
		private void ShowFieldChange(TableField f)
		{
			SchemaItemDesignerBaseCtrl designer = f.Table != null ? MainForm.Instance.FindSchemaItemDesigner(f.Table) : null;
			if (designer is EntityDesignerCtrl)
				((EntityDesignerCtrl) designer).RefreshEntityField(f);
			else if (designer is ComplexEntityDesignerCtrl && f is CompositeTableField)
				((ComplexEntityDesignerCtrl) designer).RefreshFieldsList((CompositeTableField) f);
		}

		internal override void EntityFields_ClearComplete(Table t)
		{
			ShowTableChange(t);
		}

		internal override void Field_NameChangeComplete(Field f)
		{
			if (f is TableField)
			{
				ShowTableChange(((TableField) f).Table);
			}
			else
			{
				SetDirty();
			}
		}

		/// <summary>A field of a composite table was given another table view field.</summary>
		internal override void ComplexEntityField_DiagramEntityFieldChangeComplete(TableField f)
		{
			ComplexEntityDesignerCtrl designer = MainForm.Instance.FindSchemaItemDesigner(f.Table) as ComplexEntityDesignerCtrl;
			if (designer != null && f is CompositeTableField)
			{
				designer.RefreshFieldsList((CompositeTableField) f);
			}
			ShowTableChange(f.Table);
		}

		internal override void TableField_PrimaryKeyChangeComplete(TableField f)
		{
			ShowTableChange(f.Table);
		}

		internal override void Diagrams_InsertComplete(Diagram d)
		{
			if (d.Schema != CurrentSchema) return;
			ShowInList(DiagramListInstance, d, Consts.imgDataSetDef);
		}

		internal override void Diagrams_RemoveComplete(Diagram d)
		{
			if (d.Schema != CurrentSchema) return;
			RemoveFromList(DiagramListInstance, d);
		}

		internal override void Diagram_NameChangeComplete(Diagram d)
		{
			if (d.Schema != CurrentSchema) return;
			ShowName(DiagramListInstance, d);
		}

		// The table views and view relations show in the designers of their diagrams: the open
		// designer of the diagram shows them again. Their fields show again when a table view
		// takes them from its table, or after they are edited (UpdateFieldList).

		internal override void DiagramRelationships_InsertComplete(ViewRelation dr)
		{
			RefreshDiagramView(dr.Diagram);
			SetDirty();
		}

		internal override void DiagramRelationships_RemoveComplete(ViewRelation dr)
		{
			RefreshDiagramView(dr.Diagram);
			SetDirty();
		}

		internal override void DiagramEntities_InsertComplete(TableView de)
		{
			RefreshDiagramView(de.Diagram);
			SetDirty();
		}

		internal override void DiagramEntities_RemoveComplete(TableView de)
		{
			RefreshDiagramView(de.Diagram);
			SetDirty();
		}

		internal override void DiagramEntity_NameChangeComplete(TableView de)
		{
			RefreshDiagramView(de.Diagram);
			SetDirty();
		}

		// Adding and Removing come before a table view is added to or removed from a diagram;
		// there is nothing to prepare.
		internal override void OnDiagramEntityAdding(TableView view)
		{
		}

		internal override void OnDiagramEntityRemoving(TableView view)
		{
		}

		internal override void OnDiagramEntityAdded(TableView view)
		{
		}

		internal override void OnDiagramEntityRemoved(TableView view)
		{
		}

		internal override void DiagramEntityFields_InsertComplete(TableViewField f)
		{
			SetDirty();
		}

		internal override void DiagramEntityFields_RemoveComplete(TableViewField f)
		{
			SetDirty();
		}

		internal override void ViewRelation_RelationChangeComplete(ViewRelation rel)
		{
			RefreshDiagramView(rel.Diagram);
			SetDirty();
		}

		internal override void Relationships_RemoveComplete(Relation r)
		{
			if (r.Schema != CurrentSchema) return;
			RemoveFromList(m_SolutionTree, r);
			RefreshGraph();
		}

		internal override void Relationships_InsertComplete(Relation r)
		{
			if (r.Schema != CurrentSchema) return;
			ShowInList(m_SolutionTree, r, Consts.imgRelation);
			RefreshGraph();
		}

		internal override void Relationship_NameChangeComplete(Relation r)
		{
			if (r.Schema != CurrentSchema) return;
			ShowName(m_SolutionTree, r);
			RefreshGraph();
		}

		internal override void Relationship_ParentChangeComplete(Relation r)
		{
			if (r.Schema == CurrentSchema)
				RefreshGraph();
			SetDirty();
		}

		internal override void Relationship_ChildChangeComplete(Relation r)
		{
			if (r.Schema == CurrentSchema)
				RefreshGraph();
			SetDirty();
		}

		/// <summary>The designer of the join's relation shows its joins again.</summary>
		internal override void Relationship_JoinsRemoveComplete(JoinCondition join)
		{
			RelationshipDesignerCtrl designer = MainForm.Instance.FindSchemaItemDesigner(join.Owner.Relation) as RelationshipDesignerCtrl;
			if (designer != null)
			{
				designer.RemoveJoinComplete(join);
			}
			SetDirty();
		}

		internal override void Connections_RemoveComplete(Connection c)
		{
			if (c.Schema != CurrentSchema) return;
			RemoveFromList(SchemaConnectionsTreeView, c);
		}

		internal override void Connections_InsertComplete(Connection c)
		{
			if (c.Schema != CurrentSchema) return;
			ShowInList(SchemaConnectionsTreeView, c, Consts.imgSchemaConnection);
		}

		internal override void Connection_NameChangeComplete(Connection c)
		{
			if (c.Schema != CurrentSchema) return;
			ShowName(SchemaConnectionsTreeView, c);
		}
	}
}
