/*
 * Row action that runs one constraint validator against its row in the Before phase and skips
 * locked rows. It spawns nothing, because CreateItem returns null.
 */
namespace App.Data {
	internal class ConstraintAction : RowAction {
		private ConstraintValidator Constraint;

		internal ConstraintAction(RowProxy row, ConstraintValidator constraint, ActionPhase phase)
			: base(row, phase) {
			Constraint = constraint;
		}

		internal override ActionItem CreateItem(BaseRowset c, RowProxy d, int e, ActionPhase f) {
			return null;
		}

		internal override void Apply() {
			switch (Phase) {
				case ActionPhase.Before:
					if (!Row.IsLocked) {
						Constraint.ValidateRow(Row.RowIndex2);
					}
					break;
			}
		}
	}
}
