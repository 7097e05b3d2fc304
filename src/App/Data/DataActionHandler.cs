/*
 * Two row actions that run in the Before, Execute and After phases of the action framework and
 * keep shared state on the root item of their tree. AutoCommitRowAction commits a row that is
 * being added and can skip the whole tree when a parent row is still new or when an automatic
 * commit fails. RowSnapshotAction deletes rows after saving each row's values and writes those
 * values back in the After phase.
 */
using System;
using System.Collections;
using System.Data;
using RowEndEditAction = App.Data.ChildLoadStep;

namespace App.Data
{
    /// <summary>
    /// Commits a new row: Before locks it, Execute commits it in the rowset and ends add-new, After
    /// marks it unchanged. The automatic flag chooses whether commit failures are reported or
    /// thrown, and is passed to every spawned item.
    /// </summary>
    internal class AutoCommitRowAction : RowAction
    {
        private bool automatic;
        /// <summary>
        /// Read and written only on the root item, so a skip decided by any item stops Apply for
        /// the whole tree.
        /// </summary>
        private bool skipped;

        internal AutoCommitRowAction(RowProxy row, ActionPhase phase, bool automatic)
            : base(row, phase)
        {
            this.automatic = automatic;
        }

        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy row, int index, ActionPhase phase)
        {
            if (row == null)
            {
                return null;
            }
            return new AutoCommitRowAction(row, phase, this.automatic);
        }

        /// <summary>
        /// Dependents are spawned only across relations that allow add-new and accept this change.
        /// </summary>
        internal override bool MatchesRelation(RowsetRelation relation)
        {
            return relation.AllowsAddNew && relation.IsChangeAllowed(this);
        }

        /// <summary>
        /// Once the Complete phase has run and the row is not locked, a RowEndEditAction step is
        /// run for the row in cascade mode.
        /// </summary>
        internal override void AfterChildren()
        {
            if (!this.Row.IsLocked && this.Phase == ActionPhase.Complete)
            {
                RowEndEditAction action = new RowEndEditAction(this.Row, ActionPhase.Complete);
                action.ExecuteIn(false, EditMode.Cascade);
            }
        }

        internal override void Apply()
        {
            AutoCommitRowAction root = (AutoCommitRowAction)this.RootItem;
            if (root.skipped)
            {
                return;
            }

            switch (this.Phase)
            {
                case ActionPhase.Before:
                    // An automatic commit is skipped while any parent row reached through the
                    // row's add-new links is itself still being added, so a child row is not
                    // committed ahead of its parent. Setting skipped on the root stops every later
                    // Apply in the tree.
                    if (this.automatic && this.Row.AddNewLinks != null)
                    {
                        foreach (ProxyRowChange link in this.Row.AddNewLinks)
                        {
                            RowProxy parentRow = link.ProxyRowset.ParentRow;
                            if (parentRow != null && parentRow.IsAddingNew)
                            {
                                root.skipped = true;
                                break;
                            }
                        }
                    }
                    if (root.skipped)
                    {
                        return;
                    }
                    // A failure to lock the row is wrapped as DataActionCanceledException for the
                    // row's table.
                    try
                    {
                        this.Row.LockUpdate();
                    }
                    catch (Exception ex)
                    {
                        throw DataActionCanceledException.Wrap(this.RowsetTarget.Table, null, ex);
                    }
                    break;

                case ActionPhase.Execute:
                    try
                    {
                        this.RowsetTarget.CommitRow(this.Row.RowIndex2);
                        this.Row.EndAddNew();
                    }
                    catch (Exception ex)
                    {
                        // Explicit commits rethrow. Automatic ones report the error to the data
                        // set, if there is one, and skip the rest, so the After phase does not
                        // report the row as committed.
                        if (!this.automatic)
                        {
                            throw;
                        }
                        root.skipped = true;
                        C1DataSet dataSet = this.RowsetTarget.Table.DataSet;
                        if (dataSet != null)
                        {
                            dataSet.RaiseError(DataSetEventStatusEnum.Continue, ex);
                        }
                    }
                    break;

                case ActionPhase.After:
                    // In the After phase the row is marked unchanged, which raises AfterEndAddNew.
                    this.Row.MarkUnchanged();
                    break;
            }
        }
    }

    /// <summary>
    /// Deletes rows and keeps their values, one set per row on the root, so the After phase can
    /// restore them.
    /// </summary>
    internal class RowSnapshotAction : RowAction
    {
        private RowSnapshotStore snapshots = new RowSnapshotStore();

        internal RowSnapshotAction(RowProxy row, ActionPhase phase)
            : base(row, phase)
        {
        }

        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy row, int index, ActionPhase phase)
        {
            if (row == null)
            {
                return null;
            }
            return new RowSnapshotAction(row, phase);
        }

        /// <summary>
        /// Dependents are spawned only across relations that allow delete and accept this change.
        /// </summary>
        internal override bool MatchesRelation(RowsetRelation relation)
        {
            return relation.AllowsDelete && relation.IsChangeAllowed(this);
        }

        internal override void Apply()
        {
            RowSnapshotAction root = (RowSnapshotAction)this.RootItem;
            switch (this.Phase)
            {
                case ActionPhase.Before:
                    // The row is validated first, so an invalid row cancels the delete before any
                    // values are stored.
                    try
                    {
                        this.Row.ValidateRow();
                        // Values are stored on the root keyed by row, so each row gets its own back.
                        root.snapshots.Store(this.Row, this.Row.UserRow2.ItemArray);
                    }
                    catch (Exception ex)
                    {
                        throw DataActionCanceledException.Wrap(this.RowsetTarget.Table, null, ex);
                    }
                    break;

                case ActionPhase.Execute:
                    this.Row.DeleteRowChecked();
                    break;

                case ActionPhase.After:
                    // Fetch returns null when no snapshot exists for this row.
                    this.Row.SetItemArray(root.snapshots.Fetch(this.Row));
                    break;
            }
        }

        /// <summary>
        /// True in Before and Execute, false only in After, the phase that writes the saved values
        /// back to the row.
        /// </summary>
        internal override bool IgnoreDetachedRow
        {
            get { return this.Phase != ActionPhase.After; }
        }

        /// <summary>
        /// Parallel lists: entry i of itemArrays belongs to entry i of rows.
        /// </summary>
        internal class RowSnapshotStore
        {
            private ArrayList rows = new ArrayList();
            private ArrayList itemArrays = new ArrayList();

            /// <summary>
            /// A row stored twice keeps both entries, but Fetch returns the first, since IndexOf
            /// finds the earliest.
            /// </summary>
            internal void Store(RowProxy row, object[] values)
            {
                this.rows.Add(row);
                this.itemArrays.Add(values);
            }

            internal object[] Fetch(RowProxy row)
            {
                int index = this.rows.IndexOf(row);
                if (index == -1)
                {
                    return null;
                }
                return (object[])this.itemArrays[index];
            }
        }
    }
}
