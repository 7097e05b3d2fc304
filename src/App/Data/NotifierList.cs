/*
 * Holds pending change notifications for proxy rowsets, one entry per sink and row.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace App.Data
{
	internal class NotifierList : ArrayList
	{
		internal void AddNotifier(EventSink proxyRowset, RowProxy row, int rowNoInProxy)
		{
			Add(new ProxyRowChange(proxyRowset, row, rowNoInProxy));
		}

		internal void RemoveNotifier(EventSink proxyRowset)
		{
			for (int i = 0; i < Count; i ++) {
				ProxyRowChange change = (ProxyRowChange) this[i];
				if (change.ProxyRowset == proxyRowset) {
					RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Iterates over a snapshot and skips entries removed in the meantime, so a notification
		/// may remove others safely.
		/// </summary>
		internal void NotifyAll(ListChangedType changeType)
		{
			Object[] notifiers = ToArray();
			foreach (ProxyRowChange change in notifiers) {
				if (Contains(change)) {
					change.NotifyChange(changeType);
				}
			}
		}
	}
}
