namespace App.Data
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Drawing.Design;
    using System.Reflection;
    using System.Windows.Forms;
    using C1.Data.Design;
    using C1.Data.SchemaObjects;
    using C1.Util.Localization;

    /// <summary>
    /// BaseDataSourceComponent class is an abstract class to be inherited
    /// by all component that handles real data row data.
    /// It traps CurrencyManager position change event and fires PositionChanged event.
    /// </summary>
    public abstract class BaseDataSourceComponent : BaseFormAwareComponent
    {
        /// <summary>
        /// C1DataSet object that this component derives binding info from.
        /// </summary>
        protected C1DataSet m_dataSet;

        /// <summary>
        /// DataSource - handles navigation and maintains current row position.
        /// </summary>
        protected System.Windows.Forms.CurrencyManager  m_currencyManager;

        /// <summary>
        /// For detecting changes in the set of DataRows in the <see cref="C1DataTable.DataView" />.
        /// </summary>
        protected IBindingList m_iBindingList;

        /// <summary>
        /// Set to non-zero when update is disabled. Strictly used for internal purpose.
        /// </summary>
        protected int m_internalChange = 0;

        /// <summary>
        /// Index of the current row, -1 if there is none.
        /// </summary>
        protected int m_currentRowNo = -1;

        /// <summary>
        /// Must override in inherited classes to return associated C1DataTable.
        /// </summary>
        public abstract C1DataTable DataTable { get; }

        /// <summary>
        /// Fired when controls bound to this component change their current row position.
        /// </summary>
        [C1Description("C1DataTableSource.PositionChanged", "Fired when controls bound to this component change their current row position.")]
        [C1Category("Misc")]
        public event PositionChangeEventHandler PositionChanged;

        /// <summary>
        /// Releases the resources used by the component.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to releases only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Detach from the currency manager and its list so they stop calling back into a
            // disposed component.
            if (m_currencyManager != null)
                m_currencyManager.PositionChanged -= new EventHandler(OnPositionChanged);
            if (m_iBindingList != null)
                m_iBindingList.ListChanged -= new ListChangedEventHandler(OnListChanged);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Detects when the <see cref="BindingContext" /> is initialized, or changes.<br />
        /// For internal use.
        /// </summary>
        protected override void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Reading BindingContext below can raise this event again; the counter makes that
            // nested call return at once.
            if (m_internalChange > 0)
                return;

            // Unhook from the previous currency manager before a new one is looked up, so events
            // never come from two managers.
            if (m_currencyManager != null)
                m_currencyManager.PositionChanged -= new EventHandler(OnPositionChanged);
            if (m_iBindingList != null)
                m_iBindingList.ListChanged -= new ListChangedEventHandler(OnListChanged);

            BindingContext context = null;
            m_internalChange++;
            try
            { 
                context = BindingContext;
            }
            finally
            { 
                m_internalChange--;
            }

            if (context != null)
            {
                // The component itself is the data source key, so the binding context hands back
                // the manager the bound controls share.
                m_currencyManager = context[this] as System.Windows.Forms.CurrencyManager;

                if (m_currencyManager != null)
                {
                    m_currencyManager.PositionChanged += new EventHandler(OnPositionChanged);
                    
                    // The list is watched separately because deleting the last row leaves the
                    // position unchanged and raises no position event.
                    m_iBindingList = m_currencyManager.List as IBindingList;
                    if (m_iBindingList != null)
                        m_iBindingList.ListChanged += new ListChangedEventHandler(OnListChanged);

                    // Sync at once so m_currentRowNo matches the new manager instead of a stale
                    // value.
                    HandlePositionChanged();
                }
            }
        }

        private void OnPositionChanged(object sender, EventArgs args)
        {
            HandlePositionChanged();
        }

        private void OnListChanged(object sender, ListChangedEventArgs args)
        {
            // Only a delete or reset can empty the list; other change types are ignored.
            if (args.ListChangedType == ListChangedType.ItemDeleted || args.ListChangedType == ListChangedType.Reset)
            {
                // Fires once, on the move from having a current row to an empty list, then marks
                // "no row" so it doesn't fire again.
                if (m_currentRowNo != -1 && m_currencyManager.Count == 0)
                {
                    // Deleted last row
                    OnPositionChanged(sender, new EventArgs());
                    m_currentRowNo = -1;
                }
            }
        }

        /// <summary>
        /// Handles position change event.
        /// Fires PositionChanged event, then handles update of the leaving row as needed.
        /// </summary>
        /// <returns>False if "m_currencyManager" or DataTable property is null.</returns>
        protected virtual bool HandlePositionChanged()
        {
            C1DataTable table = DataTable;
            // Returns false while a position is being restored internally, so restoring the old
            // row does not fire events or update again.
            if (m_internalChange > 0 || m_currencyManager == null || table == null)
                return false;

            int oldRowNo = m_currentRowNo;
            if (m_currencyManager.Position != m_currentRowNo)
            {
                // This sets m_currentRowNo to the new position; the checks below look at the
                // row left, oldRowNo.
                TriggerPositionChanged(oldRowNo, m_currencyManager, "");

                if (UpdatingLeavingRow && oldRowNo >= 0)
                {
                    bool isDeleted;
                    // A row index outside the table gives false here, which means the leaving row
                    // is still updated.
                    isDeleted = (oldRowNo < table.Rows.Count);
                    if (isDeleted)
                    {
                        DataRowStateEnum state = table.Rows[oldRowNo].RowState;
                        // An Unchanged or Detached leaving row skips the update; any other state
                        // schedules it.
                        isDeleted = (state == DataRowStateEnum.Unchanged || state == DataRowStateEnum.Detached);
                    }

                    if (!isDeleted)
                    {
                        PositionRestoreAction info = new PositionRestoreAction(this, true, true, m_currencyManager, oldRowNo, ActionPhase.EndPositionChange);
                        info.ExecuteIn(false, EditMode.PositionChange);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the data set before the current row is left.
        /// </summary>
        internal void CommitLeavingRow()
        {
            // Subclasses opt in through UpdatingLeavingRow; the default false makes this a no-op.
            if (!UpdatingLeavingRow)
                return;

            try
            {
                Update(true, false, null, -1);
            }
            catch (Exception ex)
            {
                // With no data set there is nowhere to report the error, so it is rethrown.
                if (m_dataSet == null)
                    throw ex;

                m_dataSet.RaiseError(DataSetEventStatusEnum.ErrorsOccured, ex);
            }
        }

        /// <summary>
        /// Schedules the handling of the end of a position change for the leaving row.
        /// </summary>
        internal void PrepareLeavingRow()
        {
            if (!UpdatingLeavingRow)
                return;

            // No currency manager and row -1, so this action has no position to restore.
            PositionRestoreAction info = new PositionRestoreAction(this, true, false, null, -1, ActionPhase.EndPositionChange);
            info.ExecuteIn(false, EditMode.PositionChange);
        }

        /// <summary>
        /// If there is a connection in DataSet, perform update and keep track of the current row position.
        /// </summary>
        /// <param name="reportError">If there is error and this is true, error message is shown.</param>
        /// <param name="restorePosition">If there is error and this is true, the old position is restored.</param>
        /// <param name="currencyManager">Currency manager associate with the event</param>
        /// <param name="oldRowNo">Old row no associate with the event</param>
        internal void UpdateRowFromBinding(bool reportError, bool restorePosition, CurrencyManager currencyManager, int oldRowNo)
        {
            // Keep the old row current while the update runs, so a failure leaves the component on
            // the row being left.
            if (currencyManager == m_currencyManager)
                m_currentRowNo = oldRowNo;

            try
            {
                // A true result means the update failed and was handled; the position stays on
                // oldRowNo.
                if (Update(reportError, restorePosition, currencyManager, oldRowNo))
                    return;		// error occured
            }
            catch (Exception e)
            {
                if (m_dataSet == null) 
                    throw e;

                m_dataSet.RaiseError(DataSetEventStatusEnum.Continue, e);
            }

            // Only after a successful update does the component follow the manager to its new row.
            if (currencyManager == m_currencyManager)
                m_currentRowNo = m_currencyManager.Position;
        }

        /// <summary>
        /// Language aware message of exceptional occurance of update
        /// </summary>
        /// <param name="ex">Exceptions which causes update failure</param>
        /// <returns>true if message would be displayed, false if turnd off</returns>
        protected internal virtual bool OnUpdateError(Exception ex)
        {
#pragma warning disable 612,618
            // With no entry assembly there is no managed entry point to own a dialog, so no
            // message is shown.
            if (Assembly.GetEntryAssembly() == null) return false;
#pragma warning restore 612,618
            return true;
        }

        /// <summary>
        /// If there is a connection in DataSet, perform update if neccessary.
        /// </summary>
        /// <returns>Boolean to indicate if there was an error occured.</returns>
        protected bool Update(bool reportError, bool restorePosition, CurrencyManager currencyManager, int oldRowNo)
        {
            C1DataTable table = DataTable;
            if (table == null)
                return false;

            try
            { 
                // Any exception other than OperationFailureException passes to the caller.
                m_dataSet.Update();
            }
            catch (OperationFailureException ex)
            {
                // Without reporting, a failure just returns true: no message and no position
                // restore.
                if (!reportError)
                    return true;	// exception occurred

                // A failure from an operation other than Update is rethrown, not reported as a
                // commit error.
                if (ex.Operation != OperationEnum.Update)
                    throw ex;

                if (OnUpdateError(ex))
                    MessageBox.Show(null, (ex.Message != "") ? ex.Message : MessageStrings.CommitFailed, MessageStrings.RowCommitDatabaseError, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                if (restorePosition)
                {
                    // Raising the counter keeps the move back to oldRowNo from running
                    // HandlePositionChanged and starting another update.
                    m_internalChange++;
                    try
                    {
                        // The old row may have been removed since it was left; an out-of-range
                        // index is not restored.
                        if (oldRowNo >= 0 && oldRowNo < table.Rows.Count)
                            currencyManager.Position = oldRowNo;
                    }
                    finally
                    {
                        m_internalChange--;
                    }
                }

                return true;	// exception occurred
            }

            return false;
        }

        /// <summary>
        /// Used to set or get index of the current row for the associated <see cref="C1DataTable" />.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [C1Description("C1DataTableSource.Position", "Gets or sets the current row position for controls bound to this component.")]
        [Browsable(false)]
        [C1Category("Misc")]
        public int Position
        {
            get 
            { 
                return m_currentRowNo; 
            }

            set 
            {
                // Assigning the manager's position first runs the normal position change handling
                // before the field is overwritten.
                if (m_currencyManager != null && m_currencyManager.Position != value)
                    m_currencyManager.Position = value;
                m_currentRowNo = value;
            }
        }

        /// <summary>
        /// Whether this data source should update row value and/or verify new row before row navigation.<br />
        /// Default behavior is FALSE.
        /// </summary>
        protected internal virtual bool UpdatingLeavingRow { get { return false; } }

        /// <summary>
        /// For internal used. Signal position changed by ourselves.
        /// </summary>
        /// <param name="oldRowNo">Old row no</param>
        /// <param name="currencyManager">Associated CurrencyManager</param>
        /// <param name="dataMember"> Datamember of new position</param>
        protected void TriggerPositionChanged(int oldRowNo, CurrencyManager currencyManager, string dataMember)
        {
            // Recorded before subscribers run, so handlers reading Position see the new row.
            m_currentRowNo = currencyManager.Position;

            if (PositionChanged != null)
            {
                PositionChangeEventArgs e = new PositionChangeEventArgs(oldRowNo, currencyManager, dataMember);
                PositionChanged(currencyManager, e);
            }
        }
    }
}
