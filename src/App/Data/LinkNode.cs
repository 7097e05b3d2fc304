using System;
using System.Collections;
using System.Data;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>A link from the rows of a composite rowset to the rows of one of its simple rowsets.</summary>
	internal abstract class LinkNode : ColumnRelation
	{
		// The links hanging under this one in the link tree of the composite rowset.
		private ArrayList childLinks = new ArrayList();

		internal LinkNode(BaseRowset ownerRowset, BaseRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
		}

		internal void AddChildLink(LinkRelation link)
		{
			childLinks.Add(link);
		}

		internal int ChildLinkCount
		{
			get { return childLinks.Count; }
		}

		internal LinkNode GetChildLink(int index)
		{
			return (LinkNode)childLinks[index];
		}

		/// <summary>The data relation between the simple rowsets that this link follows.</summary>
		internal DataRelation Relation
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>Index of the connection segment the linked rowset is read through.</summary>
		internal int ConnectionId
		{
			get { throw new NotImplementedException(); }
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

		/// <summary>The next link of the chain that starts at the first link; null after the last.</summary>
		internal LinkRelation NextLink()
		{
			throw new NotImplementedException();
		}

		internal void PropagateRowAdded(int rowNo, object parentRow)
		{
			throw new NotImplementedException();
		}

		internal void PropagateRowCommitted(int rowNo, object parentRow)
		{
			throw new NotImplementedException();
		}

		internal void DeleteLinkedRow(BaseRowset source, int rowNo, bool cascade, bool notify)
		{
			throw new NotImplementedException();
		}

		/// <summary>True when the rows of the linked rowset can be taken from a data cache without lookup.</summary>
		internal bool IsMaster
		{
			get { throw new NotImplementedException(); }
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

		/// <summary>Ordinal of the storage column that holds the segment level of a row.</summary>
		internal int SegmentLevel
		{
			get { throw new NotImplementedException(); }
		}
	}

	/// <summary>The link from the rows of a simple table rowset to the rows of its simple rowset.</summary>
	internal class EntityLink : ColumnRelation
	{
		internal EntityLink(SimpleTableRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
		}

		/// <summary>Index of the connection segment the linked rowset is read through.</summary>
		internal int ConnectionId
		{
			get { throw new NotImplementedException(); }
		}
	}
}
