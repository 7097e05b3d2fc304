/*
 * Processes a batch of rows whose fields changed, in one action tree. RowUpdateBatch.Prepare
 * attaches a RowChangeNotifier for each unlocked row, spawns dependent actions from each such row,
 * and calls CommitAddNewIfValid on every row in the batch. Spawned items for batch rows become
 * RowRecordView items that reset the row in the After phase. Changes queued during the batch for
 * fields outside it collect in PendingRows and run as a further batch after the children finish.
 */
using System;
using System.Collections;

namespace App.Data
{
	using Internal = C1.Data.Internal;
    internal class RowUpdateBatch : ActionItem
    {
        /// <summary>
        /// The rows and fields this batch covers; CreateItem and QueueRowUpdate check against it.
        /// </summary>
        internal RowFieldSetCollection BatchRows;
        /// <summary>
        /// Created on first use by QueueRowUpdate; AfterChildren runs these rows as a new batch.
        /// </summary>
        internal RowFieldSetCollection PendingRows;
        /// <summary>
        /// Batch rows for which CreateItem has already built an item; QueueRowUpdate ignores
        /// changes to them.
        /// </summary>
        internal ArrayList ProcessedRows;

        internal RowUpdateBatch(Internal.RowsetSession session, RowFieldSetCollection updateRows, ActionPhase phase)
            : base(session, null, phase)
        {
            this.BatchRows = new RowFieldSetCollection(updateRows);
        }

        internal override void Prepare()
        {
            int i;
            for (i = 0; i < this.BatchRows.SetCount; i++)
            {
                RowFieldSet b = this.BatchRows[i];
                RowProxy row = b.Row;
                if (!row.IsLocked)
                {
                    // Notifiers are attached only for unlocked rows and act only in the After
                    // phase.
                    RowChangeNotifier notifier = new RowChangeNotifier(b, ActionPhase.After);
                    this.AttachChild(notifier, false, false);
                }
            }

            // Spawns dependent actions for each unlocked row through its rowset, with index -1 and
            // the After phase. They are registered: the field change's own visit queued every row
            // it reached, so a second visit from each row would reset a linked row twice.
            for (i = 0; i < this.BatchRows.SetCount; i++)
            {
                RowProxy addedRow = this.BatchRows[i].Row;
                if (!addedRow.IsLocked)
                {
                    this.Spawn(addedRow.Rowset2, addedRow, -1, ActionPhase.After, true, false);
                }
            }

            // Runs for every row in the batch, locked ones included.
            for (i = 0; i < this.BatchRows.SetCount; i++)
            {
                RowProxy addedRow = this.BatchRows[i].Row;
                addedRow.CommitAddNewIfValid();
            }
        }

        /// <summary>
        /// Only rows in the batch get a RowRecordView, built from their own field set, and each is
        /// recorded as processed; any other row gets no item.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy addedRow, int oldIndex, ActionPhase phase)
        {
            for (int i = 0; i < this.BatchRows.SetCount; i++)
            {
                RowFieldSet item = this.BatchRows[i];
                if (addedRow == item.Row)
                {
                    if (this.ProcessedRows == null)
                    {
                        this.ProcessedRows = new ArrayList();
                    }
                    this.ProcessedRows.Add(addedRow);
                    return new RowRecordView(item, phase);
                }
            }
            return null;
        }

        internal override void AfterChildren()
        {
            if (this.PendingRows != null)
            {
                // The follow-up batch runs in the Complete phase; rows that change again during it
                // are gathered in its own PendingRows.
                RowUpdateBatch savedEvent = new RowUpdateBatch(this.Context.Session, this.PendingRows, ActionPhase.Complete);
                savedEvent.ExecuteIn(false, EditMode.Cascade);
            }
        }

        /// <summary>
        /// A change is ignored when the batch already covers that row and field, or when the row
        /// was already processed; otherwise it is queued for the follow-up batch.
        /// </summary>
        internal void QueueRowUpdate(RowProxy row, BaseField field)
        {
            if (this.BatchRows.ContainsField(row, field))
            {
                return;
            }

            if ((this.ProcessedRows != null) && (this.ProcessedRows.IndexOf(row) != -1))
            {
                return;
            }

            if (this.PendingRows == null)
            {
                this.PendingRows = new RowFieldSetCollection();
            }

            this.PendingRows.AddField(row, field);
        }
    }

    /// <summary>
    /// Resets an unlocked row in the After phase; it is disabled and does nothing in every other
    /// phase.
    /// </summary>
    internal class RowRecordView : RowAction
    {
        protected RowFieldSet RowFields;

        internal RowRecordView(RowFieldSet rowAndFields, ActionPhase phase)
            : base(rowAndFields.Row, phase)
        {
            if (this.Phase != ActionPhase.After)
            {
                this.IsEnabled = false;
            }
            this.RowFields = rowAndFields;
        }

        internal RowRecordView(RowProxy row, ActionPhase phase)
            : base(row, phase)
        {
            if (this.Phase != ActionPhase.After)
            {
                this.IsEnabled = false;
            }
            this.RowFields = new RowFieldSet(row);
        }


        /// <summary>
        /// A request with no row, covering a whole rowset, produces no item.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy addedRow, int index, ActionPhase phase)
        {
            if (addedRow == null)
            {
                return null;
            }
            return new RowRecordView(addedRow, phase);
        }

        internal override int FieldCount
        {
            get { return this.RowFields.FieldCount; }
        }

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

            if (!this.Row.IsLocked)
            {
                this.Row.ResetRow();
                return;
            }
        }
    }
}
