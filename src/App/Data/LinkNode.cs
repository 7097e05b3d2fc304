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

		/// <summary>The data relation between the simple rowsets that this link follows; null for the first link.</summary>
		internal DataRelation Relation
		{
			get { return dataRelation; }
		}

		/// <summary>Ordinal of the storage column of the composite rowset that holds the row number of the linked row.</summary>
		internal int ConnectionId
		{
			get { return rowNoColumn; }
		}

		/// <summary>Every link of a composite row must find its linked row.</summary>
		internal override bool Required
		{
			get { return true; }
		}

		// Set by LinkRelation.
		protected DataRelation dataRelation;
	}

	/// <summary>A link of a composite rowset that follows a data relation between its simple rowsets.</summary>
	internal class LinkRelation : LinkNode
	{
		internal LinkRelation(ComplexEntityRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal, DataRelation relation, string label)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
			dataRelation = relation;
			Label = label;
		}

		/// <summary>The next link of the chain that starts at the first link; null after the last.</summary>
		internal LinkRelation NextLink()
		{
			// The links are chained in the order they were created, which puts every link after the
			// link it hangs under.
			ArrayList links = ownerRowset.ChildLinkList;
			for (int i = links.IndexOf(this) + 1; i < links.Count; i++)
			{
				LinkRelation next = links[i] as LinkRelation;
				if (next != null)
				{
					return next;
				}
			}
			return null;
		}

		/// <summary>
		/// Gives the row that a new composite row links to through this link the key values of the
		/// row it is joined to (parentRow, null for the first link), then does the same down the
		/// links under this one.
		/// </summary>
		internal void PropagateRowAdded(int rowNo, object parentRow)
		{
			RowProxy row = GetRow(rowNo);
			if (row == null)
			{
				return;
			}
			CopyRelationKeys((RowProxy)parentRow, row);
			for (int i = 0; i < ChildLinkCount; i++)
			{
				((LinkRelation)GetChildLink(i)).PropagateRowAdded(rowNo, row);
			}
		}

		/// <summary>
		/// Ends the adding of the rows a new composite row links to: each linked row still being
		/// added takes the key values of the row it is joined to and is committed, parents first.
		/// </summary>
		internal void PropagateRowCommitted(int rowNo, object parentRow)
		{
			int referencedRowNo = GetReferencedRowNo(rowNo);
			if (referencedRowNo < 0 || referencedRowNo >= referencedRowset.Rows.Count)
			{
				return;
			}
			RowProxy row = (RowProxy)referencedRowset.Rows[referencedRowNo];
			if (row.IsAddingNew)
			{
				CopyRelationKeys((RowProxy)parentRow, row);
				referencedRowset.CommitRow(referencedRowNo);
			}
			for (int i = 0; i < ChildLinkCount; i++)
			{
				((LinkRelation)GetChildLink(i)).PropagateRowCommitted(rowNo, row);
			}
		}

		/// <summary>Deletes the row that the composite row links to through this link.</summary>
		internal void DeleteLinkedRow(BaseRowset source, int rowNo, bool cascade, bool notify)
		{
			int referencedRowNo = GetReferencedRowNo(rowNo);
			if (referencedRowNo != -1)
			{
				referencedRowset.DeleteInTransaction(source, referencedRowNo, cascade, notify);
			}
		}

		/// <summary>True when the rows of the linked rowset can be taken from a data cache without lookup.</summary>
		internal bool IsMaster
		{
			get
			{
				// Only this link reads the rows of that rowset, so cached rows cannot be there twice.
				return referencedRowset.ValueLinkList.Count == 1;
			}
		}

		/// <summary>
		/// Copies the key values across the data relation between the row this link is joined to
		/// and its own row, from the row on the parent side of the relation to the other one.
		/// </summary>
		private void CopyRelationKeys(RowProxy parentRow, RowProxy row)
		{
			if (parentRow == null || dataRelation == null)
			{
				return;
			}
			RowProxy source = parentRow;
			RowProxy target = row;
			if (object.ReferenceEquals(row.StorageRow.Table, dataRelation.ParentTable))
			{
				source = row;
				target = parentRow;
			}
			for (int i = 0; i < dataRelation.ParentColumns.Length; i++)
			{
				target.StorageRow[dataRelation.ChildColumns[i]] = source.StorageRow[dataRelation.ParentColumns[i]];
			}
		}
	}

	/// <summary>A link of a composite rowset to the single row of a many-to-one relation (a lookup row).</summary>
	internal class ChildRelation2 : LinkRelation
	{
		private int segmentLevelColumn;

		internal ChildRelation2(ComplexEntityRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal, int segmentLevel, DataRelation relation, string label)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal, relation, label)
		{
			segmentLevelColumn = segmentLevel;
		}

		/// <summary>Ordinal of the storage column that holds the segment level of a row.</summary>
		internal int SegmentLevel
		{
			get { return segmentLevelColumn; }
		}
	}

	/// <summary>The link from the rows of a simple table rowset to the rows of its simple rowset.</summary>
	internal class EntityLink : ColumnRelation
	{
		internal EntityLink(SimpleTableRowset ownerRowset, SimpleRowset referencedRowset, TableView diagramEntity, int rowNoOrdinal)
			: base(ownerRowset, referencedRowset, diagramEntity, rowNoOrdinal)
		{
		}

		/// <summary>Ordinal of the storage column of the table view rowset that holds the row number of the table row.</summary>
		internal int ConnectionId
		{
			get { return rowNoColumn; }
		}

		/// <summary>Every row of a table view must find its table row.</summary>
		internal override bool Required
		{
			get { return true; }
		}
	}
}
