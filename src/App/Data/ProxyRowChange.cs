/*
 * Stores a sink and a row number so that NotifyChange can later fire that sink's change
 * notification for the row with the given change type.
 */
using System.ComponentModel;

namespace App.Data
{
	internal class ProxyRowChange
	{
		EventSink proxyRowset;
		RowProxy row;
		int rowNumber;

		internal ProxyRowChange(EventSink proxyRowset, RowProxy row, int rowNoInProxy) 
		{
			this.proxyRowset = proxyRowset;
			this.row = row;
			rowNumber = rowNoInProxy;
		}

		internal void NotifyChange(ListChangedType changeType)
		{
			proxyRowset.FireChangeNotification(changeType, rowNumber);
		}
		
		internal EventSink ProxyRowset
		{
			get
			{
				return proxyRowset;
			}
		}

		internal int RowNumber
		{
			get
			{
				return rowNumber;
			}
		}

	}
}
