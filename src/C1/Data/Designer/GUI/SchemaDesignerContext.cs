using System;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data.Designer.GUI
{
	/// <summary>The controller of the designer: the views of the schema, its changes and clipboards.</summary>
	internal class SchemaDesignerContext : SchemaObjectChangeListener
	{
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
