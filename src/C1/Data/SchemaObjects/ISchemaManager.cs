/*
 * Declares the notifications a schema manager receives once a change to a schema object is
 * complete. There is one void method for each completed insert, removal, clear, rename or
 * reference change. Each method is passed the object that changed. The groups cover entities and
 * their fields, diagrams, diagram entities and relationships, relations, joins and connections.
 */
using System;

namespace C1.Data.SchemaObjects
{
	public interface ISchemaManager
	{
		/// <summary>
		/// Receives the whole Schema rather than a single changed object.
		/// </summary>
		void Dirty(Schema schema);
		void Entities_InsertComplete(Table e);
		void Entities_RemoveComplete(Table e);
		void Entity_NameChangeComplete(Table e);
		void EntityFields_InsertComplete(TableField f);
		void EntityFields_RemoveComplete(TableField f);
		/// <summary>
		/// Receives the Table whose field list was cleared, not an individual field.
		/// </summary>
		void EntityFields_ClearComplete(Table t);
		void Field_NameChangeComplete(Field f);
		void TableField_PrimaryKeyChangeComplete(TableField f);
		void ComplexEntityField_DiagramEntityFieldChangeComplete(TableField f);

		void Diagrams_InsertComplete(Diagram d);
		void Diagrams_RemoveComplete(Diagram d);
		void Diagram_NameChangeComplete(Diagram d);

		void DiagramEntities_InsertComplete(TableView de);
		void DiagramEntities_RemoveComplete(TableView de);

		void DiagramRelationships_InsertComplete(ViewRelation dr);
		void DiagramRelationships_RemoveComplete(ViewRelation dr);
		void ViewRelation_RelationChangeComplete(ViewRelation rel);
		void ViewRelation_ParentChangeComplete(ViewRelation vr);
		void ViewRelation_ChildChangeComplete(ViewRelation vr);

		void DiagramEntity_NameChangeComplete(TableView de);
		/// <summary>
		/// Also receives the previous Table, so the old and new entity definitions can be compared.
		/// </summary>
		void DiagramEntity_EntityDefChangeComplete(TableView de, Table oldValue);

		void DiagramEntityFields_InsertComplete(TableViewField f);
		void DiagramEntityFields_RemoveComplete(TableViewField f);

		void Relationships_RemoveComplete(Relation r);
		void Relationships_InsertComplete(Relation r);
		void Relationship_NameChangeComplete(Relation r);
		void Relationship_ParentChangeComplete(Relation r);
		void Relationship_ChildChangeComplete(Relation r);

		void Relationship_JoinsRemoveComplete(JoinCondition join);
		void Relationship_JoinParentFieldChangeComplete(JoinCondition join);
		void Relationship_JoinChildFieldChangeComplete(JoinCondition join);

		void Connections_RemoveComplete(Connection c);
		void Connections_InsertComplete(Connection c);
		void Connection_NameChangeComplete(Connection c);

		/// <summary>
		/// Takes a plain Object, so any kind of schema object can report a design-time info change
		/// through this one method.
		/// </summary>
		void DesignTimeInfoChangeComplete(Object schemaObject);
		
	}	
}
