/*
 * Declares the callbacks a schema change listener must supply; every member is abstract, so a
 * concrete listener overrides all of them. Each callback takes the object concerned, grouped by
 * kind: tables, table fields, diagrams, diagram relations, table views and their fields, relations
 * and joins, and connections. There are also members for schema reset, generic change, dirty
 * marking and paste bracketing.
 */
namespace C1.Data.SchemaObjects
{
	internal abstract class SchemaObjectChangeListener
	{
		/// <summary>
		/// Reset concerns the whole schema, so no object is passed; OnObjectChanged takes any
		/// changed object untyped.
		/// </summary>
		internal abstract void OnSchemaReset();
		internal abstract void OnObjectChanged(object obj);
		internal abstract void SetDirty();
		/// <summary>
		/// Called with the paste target before a paste, and with null after it.
		/// </summary>
		internal abstract void OnBeginPaste(object destObject);
		/// <summary>
		/// Called with the Table or TableView whose design-time information changed.
		/// </summary>
		internal abstract void DesignTimeInfoChangeComplete(object schemaObject);

		/// <summary>
		/// Table-level callbacks receive the affected Table.
		/// </summary>
		internal abstract void Entities_InsertComplete(Table e);
		internal abstract void Entities_RemoveComplete(Table e);
		internal abstract void Entity_NameChangeComplete(Table e);
		internal abstract void OnEntityChanged(Table table);

		internal abstract void EntityFields_InsertComplete(TableField f);
		internal abstract void EntityFields_RemoveComplete(TableField f);
		/// <summary>
		/// Clearing passes the Table, not a field.
		/// </summary>
		internal abstract void EntityFields_ClearComplete(Table t);
		/// <summary>
		/// Takes the base Field type, unlike the TableField members around it.
		/// </summary>
		internal abstract void Field_NameChangeComplete(Field f);
		internal abstract void ComplexEntityField_DiagramEntityFieldChangeComplete(TableField f);
		internal abstract void TableField_PrimaryKeyChangeComplete(TableField f);

		internal abstract void Diagrams_InsertComplete(Diagram d);
		internal abstract void Diagrams_RemoveComplete(Diagram d);
		internal abstract void Diagram_NameChangeComplete(Diagram d);

		internal abstract void DiagramRelationships_InsertComplete(ViewRelation dr);
		internal abstract void DiagramRelationships_RemoveComplete(ViewRelation dr);

		internal abstract void DiagramEntities_InsertComplete(TableView de);
		internal abstract void DiagramEntities_RemoveComplete(TableView de);
		internal abstract void DiagramEntity_NameChangeComplete(TableView de);
		/// <summary>
		/// Table views have separate Adding/Removing and Added/Removed callbacks besides the
		/// InsertComplete/RemoveComplete pair.
		/// </summary>
		internal abstract void OnDiagramEntityAdding(TableView view);
		internal abstract void OnDiagramEntityRemoving(TableView view);
		internal abstract void OnDiagramEntityAdded(TableView view);
		internal abstract void OnDiagramEntityRemoved(TableView view);
		internal abstract void DiagramEntity_EntityDefChangeComplete(TableView de);
		internal abstract void ComplexEntityField_CheckFreePrimaries(TableView tv);
		internal abstract void RetrieveFields(TableView tv);

		internal abstract void DiagramEntityFields_InsertComplete(TableViewField f);
		internal abstract void DiagramEntityFields_RemoveComplete(TableViewField f);
		internal abstract void ViewRelation_RelationChangeComplete(ViewRelation rel);

		internal abstract void Relationships_RemoveComplete(Relation r);
		internal abstract void Relationships_InsertComplete(Relation r);
		internal abstract void Relationship_NameChangeComplete(Relation r);
		internal abstract void Relationship_ParentChangeComplete(Relation r);
		internal abstract void Relationship_ChildChangeComplete(Relation r);
		/// <summary>
		/// Passes the JoinCondition itself; RelationshipDesignerCtrl.RemoveJoinComplete takes the
		/// same parameter type.
		/// </summary>
		internal abstract void Relationship_JoinsRemoveComplete(JoinCondition join);

		internal abstract void Connections_RemoveComplete(Connection c);
		internal abstract void Connections_InsertComplete(Connection c);
		internal abstract void Connection_NameChangeComplete(Connection c);
	}
}
