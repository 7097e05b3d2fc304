/*
 * Action items that append a row to a rowset and, in the After phase, attach a parent row to the
 * appended row's counterpart in each rowset the action reached. ViewParentRowAction supplies that
 * parent row and also tells a bound view to track the new row once it is appended.
 */
using System;

namespace App.Data
{
    #region ParentRowLinkAction
    internal class ParentRowLinkAction : RowAction
    {
        /// <summary>
        /// Unset in this class; only ViewParentRowAction assigns it, and the After phase passes it
        /// to AttachChildRow.
        /// </summary>
        protected RowProxy ParentRow;

        internal ParentRowLinkAction(BaseRowset rowset, ActionPhase phase)
            : base(rowset, phase)
        {
        }

        /// <summary>
        /// Every spawned item is a new ParentRowLinkAction for the related rowset; no row is passed
        /// on.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy row, int index, ActionPhase phase)
        {
            return new ParentRowLinkAction(rowset, phase);
        }

        internal override bool MatchesRelation(RowsetRelation relation)
        {
            return relation.AllowsAddNew && relation.IsChangeAllowed(this);
        }

        internal override void Apply()
        {
            ParentRowLinkAction root = (ParentRowLinkAction)this.RootItem;
            switch (this.Phase)
            {
                // Before resets the table state; a failure is wrapped as
                // DataActionCanceledException.
                case ActionPhase.Before:
                    try
                    {
                        this.RowsetTarget.ResetTableState();
                    }
                    catch (Exception ex)
                    {
                        throw DataActionCanceledException.Wrap(this.RowsetTarget.Table, null, ex);
                    }
                    break;

                case ActionPhase.Execute:
                    // The appended row is stored on the root, so every item of the tree refers to
                    // the same new row.
                    root.Row = this.RowsetTarget.AppendRow();
                    break;

                case ActionPhase.After:
                    // The root's row index is mapped into this item's rowset; -1 means the row has
                    // no counterpart there and nothing is attached.
                    int index = root.TargetRowset.MapIndex(this.RowsetTarget, root.ActionRow.RowIndex2);
                    if (index != -1)
                    {
                        RowProxy row = (RowProxy)this.RowsetTarget.Rows[index];
                        row.AttachChildRow(this.ParentRow);
                    }
                    break;
            }
        }
    }
    #endregion

    #region ViewParentRowAction
    internal class ViewParentRowAction : ParentRowLinkAction
    {
        private BoundDataView view;

        internal ViewParentRowAction(BoundDataView view, RowProxy parentRow, BaseRowset rowset, ActionPhase phase)
            : base(rowset, phase)
        {
            this.view = view;
            this.ParentRow = parentRow;
        }

        /// <summary>
        /// Every spawned item keeps the same view and parent row.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy row, int index, ActionPhase phase)
        {
            return new ViewParentRowAction(this.view, this.ParentRow, rowset, phase);
        }

        internal override void Apply()
        {
            // Execute appends through the base first, so root.ActionRow refers to the new row when
            // TrackNewRow receives it.
            if (this.Phase == ActionPhase.Execute)
            {
                ParentRowLinkAction root = (ParentRowLinkAction)this.RootItem;
                base.Apply();
                this.view.TrackNewRow(root.ActionRow);
                return;
            }
            base.Apply();
        }
    }
    #endregion
}
