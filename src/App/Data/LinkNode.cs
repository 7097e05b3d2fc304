using System;
using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>A link from the rows of a composite rowset to the rows of one of its simple rowsets.</summary>
	internal abstract class LinkNode : ColumnRelation
	{
		internal LinkNode(BaseRowset ownerRowset, BaseRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
		}
	}

	/// <summary>A link of a composite rowset that follows a data relation between its simple rowsets.</summary>
	internal class LinkRelation : LinkNode
	{
		internal LinkRelation(ComplexEntityRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal, DataRelation relation, string label)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>A link of a composite rowset to the child rows of a one-to-many relation.</summary>
	internal class ChildRelation2 : LinkRelation
	{
		internal ChildRelation2(ComplexEntityRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal, int segmentLevel, DataRelation relation, string label)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal, relation, label)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>The link from the rows of a simple table rowset to the rows of its simple rowset.</summary>
	internal class EntityLink : ColumnRelation
	{
		internal EntityLink(SimpleTableRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
		}
	}
}
