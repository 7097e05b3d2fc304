/*
 * Base for logic components: it keeps the link to a schema component and turns internal row, table
 * and update hooks into public events. Each hook builds its event arguments and raises the
 * matching event with the row's DataTable as sender, and does nothing when no one is subscribed.
 * The field-change and update hooks copy values back from the arguments through ref parameters or
 * return values, so handlers can replace a proposed value, the commands, the error or the status.
 * The SchemaComponent setter keeps membership in step: the component leaves the old holder before
 * it joins the new one.
 */
using System;
using System.ComponentModel;
using C1.Data.Internal;
using C1.Util.Localization;

namespace App.Data
{
	/// <summary>
	/// Base of the business logic components (C1DataSetLogic, C1TableLogic) that a schema
	/// component holds.
	/// </summary>
	public abstract class BaseLogic : Component
	{
		/// <summary>Name the component takes after the table or data set it serves.</summary>
		internal abstract string GetDataSetName();

		/// <summary>
		/// Returns or sets the C1SchemaDef or C1SchemaRef component whose logic components hold
		/// this one; the logic then serves the table or data set of that schema named by it.
		/// </summary>
		[C1Category("Schema")]
		[C1Description("BaseLogic.SchemaComponent", "Returns or sets the C1SchemaDef or C1SchemaRef component holding this logic component.")]
		[DefaultValue(null)]
		public SchemaBase SchemaComponent
		{
			get { return _schemaDef; }
			set
			{
				// Removing from the old holder first keeps the component registered with at most
				// one schema component; assigning the same holder again removes it and then adds
				// it back, and null only detaches it.
				if (_schemaDef != null)
				{
					_schemaDef.RemoveComponent(this);
				}
				_schemaDef = value;
				if (_schemaDef != null)
				{
					_schemaDef.AddComponent(this);
				}
			}
		}

		#region events

		[C1Category("Modification"), C1Description("BaseLogic.BeforeFieldChange", "Fired before a field value is set.")]
		public event FieldChangeEventHandler BeforeFieldChange;
		[C1Category("Modification"), C1Description("BaseLogic.AfterFieldChange", "Fired after a field value is set.")]
		public event FieldChangeEventHandler AfterFieldChange;
		[C1Category("Modification"), C1Description("BaseLogic.AfterChanges", "Fired when all changes initiated by a field change are done.")]
		public event RowChangeEventHandler AfterChanges;
		[C1Category("AddNew"), C1Description("BaseLogic.BeforeAddNew", "Fired before a new (empty) row is added.")]
		public event RowChangeEventHandler BeforeAddNew;
		[C1Category("AddNew"), C1Description("BaseLogic.AfterAddNew", "Fired after a new (empty) row is added.")]
		public event RowChangeEventHandler AfterAddNew;
		[C1Category("Edit"), C1Description("BaseLogic.BeforeBeginEdit", "Fired before a row enters edit mode.")]
		public event RowChangeEventHandler BeforeBeginEdit;
		[C1Category("Edit"), C1Description("BaseLogic.AfterBeginEdit", "Fired after a row enters edit mode.")]
		public event RowChangeEventHandler AfterBeginEdit;
		[C1Category("Edit"), C1Description("BaseLogic.BeforeEndEdit", "Fired before a row leaves edit mode.")]
		public event RowChangeEventHandler BeforeEndEdit;
		[C1Category("Edit"), C1Description("BaseLogic.AfterEndEdit", "Fired after a row leaves edit mode.")]
		public event RowChangeEventHandler AfterEndEdit;
		[C1Category("Edit"), C1Description("BaseLogic.BeforeCancelEdit", "Fired before the changes made to a row in edit mode are reverted.")]
		public event RowChangeEventHandler BeforeCancelEdit;
		[C1Category("Edit"), C1Description("BaseLogic.AfterCancelEdit", "Fired after the changes made to a row in edit mode are reverted.")]
		public event RowChangeEventHandler AfterCancelEdit;
		[C1Category("AddNew"), C1Description("BaseLogic.BeforeEndAddNew", "Fired before a newly added row becomes a regular row.")]
		public event RowChangeEventHandler BeforeEndAddNew;
		[C1Category("AddNew"), C1Description("BaseLogic.AfterEndAddNew", "Fired after a newly added row becomes a regular row.")]
		public event RowChangeEventHandler AfterEndAddNew;
		[C1Category("Edit"), C1Description("BaseLogic.BeforeFirstChange", "Fired before the first change is made to a row after it entered edit mode.")]
		public event RowChangeEventHandler BeforeFirstChange;
		[C1Category("Edit"), C1Description("BaseLogic.AfterFirstChange", "Fired after the first change is made to a row after it entered edit mode.")]
		public event RowChangeEventHandler AfterFirstChange;
		[C1Category("Delete"), C1Description("BaseLogic.BeforeDelete", "Fired before a row is deleted.")]
		public event RowChangeEventHandler BeforeDelete;
		[C1Category("Delete"), C1Description("BaseLogic.AfterDelete", "Fired after a row is deleted.")]
		public event RowChangeEventHandler AfterDelete;
		[C1Category("Update"), C1Description("BaseLogic.BeforeUpdateRow", "Fired before a row is written to the database; the handler can change the commands or skip the row.")]
		public event RowUpdateEventHandler BeforeUpdateRow;
		[C1Category("Update"), C1Description("BaseLogic.AfterUpdateRow", "Fired after a row is written to the database, or has failed to be.")]
		public event RowUpdateEventHandler AfterUpdateRow;

