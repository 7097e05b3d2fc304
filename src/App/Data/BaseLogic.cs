using System;
using System.ComponentModel;
using C1.Data.Internal;

namespace App.Data
{
	/// <summary>
	/// Base of the business logic components (C1DataSetLogic, C1TableLogic) that a schema
	/// component holds.
	/// </summary>
	public abstract class BaseLogic : Component
	{
		internal virtual string GetDataSetName()
		{
			throw new NotImplementedException();
		}

		#region design time

		internal void sx()
		{
			throw new NotImplementedException();
		}

		internal bool cze
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		/// <summary>Moves the component to the logic components of schemaDef (none when null).</summary>
		internal void sw(C1SchemaDef schemaDef)
		{
			if (_schemaDef != null)
			{
				_schemaDef.RemoveComponent(this);
			}
			_schemaDef = schemaDef;
			if (_schemaDef != null)
			{
				_schemaDef.AddComponent(this);
			}
		}

		// The schema component whose logic components hold this one.
		private C1SchemaDef _schemaDef;

		#endregion

		#region row hooks (called by LogicRow)

		internal virtual void OnBeforeFieldChange(C1DataRow row, int index, ref object val)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterFieldChange(C1DataRow row, int index, object val, object rawValue)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterChanges(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeBeginEdit(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterBeginEdit(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeEndEdit(C1DataRow row, bool needViewOrEdited)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterEndEdit(C1DataRow row, bool yesnoValue)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeCancelEdit(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterCancelEdit(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeEndAddNew(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterEndAddNew(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeFirstChange(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterFirstChange(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterAddNewRow(C1DataRow row, C1DataRow parentRow)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnBeforeDelete(C1DataRow row)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnAfterDelete(C1DataRow row, object[] values)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region table and update hooks (called by C1SchemaDef and C1DataTable)

		internal virtual void OnTableSourcesChanged(C1DataTable table)
		{
			throw new NotImplementedException();
		}

		internal virtual RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, C1DataRow row,
			ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			throw new NotImplementedException();
		}

		internal virtual RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, C1DataRow row,
			RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnDataTableAttached(DiagramSession diagramSession, C1DataTable table)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnDataTableDetached(DiagramSession diagramSession, C1DataTable table)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnTableChangesAccepted(DiagramSession diagramSession, C1DataTable table)
		{
			throw new NotImplementedException();
		}

		internal virtual void OnTableChangesRejected(DiagramSession diagramSession, C1DataTable table)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
