/*
 * Links two rowsets by identical row numbers, forwarding new rows to the referenced rowset's
 * children and rewrapping change notifications for the owner rowset.
 */
using System.Runtime;
using System.Collections;
using C1.Data.SchemaObjects;

namespace App.Data
{
	internal class ReferenceField : RowsetRelation
	{
		internal ReferenceField(BaseRowset ownerRowset, BaseRowset referencedRowset, TableView diagramEntity) : base(ownerRowset, referencedRowset, diagramEntity)
		{
		}

		internal override int GetReferencedRowNo(int c)
		{
			return c;
		}

		internal override void AssignNewRow(StorageRow c)
		{
			// Forwards the new row to each child relation of the referenced rowset.
			foreach (RowsetRelation child in referencedRowset.ChildLinkList)
				child.AssignNewRow(c);
		}

		internal override void CollectMatchingRows(ArrayList c, int d)
		{
			c.Add(d);
		}

		internal override int FindReferencedRowNo(int c)
		{
			return c;
		}

		override internal RowChange CreateChangeArgs(RowChange c)
		{
			if (c.Row == null)
				return base.CreateChangeArgs(c);
			// Wraps the owner row at the source row's RowIndex2, marked dependent.
			return new RowChange(ownerRowset, (RowProxy)ownerRowset.Rows[c.Row.RowIndex2], DependencyState.Dependent, c.ChangeType, c.SourceRowset, c.SourceRow, c.SourceField, c.SourceRef);
		}
	}
}
