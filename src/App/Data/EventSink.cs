using System.ComponentModel;

namespace App.Data
{
	/// <summary>
	/// A view over a rowset that receives the rowset's change notifications (BoundDataView).
	/// </summary>
	internal interface EventSink
	{
		void Refresh(bool defer);
		RowProxy ParentRow { get; }
		bool HasIdenticalRows { get; }
		void FireChangeNotification(ListChangedType changeType, int rowNo);
		void FireChangeNotification(ListChangedType changeType, RowProxy row);
		void ResetAddNew(RowProxy row, int rowNo);
	}
}