		/// <summary>
		/// A null handler means no subscribers, so nothing is raised; the sender is e.DataTable,
		/// which is the row's table for the row hooks and the passed table for
		/// OnTableSourcesChanged.
		/// </summary>
		private static void Raise(RowChangeEventHandler handler, RowChangeEventArgs e)
		{
			if (handler != null)
			{
				handler(e.DataTable, e);
			}
		}

		#endregion

		#region design time

		/// <summary>Gives the component the name of the table or data set it serves.</summary>
		internal void SetName()
		{
			// Only a sited component, one placed in a designer, is renamed; otherwise Site is null
			// and nothing happens.
			if (Site != null)
			{
				Site.Name = GetDataSetName();
			}
		}

		/// <summary>Whether the designer found the table or data set this component names.</summary>
		internal bool Valid
		{
			get { return _valid; }
			set { _valid = value; }
		}

		/// <summary>
		/// A component counts as valid until the designer sets this to false.
		/// </summary>
		private bool _valid = true;

		/// <summary>Moves the component to the logic components of schemaDef (none when null).</summary>
		internal void SetSchema(C1SchemaDef schemaDef)
		{
			// Going through the property rather than the field keeps the remove/add registration
			// with the schema components.
			SchemaComponent = schemaDef;
		}

		// The schema component whose logic components hold this one.
		private SchemaBase _schemaDef;

		#endregion

		#region row hooks (called by LogicRow)

		internal virtual void OnBeforeFieldChange(C1DataRow row, int index, ref object val)
		{
			// The arguments are built only when there is a subscriber; with none, val comes back
			// unchanged.
			if (BeforeFieldChange != null)
			{
				// A handler may replace the proposed value.
				FieldChangeEventArgs e = new FieldChangeEventArgs(row.DataTable, row, row.DataTable.Fields[index], val, null);
				BeforeFieldChange(row.DataTable, e);
				// All handlers share one arguments object, so a later handler sees an earlier
				// one's NewValue and the last assignment wins; if none assigns it, val keeps its
				// proposed value.
				val = e.NewValue;
			}
		}

		internal virtual void OnAfterFieldChange(C1DataRow row, int index, object val, object rawValue)
		{
			if (AfterFieldChange != null)
			{
				// Unlike the Before variant, which passes null here, this passes the raw value as
				// well as the value that was set.
				AfterFieldChange(row.DataTable, new FieldChangeEventArgs(row.DataTable, row, row.DataTable.Fields[index], val, rawValue));
			}
		}

		internal virtual void OnAfterChanges(C1DataRow row)
		{
			Raise(AfterChanges, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.AfterChanges, false));
		}

