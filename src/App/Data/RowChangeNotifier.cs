/*
 * Raises change notifications for a row or a whole rowset at the end of an action. The item is
 * disabled unless it is built for the After phase, and Apply does nothing in other phases. For a
 * row it resets the row's fields and raises ItemChanged; without a row it resets every row's
 * fields and raises Reset for the rowset.
 */
using System.ComponentModel;
using System.Data;

namespace App.Data
{
    internal class RowChangeNotifier : RowAction
    {
        /// <summary>
        /// Null when built for a rowset only; FieldCount then reports 0.
        /// </summary>
        protected RowFieldSet RowFields;

        internal RowChangeNotifier(RowFieldSet rowAndFields, ActionPhase phase)
            : base(rowAndFields.Row, phase)
        {
            if (this.Phase != ActionPhase.After)
            {
                this.IsEnabled = false;
            }
            this.RowFields = rowAndFields;
        }

        internal RowChangeNotifier(RowProxy row, ActionPhase phase)
            : base(row, phase)
        {
            if (this.Phase != ActionPhase.After)
            {
                this.IsEnabled = false;
            }
            this.RowFields = new RowFieldSet(row);
        }

        internal RowChangeNotifier(BaseRowset rowset, ActionPhase phase)
            : base(rowset, phase)
        {
            if (this.Phase != ActionPhase.After)
            {
                this.IsEnabled = false;
            }
        }

        /// <summary>
        /// A spawned item covers the row when one is given, otherwise the whole rowset.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy row, int index, ActionPhase phase)
        {
            if (row == null)
            {
                return new RowChangeNotifier(rowset, phase);
            }
            return new RowChangeNotifier(row, phase);
        }

        internal override int FieldCount
        {
            get
            {
                if (this.RowFields != null)
                {
                    return this.RowFields.FieldCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Needs RowFields, so it only serves notifiers built with a row.
        /// </summary>
        internal override BaseField GetField(int fieldIndex)
        {
            return this.RowFields.FieldAt(fieldIndex);
        }

        internal override void Apply()
        {
            ActionPhase phase = this.Phase;
            if (phase != ActionPhase.After)
            {
                return;
            }

            if (this.Row != null)
            {
                // Locked rows are neither reset nor reported.
                if (!this.Row.IsLocked)
                {
                    this.Row.Rowset2.Columns.ResetFields(this.Row.RowIndex2);
                    // ItemChanged is held back only when the row has a Proposed version, which a
                    // DataRow has while an edit is open, and the session's NotificationMode
                    // includes SuppressInEditMode.
                    if (!this.Row.StorageRow.HasVersion(DataRowVersion.Proposed) ||
                        (this.Row.Rowset2.CurrentSession.NotificationMode & ListChangedFlags.SuppressInEditMode) == 0)
                    {
                        this.Notify(this.Row.Rowset2, this.Row, DependencyState.Changed, ListChangedType.ItemChanged, this.Row.Rowset2, this.Row, null, null);
                    }
                }
            }
            else
            {
                // Without a row, the fields of every row are reset before a single Reset
                // notification.
                foreach (RowProxy row in this.RowsetTarget.Rows)
                {
                    this.RowsetTarget.Columns.ResetFields(row.RowIndex2);
                }
                this.Notify(this.RowsetTarget, null, DependencyState.Changed, ListChangedType.Reset, null, null, null, null);
            }
        }
    }
}
