/*
 * Writes one field value in three phases handled by Apply. Before raises ColumnChanging, which may
 * replace the pending value; Execute stores the value; After writes the field values and records
 * the field in the context. The root action holds the value to write, and also the original value
 * when it was created in the Default phase; children reach both through RootItem. Prepare, for a
 * Before-phase item, attaches a TableAction when the row has no pending changes, one
 * ConstraintAction per field and rowset validator, and whatever Spawn creates.
 */
namespace App.Data {
	internal class FieldValueAction : FieldAction {
		protected object OriginalValue;
		protected object ValueToWrite;

		internal FieldValueAction(RowProxy row, int fieldNo, object newVal, ActionPhase phase)
			: base(row, fieldNo, phase) {
			ValueToWrite = newVal;
			
			if (phase == ActionPhase.Default) { 
				
				OriginalValue = row.GetValueInternal(fieldNo, default(bool), DataRowVersionEnum.Current, false);
			}
		}

		internal override ActionItem CreateItem(BaseRowset c, RowProxy d, int e, ActionPhase f) {
			if (d == null) { 
				return null;
			}
			return new FieldValueAction(d, e, null, f);
		}

		internal override void Prepare() {
			// Only Before-phase items build children. Spawn then adds another FieldValueAction for
			// the same field, flagged to skip its own visit and preparation.
			if ((Phase != ActionPhase.Before)) { 
				return;
			}

			TableAction tableAction = null;
			if (!Row.HasPendingChanges) {
				// we pre-queue a changed row/non-error event
				tableAction = new TableAction(Row, ActionPhase.Default);
				// Both flags are false, so the TableAction prepares itself and is visited by its
				// rowset when it runs.
				AttachChild(tableAction, false, false);
			}
		
			BaseField field = FieldSpec;

			ConstraintAction cstr;
			if (field.ConstraintSet != null) {
				foreach (ConstraintValidator constraint in field.ConstraintSet.Validators) {
					cstr = new ConstraintAction(Row, constraint, ActionPhase.Before);
					AttachChild(cstr, true, true);
				}
			}
			if (Row.Rowset2.FieldConstraintSet != null) {
				foreach (ConstraintValidator constraint in Row.Rowset2.FieldConstraintSet.Validators) { 
					cstr = new ConstraintAction(Row, constraint, ActionPhase.Before);
					AttachChild(cstr, true, true);
				}
			}

			Spawn(RowsetTarget, Row, FieldNo, ActionPhase.Before, true, true);
		}

		internal override void Apply() {
			// The cast needs the root to be a FieldValueAction. The value always comes from the
			// root, not from this item's own WriteValue.
			FieldValueAction rootAction = (FieldValueAction)RootItem;
			object val = rootAction.WriteValue;
			switch (Phase) { 
				case ActionPhase.Before:
					// the pre-execution event
					try {
						// must set the value again since the event handlers can mess this up
						Row.ColumnChanging(FieldNo, ref val);
					}
					catch (System.Exception ex) {
						// A failing handler surfaces as a wrapped exception carrying the table and
						// field, and that exception stops the action.
						throw DataActionCanceledException.Wrap(RowsetTarget.Table, FieldSpec.DataField, ex);
					}

					// Writing the value back lets a handler's replacement reach the Execute and
					// After phases.
					rootAction.WriteValue = val;
					break;
				case ActionPhase.After:
					// the post-execution event
					BaseField columnToNotify = FieldSpec;
					Row.WriteFieldValues(FieldNo, val, rootAction.Original);
					
					// Passing this item lets AddFieldSet route the field to a RowUpdateBatch root
					// when there is one.
					Context.AddFieldSet(this, Row, columnToNotify);
					break;
				case ActionPhase.Execute:
					// action execution
					
					Row.TrackChangedIndex(FieldNo); // make sure the initial value is in storage before we apply the change
				
					FieldSpec.Set(Row.RowIndex2, val, Row.Rowset2, Row, FieldSpec, true);
					break;
			}
		}

		// accessors
		internal object Original {
			get  {
				return OriginalValue;
			}
		}

		internal object WriteValue {
			get  {
				return ValueToWrite;
			}
			set  {
				ValueToWrite = value;
			}
		}

		internal BaseField FieldSpec {
			get  {
				return Row.Rowset2.Columns[FieldNo];
			}
		}
	}
}
