/*
 * Row types that run per-row hooks on a logic object as well as on the table's sources. Each
 * LogicRow notification override calls one method of its logic object first and then the base
 * method, which raises the matching event on every source in DataTable.Sources. DataSetLogicRow
 * also routes child-row and parent-row lookups to its logic object, which runs after the sources.
 */
using System.Collections;

namespace App.Data
{
	internal class LogicRow : C1DataRow
	{
		/// <summary>
		/// Set once by the constructor and shared by every override; DataSetLogicRow casts it back
		/// to C1DataSetLogic.
		/// </summary>
		protected BaseLogic rowLogic;

		internal LogicRow(BaseLogic rowsetDef)
		{
			rowLogic = rowsetDef;
		}

		internal override void NotifyBeforeSetField(int index, ref object val)
		{
			// Because val is passed by ref, the logic object can replace the value before any
			// source sees it.
			rowLogic.OnBeforeFieldChange(this, index, ref val);
			base.NotifyBeforeSetField(index, ref val);
		}

		internal override void NotifySetField(int index, object val, object rawValue)
		{
			rowLogic.OnAfterFieldChange(this, index, val, rawValue);
			base.NotifySetField(index, val, rawValue);
		}

		internal override void NotifyBeginEdit()
		{
			rowLogic.OnAfterChanges(this);
			base.NotifyBeginEdit();
		}

		internal override void NotifyEndEdit()
		{
			rowLogic.OnBeforeBeginEdit(this);
			base.NotifyEndEdit();
		}

		internal override void NotifyCancelEdit()
		{
			rowLogic.OnAfterBeginEdit(this);
			base.NotifyCancelEdit();
		}

		internal override void NotifyBeforeEndEdit(bool needViewOrEdited)
		{
			rowLogic.OnBeforeEndEdit(this, needViewOrEdited);
			base.NotifyBeforeEndEdit(needViewOrEdited);
		}

		internal override void NotifySetModified(bool yesnoValue)
		{
			rowLogic.OnAfterEndEdit(this, yesnoValue);
			base.NotifySetModified(yesnoValue);
		}

		internal override void NotifyDelete()
		{
			rowLogic.OnBeforeCancelEdit(this);
			base.NotifyDelete();
		}

		internal override void NotifyRefresh()
		{
			rowLogic.OnAfterCancelEdit(this);
			base.NotifyRefresh();
		}

		internal override void NotifyClearErrors()
		{
			rowLogic.OnBeforeEndAddNew(this);
			base.NotifyClearErrors();
		}

		internal override void NotifySetRowError()
		{
			rowLogic.OnAfterEndAddNew(this);
			base.NotifySetRowError();
		}

		internal override void NotifyRowErrorsChanged()
		{
			rowLogic.OnBeforeFirstChange(this);
			base.NotifyRowErrorsChanged();
		}

		internal override void NotifyAfterFirstChange()
		{
			rowLogic.OnAfterFirstChange(this);
			base.NotifyAfterFirstChange();
		}

		internal override void NotifyParentRowChanged(RowProxy row1)
		{
			rowLogic.OnAfterAddNewRow(this, row1 == null ? null : row1.UserRow2);
			base.NotifyParentRowChanged(row1);
		}

		internal override void NotifyRowReset()
		{
			rowLogic.OnBeforeDelete(this);
			base.NotifyRowReset();
		}

		internal override void NotifyItemArraySet(object[] values)
		{
			rowLogic.OnAfterDelete(this, values);
			base.NotifyItemArraySet(values);
		}
	}
  
	internal class TableLogicRow : LogicRow
	{
		/// <summary>
		/// Adds no behaviour; the constructor only narrows the logic object to a C1TableLogic.
		/// </summary>
		internal TableLogicRow(C1TableLogic entityDef) : base(entityDef) { }
	}
  
	internal class DataSetLogicRow : LogicRow
	{
		internal DataSetLogicRow(C1DataSetLogic diagramDef) : base(diagramDef) { }

		internal override void NotifyGetChildRows(ref System.Collections.ArrayList rowCollection, string relationName)
		{
			// Unlike the LogicRow overrides, the sources run first here, so the logic object sees
			// and can change the collection they built.
			base.NotifyGetChildRows(ref rowCollection, relationName);
			((C1DataSetLogic)rowLogic).OnGetChildRows(this, relationName, ref rowCollection);
		}

		internal override void NotifyGetParentRow(out C1DataRow row, string relationName)
		{
			// The logic call takes row as an out argument and must assign it, so its result
			// replaces whatever the sources set.
			base.NotifyGetParentRow(out row, relationName);
			((C1DataSetLogic)rowLogic).OnGetParentRow(this, relationName, out row);
		}
	}
}
