using System;
using System.Reflection;

namespace App.Data
{
	/// <summary>
	/// A shared data source that a complex bound control (a grid) talks to, in particular for
	/// virtual mode.
	/// </summary>
	public interface IC1DataSource
	{
		int GetVirtualSegmentSize();
		void SetBoundControl(object boundControl, string name);
		void SetVisibleRowCount(int value, string name);
		void BoundControlScrolled();
	}

	/// <summary>
	/// A data view that a bound control can filter, sort and refresh: the filter and sort are
	/// stored and take effect on the next Refresh.
	/// </summary>
	public interface IC1DataView
	{
		void SetRowFilter(string value);
		void SetSort(string value);
		void Refresh();
	}

	/// <summary>An object that hands out its shared data source and its data view.</summary>
	public interface IC1GetDataSource
	{
		IC1DataSource GetDataSource();
		IC1DataView GetDataView();
	}

	/// <summary>A row that a bound control asks for permission before it is modified.</summary>
	public interface IC1EditableObject
	{
		void RequestModification();
	}

	/// <summary>A bound control whose scrolling a virtual mode data source follows.</summary>
	public interface IC1ComplexBoundControl
	{
		int GetVisibleRowCount();
		void ScrollToRow(int row, int rowCount);
		int GetFirstVisibleRow();
	}

	/// <summary>
	/// Calls the IC1ComplexBoundControl methods of a control that has them without implementing
	/// the interface.
	/// </summary>
	internal class LateBindingIC1ComplexBoundControl : IC1ComplexBoundControl
	{
		private object _control;
		private MethodInfo _getVisibleRowCount;
		private MethodInfo _scrollToRow;
		private MethodInfo _getFirstVisibleRow;

		private LateBindingIC1ComplexBoundControl(object control)
		{
			_control = control;
			Type type = control.GetType();
			_getVisibleRowCount = type.GetMethod("GetVisibleRowCount", Type.EmptyTypes);
			_scrollToRow = type.GetMethod("ScrollToRow", new Type[] { typeof(int), typeof(int) });
			_getFirstVisibleRow = type.GetMethod("GetFirstVisibleRow", Type.EmptyTypes);
		}

		/// <summary>
		/// Returns null when the control lacks one of the methods, so that it is not followed.
		/// </summary>
		internal static IC1ComplexBoundControl NewLateBindingIC1ComplexBoundControl(object control)
		{
			LateBindingIC1ComplexBoundControl wrapper = new LateBindingIC1ComplexBoundControl(control);
			if (wrapper._getVisibleRowCount == null || wrapper._scrollToRow == null || wrapper._getFirstVisibleRow == null)
				return null;
			return wrapper;
		}

		public int GetVisibleRowCount()
		{
			return (int)_getVisibleRowCount.Invoke(_control, null);
		}

		public void ScrollToRow(int row, int rowCount)
		{
			_scrollToRow.Invoke(_control, new object[] { row, rowCount });
		}

		public int GetFirstVisibleRow()
		{
			return (int)_getFirstVisibleRow.Invoke(_control, null);
		}
	}

	/// <summary>A calculation that watches the rows of a field.</summary>
	internal interface IRowCalculation
	{
		bool HandleRowChanged(int row);
		bool CalculateRow(int row);
		void InterestingRowNosChanged(int row);
		int GetColumnOrdinal();
	}
}