		internal virtual void OnBeforeBeginEdit(C1DataRow row)
		{
			Raise(BeforeBeginEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.BeginEdit, false));
		}

		internal virtual void OnAfterBeginEdit(C1DataRow row)
		{
			Raise(AfterBeginEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.BeginEdit, false));
		}

		internal virtual void OnBeforeEndEdit(C1DataRow row, bool needViewOrEdited)
		{
			// needViewOrEdited becomes the event's flag; both EndEdit events carry the EndEdit
			// action, and only this flag and the phase tell them apart.
			Raise(BeforeEndEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndEdit, needViewOrEdited));
		}

		internal virtual void OnAfterEndEdit(C1DataRow row, bool yesnoValue)
		{
			Raise(AfterEndEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndEdit, yesnoValue));
		}

		internal virtual void OnBeforeCancelEdit(C1DataRow row)
		{
			Raise(BeforeCancelEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.CancelEdit, false));
		}

		internal virtual void OnAfterCancelEdit(C1DataRow row)
		{
			Raise(AfterCancelEdit, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.CancelEdit, false));
		}

		internal virtual void OnBeforeEndAddNew(C1DataRow row)
		{
			Raise(BeforeEndAddNew, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndAddNew, false));
		}

		internal virtual void OnAfterEndAddNew(C1DataRow row)
		{
			Raise(AfterEndAddNew, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.EndAddNew, false));
		}

		internal virtual void OnBeforeFirstChange(C1DataRow row)
		{
			Raise(BeforeFirstChange, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.FirstChange, false));
		}

		internal virtual void OnAfterFirstChange(C1DataRow row)
		{
			Raise(AfterFirstChange, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.FirstChange, false));
		}

		internal virtual void OnAfterAddNewRow(C1DataRow row, C1DataRow parentRow)
		{
			// Only the AddNew arguments carry the parent row, so handlers can fill the new row
			// from its parent.
			Raise(AfterAddNew, new RowChangeEventArgs(row.DataTable, row, parentRow, DataRowActionEnum.AddNew, false));
		}

		internal virtual void OnBeforeDelete(C1DataRow row)
		{
			Raise(BeforeDelete, new RowChangeEventArgs(row.DataTable, row, DataRowActionEnum.Delete, false));
		}

		internal virtual void OnAfterDelete(C1DataRow row, object[] values)
		{
			// The values array travels with the Delete arguments, so AfterDelete handlers receive
			// it alongside the row.
			Raise(AfterDelete, new RowChangeEventArgs(row.DataTable, row, values, DataRowActionEnum.Delete, false));
		}

		#endregion

		#region table and update hooks (called by C1SchemaDef and C1DataTable)

		/// <summary>A row is about to be added to the table (the Before phase of AddNew).</summary>
		internal virtual void OnTableSourcesChanged(C1DataTable table)
		{
			// BeforeAddNew is raised with a null row because no row exists yet, so handlers must
			// work from the table alone.
			Raise(BeforeAddNew, new RowChangeEventArgs(table, null, DataRowActionEnum.AddNew, false));
		}

		internal virtual RowEventStatusEnum OnBeforeUpdateRow(DiagramSession diagramSession, C1DataRow row,
			ref object insertCommand, ref object deleteCommand, ref object updateCommand, ref object selectCommand)
		{
			// With no subscriber the row continues and all four commands stay as the caller passed
			// them.
			if (BeforeUpdateRow == null)
			{
				return RowEventStatusEnum.Continue;
			}
			// The arguments start as Continue, with no error and a Succeeded SQL status, so a
			// handler that changes nothing leaves the outcome as it was.
			RowUpdateEventArgs e = new RowUpdateEventArgs(diagramSession, row, RowEventStatusEnum.Continue, null, SqlResultStatusEnum.Succeeded,
				insertCommand, deleteCommand, updateCommand, selectCommand);
			BeforeUpdateRow(row.DataTable, e);
			// All four commands are copied back, so a handler may swap any of them, and the Status
			// it leaves is returned to the caller.
			insertCommand = e.InsertCommand;
			deleteCommand = e.DeleteCommand;
			updateCommand = e.UpdateCommand;
			selectCommand = e.SelectCommand;
			return e.Status;
		}

		internal virtual RowEventStatusEnum OnAfterUpdateRow(DiagramSession diagramSession, C1DataRow row,
			RowEventStatusEnum status, ref Exception errors, ref SqlResultStatusEnum sqlStatus,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			if (AfterUpdateRow == null)
			{
				// With no subscriber the incoming status is returned unchanged, and errors and
				// sqlStatus are left untouched.
				return status;
			}
			RowUpdateEventArgs e = new RowUpdateEventArgs(diagramSession, row, status, errors, sqlStatus,
				insertCommand, deleteCommand, updateCommand, selectCommand);
			AfterUpdateRow(row.DataTable, e);
			// The handler may clear or replace the error and the SQL status; the commands are not
			// copied back because they are passed by value here.
			errors = e.Error;
			sqlStatus = e.SqlStatus;
			return e.Status;
		}

		// The logic components have no events for these: nothing is done.
		internal virtual void OnDataTableAttached(DiagramSession diagramSession, C1DataTable table)
		{
		}

		internal virtual void OnDataTableDetached(DiagramSession diagramSession, C1DataTable table)
		{
		}

		#endregion
	}
}
