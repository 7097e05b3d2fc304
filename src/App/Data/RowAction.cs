/*
 * Action bound to a row, or to a whole rowset when built with the rowset constructor, in which
 * case Row stays null. Process skips locked rows while IgnoreDetachedRow is true, and subclasses
 * can turn that off.
 */
namespace App.Data {
	internal abstract class RowAction : ActionItem {
		protected RowProxy Row;

		internal RowAction(RowProxy row, ActionPhase phase)
			: base(row.Rowset2.CurrentSession, row.Rowset2, phase) {
			Row = row;
		}

		internal RowAction(BaseRowset rowset, ActionPhase phase)
			: base(rowset.CurrentSession, rowset, phase) {
			
		}

		internal override void Process() {
			if ((Row != null) && Row.IsLocked && IgnoreDetachedRow) {
				return;
			}
			base.Process();
		}

		internal RowProxy ActionRow {
			get  {
				return Row;
			}
		}
		internal virtual bool IgnoreDetachedRow {
			get  {
				return true;
			}
		}
	}
}
