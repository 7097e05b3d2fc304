/*
 * Mutable record of one pending list change: the rowset to notify, the row (null for the whole
 * list), the dependency state, the change type, and the source rowset, row, field and relation it
 * came from. ActionQueue.MergeChange matches entries on these fields and rewrites them in place.
 */
namespace App.Data {
	internal class RowChange {
		internal BaseRowset TargetRowset;
		internal RowProxy Row;
		internal DependencyState Dependents;
		internal System.ComponentModel.ListChangedType ChangeType;
		internal BaseRowset SourceRowset;
		internal RowProxy SourceRow;
		internal BaseField SourceField;
		internal RowsetRelation SourceRef;

		internal RowChange(
			BaseRowset rowset,
			RowProxy row,
			DependencyState dependents,
			System.ComponentModel.ListChangedType changeType,
			BaseRowset sourceRowset,
			RowProxy sourceRow,
			BaseField sourceField,
			RowsetRelation sourceRef
			) {
			TargetRowset = rowset;
			Row = row;
			Dependents = dependents;
			ChangeType = changeType;
			SourceRowset = sourceRowset;
			SourceRow = sourceRow;
			SourceField = sourceField;
			SourceRef = sourceRef;
		}
	}
}
