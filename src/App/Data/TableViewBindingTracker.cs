/*
 * Links one WinForms CurrencyManager to a C1DataSet so that moving the bound list's position
 * triggers navigation in the dataset. The constructor subscribes and adds the tracker to the
 * caller's list, which it creates when null, only when the dataset's diagram has a table view with
 * the given name. Position changes go first to the table sources with that diagram entity name,
 * and the dataset raises its own event when none of them handles the change. Detach removes both
 * subscriptions.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;

namespace App.Data
{
    class TableViewBindingTracker
	{
		private C1DataSet m_dataSet;
		private CurrencyManager m_currencyManager;
		private IBindingList m_bindingList;
		private string m_dataMember;
		private string m_diagramEntityName;
		/// <summary>
		/// The last position handled, with -1 meaning none; it is passed on as the previous
		/// position.
		/// </summary>
		private int m_currentPosition = -1;
		
		internal TableViewBindingTracker(C1DataSet dataSet, CurrencyManager currencyManager, string dataMember, string diagramEntityName, ref ArrayList currencyManagers)
		{
			m_dataSet = dataSet;
			m_currencyManager = currencyManager;

			m_bindingList = m_currencyManager.List as IBindingList;

			m_dataMember = dataMember;
			m_diagramEntityName = diagramEntityName;

			if (m_dataSet.Diagram != null && m_dataSet.Diagram.TableViews.IndexOf(m_diagramEntityName) != -1)
			{
				m_currencyManager.PositionChanged += new EventHandler(this.CurrencyManager_PositionChanged);

				if (m_bindingList != null)
				{
					m_bindingList.ListChanged += new ListChangedEventHandler(this.BindingList_ListChanged);
				}

				if (currencyManagers == null)
					currencyManagers = new ArrayList();

				currencyManagers.Add(this);
			}
		}

		internal void Detach()
		{
			this.m_currencyManager.PositionChanged -= new System.EventHandler(this.CurrencyManager_PositionChanged);

			if (m_bindingList != null)
			{
				m_bindingList.ListChanged -= new System.ComponentModel.ListChangedEventHandler(this.BindingList_ListChanged);
			}
		}

		private void CurrencyManager_PositionChanged(object sender, EventArgs e)
		{
			// Returns early while the dataset is suspended, which also blocks re-entry caused by
			// the suspend below, and when the position has not really moved.
			if (m_dataSet.SuspendDepth > 0 || m_currencyManager.Position == m_currentPosition)
				return;

			bool selectData = true;
			m_dataSet.AdjustSuspend(true);

			try
			{
				foreach (BaseDataTableSource dataTableSource in m_dataSet.TableSources)
				{
					if (dataTableSource.DiagramEntityName == m_diagramEntityName)
					{
						// The first matching source that reports it handled the change stops the
						// loop and prevents the dataset-level event.
						if (dataTableSource.HandleNavigationChange(m_currencyManager, m_dataMember, m_currentPosition))
						{
							selectData = false;
							break;
						}
					}
				}

				if (selectData)
                    m_dataSet.RaisePositionChanged(m_currencyManager, m_dataMember, m_currentPosition);
			}
			finally
			{
				// Runs even when a handler throws, so the suspend depth is always restored and the
				// new position is recorded.
				m_dataSet.AdjustSuspend(false);
				m_currentPosition = m_currencyManager.Position;
			}
		}

		private void BindingList_ListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemDeleted || e.ListChangedType == ListChangedType.Reset)
			{
				// When a delete or reset leaves the list empty, the handler is run directly, and
				// the position is then forced back to -1.
				if (m_currentPosition != -1 && m_currencyManager.Count == 0)
				{
					this.CurrencyManager_PositionChanged(sender, new System.EventArgs());
					m_currentPosition = -1;
				}
			}
		}
	}
}
