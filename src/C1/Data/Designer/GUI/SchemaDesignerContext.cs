using System;
using System.Collections;
using System.Windows.Forms;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>The controller of the designer: the views of the schema, its changes and clipboards.</summary>
	internal class SchemaDesignerContext : SchemaObjectChangeListener
	{
		/// <summary>The schema shown by the designer.</summary>
		internal Schema dbc;
		/// <summary>True when the schema has changes not yet saved.</summary>
		internal bool dbe;
		/// <summary>The tree of the verification output.</summary>
		internal TreeView dbb;

		// The trees of the tool windows; each window registers its own.
		internal TreeView EntitiesTree;
		internal TreeView SchemaConnectionsTreeView;
		internal TreeView m_SolutionTree;
		internal TreeView DiagramListInstance;
		/// <summary>The tables of the connected database.</summary>
		internal TreeView mDatabaseTables;

		/// <summary>True while a relation designer applies a change itself.</summary>
		internal bool HandlingDataChange;

		// The clipboards of the tables, connections, relations, table fields, data set
		// definitions, table view fields, and of drag and drop.
		internal SchemaClipboard CopyPasteBuffer;
		internal SchemaClipboard Clipboard;
		internal SchemaClipboard m_ClipManager;
		internal SchemaClipboard ClipboardManager;
		internal SchemaClipboard DiagramClipboard;
		internal SchemaClipboard DiagramEntityFieldClipboard;
		internal SchemaClipboard DragDropBuffer;

		// KJ, KY, KV and KZ fill the four views of the schema objects.
		internal void KJ()
		{
			throw new NotImplementedException();
		}

		internal void KY()
		{
			throw new NotImplementedException();
		}

		internal void KV()
		{
			throw new NotImplementedException();
		}

		internal void KZ()
		{
			throw new NotImplementedException();
		}

		/// <summary>Closes the designer tabs.</summary>
		internal void L0()
		{
			throw new NotImplementedException();
		}

		/// <summary>Sets whether the schema has unsaved changes.</summary>
		internal void LS(bool changed)
		{
			throw new NotImplementedException();
		}

		/// <summary>True when the graph of the schema is shown.</summary>
		internal bool KO(Schema schema)
		{
			throw new NotImplementedException();
		}

		/// <summary>Applies a name pasted into the property grid.</summary>
		internal void LZ(object obj, CollectionBase collection, object oldValue)
		{
			throw new NotImplementedException();
		}

		internal void EditTable(object table)
		{
			throw new NotImplementedException();
		}

		internal void EditConnection(object connection)
		{
			throw new NotImplementedException();
		}

		internal void EditDiagram(Diagram diagram)
		{
			throw new NotImplementedException();
		}

		internal void ShowPropertyPage(object obj)
		{
			throw new NotImplementedException();
		}

		internal void RefreshTables()
		{
			throw new NotImplementedException();
		}

		internal void RefreshSolutionTree()
		{
			throw new NotImplementedException();
		}

		internal void RefreshSolutionTree(bool b)
		{
			throw new NotImplementedException();
		}

		internal void ReBindControlBase()
		{
			throw new NotImplementedException();
		}

		internal void DiagramsListUpdate()
		{
			throw new NotImplementedException();
		}

		internal void RefreshTableFields(DbTable dbTable, bool b)
		{
			throw new NotImplementedException();
		}

		/// <summary>Retrieves all the fields of the table from the database, or only the new ones.</summary>
		internal void UpdateDbTableFields2(DbTable dbTable, bool all)
		{
			throw new NotImplementedException();
		}

		internal void UpdateFieldList(Diagram diagram, TableView tableView)
		{
			throw new NotImplementedException();
		}

		internal void OnDbTableAdded(DbTable table)
		{
			throw new NotImplementedException();
		}

		internal void OnCompositeTableAdded(CompositeTable table)
		{
			throw new NotImplementedException();
		}

		internal void DbTableChanged(DbTable table)
		{
			throw new NotImplementedException();
		}

		internal void CompositeTableChanged(CompositeTable table, bool b, object obj)
		{
			throw new NotImplementedException();
		}

		internal void RegisterTableName(Table table, TableCollection tables, object oldName)
		{
			throw new NotImplementedException();
		}

		internal void RelationChangeName(Relation relation, RelationCollection relations, object oldName)
		{
			throw new NotImplementedException();
		}

		internal bool PropChanged(DataSetDef dataSetDef, DataSetDefCollection dataSetDefs, object oldValue)
		{
			throw new NotImplementedException();
		}

		internal void Act(bool b)
		{
			throw new NotImplementedException();
		}

		internal void RegisterRelation(Relation relation)
		{
			throw new NotImplementedException();
		}

		internal void SetChanged(bool changed)
		{
			throw new NotImplementedException();
		}

		internal void EnableUndo()
		{
			throw new NotImplementedException();
		}

		internal object GetEditorSelectedObject()
		{
			throw new NotImplementedException();
		}

		internal void propertyGridEx1_PropertyValueChanged(object obj, bool b)
		{
			throw new NotImplementedException();
		}

		internal override void SetDirty()
		{
			throw new NotImplementedException();
		}

		internal override void OnBeginPaste(object destObject)
		{
			throw new NotImplementedException();
		}

		internal override void DesignTimeInfoChangeComplete(object schemaObject)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntity_EntityDefChangeComplete(TableView de)
		{
			throw new NotImplementedException();
		}

		internal override void ComplexEntityField_CheckFreePrimaries(TableView tv)
		{
			throw new NotImplementedException();
		}

		internal override void RetrieveFields(TableView tv)
		{
			throw new NotImplementedException();
		}

		internal override void OnSchemaReset()
		{
			throw new NotImplementedException();
		}

		internal override void OnObjectChanged(object obj)
		{
			throw new NotImplementedException();
		}

		internal override void Entities_InsertComplete(Table e)
		{
			throw new NotImplementedException();
		}

		internal override void Entities_RemoveComplete(Table e)
		{
			throw new NotImplementedException();
		}

		internal override void Entity_NameChangeComplete(Table e)
		{
			throw new NotImplementedException();
		}

		internal override void OnEntityChanged(Table table)
		{
			throw new NotImplementedException();
		}

		internal override void EntityFields_InsertComplete(TableField f)
		{
			throw new NotImplementedException();
		}

		internal override void EntityFields_RemoveComplete(TableField f)
		{
			throw new NotImplementedException();
		}

		internal override void EntityFields_ClearComplete(Table t)
		{
			throw new NotImplementedException();
		}

		internal override void Field_NameChangeComplete(Field f)
		{
			throw new NotImplementedException();
		}

		internal override void ComplexEntityField_DiagramEntityFieldChangeComplete(TableField f)
		{
			throw new NotImplementedException();
		}

		internal override void TableField_PrimaryKeyChangeComplete(TableField f)
		{
			throw new NotImplementedException();
		}

		internal override void Diagrams_InsertComplete(Diagram d)
		{
			throw new NotImplementedException();
		}

		internal override void Diagrams_RemoveComplete(Diagram d)
		{
			throw new NotImplementedException();
		}

		internal override void Diagram_NameChangeComplete(Diagram d)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramRelationships_InsertComplete(ViewRelation dr)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramRelationships_RemoveComplete(ViewRelation dr)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntities_InsertComplete(TableView de)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntities_RemoveComplete(TableView de)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntity_NameChangeComplete(TableView de)
		{
			throw new NotImplementedException();
		}

		internal override void OnDiagramEntityAdding(TableView view)
		{
			throw new NotImplementedException();
		}

		internal override void OnDiagramEntityRemoving(TableView view)
		{
			throw new NotImplementedException();
		}

		internal override void OnDiagramEntityAdded(TableView view)
		{
			throw new NotImplementedException();
		}

		internal override void OnDiagramEntityRemoved(TableView view)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntityFields_InsertComplete(TableViewField f)
		{
			throw new NotImplementedException();
		}

		internal override void DiagramEntityFields_RemoveComplete(TableViewField f)
		{
			throw new NotImplementedException();
		}

		internal override void ViewRelation_RelationChangeComplete(ViewRelation rel)
		{
			throw new NotImplementedException();
		}

		internal override void Relationships_RemoveComplete(Relation r)
		{
			throw new NotImplementedException();
		}

		internal override void Relationships_InsertComplete(Relation r)
		{
			throw new NotImplementedException();
		}

		internal override void Relationship_NameChangeComplete(Relation r)
		{
			throw new NotImplementedException();
		}

		internal override void Relationship_ParentChangeComplete(Relation r)
		{
			throw new NotImplementedException();
		}

		internal override void Relationship_ChildChangeComplete(Relation r)
		{
			throw new NotImplementedException();
		}

		internal override void Relationship_JoinsRemoveComplete(JoinCondition join)
		{
			throw new NotImplementedException();
		}

		internal override void Connections_RemoveComplete(Connection c)
		{
			throw new NotImplementedException();
		}

		internal override void Connections_InsertComplete(Connection c)
		{
			throw new NotImplementedException();
		}

		internal override void Connection_NameChangeComplete(Connection c)
		{
			throw new NotImplementedException();
		}
	}
}
