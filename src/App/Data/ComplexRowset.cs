/*
 * Presents a composite entity as a view rowset that owns the storage table. Its constructor
 * creates a hidden ComplexEntityRowset definition, named with a "_complex_entity_def_" prefix, and
 * joins the two by a ChildRelation. The definition puts its columns on this rowset's table. Each
 * row lives in both rowsets at the same position: WrapRow adds to both and RemoveSlot removes from
 * both. Row lifecycle calls, key lookups and mapping to other rowsets are forwarded to the
 * definition, and adding or deleting needs both rowsets to allow it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using C1.Data.SchemaObjects;
using App.Data;

namespace App.Data
{
	internal class ComplexRowset : BaseRowset
	{
		/// <summary>
		/// Ties this view to its definition; its ReferencedRowset is what ComplexEntity returns.
		/// </summary>
		private ChildRelation childRelation;

		internal ComplexRowset(string name, C1.Data.SchemaObjects.TableView entity) : base(name, entity)
		{
			ComplexEntityRowset definition = new ComplexEntityRowset(this, "_complex_entity_def_" + name, (C1.Data.SchemaObjects.CompositeTable) entity.Table);
			childRelation = new ChildRelation(this, definition, entity);
			definition.RegisterValueLink(childRelation);
		}

		internal BaseField CreateFieldDefinition(C1.Data.SchemaObjects.TableViewField field)
		{
			BaseField result = new StorageField(field, AddColumn(field.Name, field.Type));
			Columns.AddField(result);
			return result;
		}

		internal RelatedField CreateProxyField(C1.Data.SchemaObjects.TableViewField field, BaseField sourceField)
		{
			// Proxy fields of the view always read through childRelation, that is, from the
			// definition's fields.
			RelatedField result = new RelatedField(field, childRelation, sourceField.Ordinal);
			Columns.AddField(result);
			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public override BaseRowset StorageRowset
		{
			get
			{
				return this;
			}
		}

		internal override void Attach(C1.Data.Internal.RowsetSession session, DataSet dataSet)
		{
			// Order matters: the definition is attached, then the base, then the definition is
			// given this storage table. The primary key is made of each link's row-number column
			// in NextLink order, so with two links a pair of referenced row numbers identifies one
			// row; with no links no key is set.
			ComplexEntity.Attach(session, dataSet);
			base.Attach(session, dataSet);
			ComplexEntity.SetTable(StorageTable);
			ArrayList keyColumns = new ArrayList();
			for (LinkRelation link = ComplexEntity.FirstLinkNode; link != null; link = link.NextLink()) {
				keyColumns.Add(StorageTable.Columns[link.RowNoOrdinal]);            
			}
			if (keyColumns.Count != 0) {
				StorageTable.PrimaryKey = (DataColumn[]) keyColumns.ToArray(typeof(DataColumn));
			}
		}
		
		internal override RowProxy WrapRow(StorageRow storageRow)
		{
			// A row not yet in a table is first added to this storage table, then wrapped here and
			// in the definition at the same position, and only then is the edit notified.
			if (storageRow.RowState == DataRowState.Detached) {
				StorageTable.Rows.Add(storageRow);
			}
			
			C1DataRow dataRow = TableEntity.UserDataRow.CloneRow();
			ComplexViewRow row = new ComplexViewRow(this, storageRow, dataRow);
			dataRow.InnerRow = row;
			Rows.Add(row);
			ComplexEntity.AddRow(storageRow);

			NotifyEdited(storageRow);

			return row;
		}
		
		internal override void OnRowAdded(int index)
		{
			ComplexEntity.OnRowAdded(index);
		}
		
		internal override void ApplyDefaults(int index)
		{
			// The definition's defaults are applied to the index before this rowset's own.
			ComplexEntity.ApplyDefaults(index);
			base.ApplyDefaults(index);
		}
		
		internal override void CommitRow(int index)
		{
			ComplexEntity.CommitRow(index);
		}
		
		internal override void DeleteInTransaction(BaseRowset source, int index, bool cascade, bool notify)
		{
			ComplexEntity.DeleteInTransaction(source, index, cascade, notify);
		}
		
		internal override void RemoveSlot(int index)
		{
			// Removes the slot from both row lists so positions stay paired, then notifies.
			Rows.RemoveItemAt(index);
			ComplexEntity.RemoveRow(index);

			NotifyRowRemoved(index);
		}

		internal override int MapIndex(BaseRowset target, int index)
		{
			if (target == this)	return index;
			return ComplexEntity.MapIndex(target, index);
		}

		internal override void Clear()
		{
			base.Clear();
			// Clearing also empties the definition's row list.
			ComplexEntity.ClearRows();
		}
		
		internal override void PrepareRows()
		{
			// Every key field of the definition must have a matching proxy in this view, or
			// SchemaException is thrown. When the definition has zero fields, or none yet,
			// FieldArray stays null and a later call tries again.
			if (FieldArray != null) return;			
			 	
			childRelation.ReferencedRowset.PrepareRows();
			BaseField[] sourceFields = childRelation.ReferencedRowset.Fields;
			if (sourceFields == null) return;
			
			RelatedField[] matchedFields = ColumnList.FindLinks(sourceFields, null);
			if (matchedFields == null || matchedFields.Length != sourceFields.Length) {
				if (sourceFields.Length > 0) {
					throw new SchemaException(MessageStrings.PrimaryKeyFieldsMissingInView + Entity.Name, Entity.Name, typeof(C1.Data.SchemaObjects.TableView));
				}
				return;
			}
			for (int i = 0; i < matchedFields.Length; i ++) {
				if (matchedFields[i] == null) {
					throw new SchemaException(MessageStrings.PrimaryKeyFieldsMissingInView + Entity.Name, Entity.Name, typeof(C1.Data.SchemaObjects.TableView));
				}
			}
			FieldArray = matchedFields;
		}

		internal override int FindRow(Object[] keyValues)
		{
			// Row positions are shared with the definition, so its row number is also this
			// rowset's row number.
			return childRelation.ReferencedRowset.FindRow(keyValues);
		}

		internal override void Visit(ActionItem action)
		{
			RowAction rowAction = action as RowAction;
			FieldAction fieldAction = action as FieldAction;
			
			RowProxy row = rowAction == null ? null : rowAction.ActionRow;
			int fieldIndex = fieldAction == null ? -1 : fieldAction.FieldIndex;
			BaseField field = fieldIndex == -1 ? null : ColumnList[fieldIndex];
			
			// The definition row at the same position mirrors this row. It is acted on when the
			// field is a proxy, using the referenced field's ordinal, or when the action has no
			// field; editing a plain StorageField skips the definition.
			RowProxy entityRow = row == null ? null : (RowProxy) ComplexEntity.Rows[row.RowIndex2];
			BaseField entityField = null;
			int entityFieldIndex = -1;
			if (field != null) {
				RelatedField relatedField = field as RelatedField;
				if (relatedField != null) {
					entityField = relatedField.ReferencedField;
					entityFieldIndex = entityField.Ordinal;
				}
			}
			
			// Nesting: Before runs here, then on the definition, links and listeners; Perform runs
			// here; After runs on listeners, links, the definition and finally here.
			action.Spawn(this, row, fieldIndex, ActionPhase.Before, true, false);
			if (entityFieldIndex != -1 || fieldIndex == -1) {
				action.Spawn(ComplexEntity, entityRow, entityFieldIndex, ActionPhase.Before, true, false);
			}
			VisitLinks(action, row, ActionPhase.Before);

			// Listener rows are taken at this row's own position. For a field action, a listener
			// with no proxy of that field is skipped.
			foreach (DerivedRowset listener in Listeners) {
				RowProxy listenerRow = row == null ? null : (RowProxy) listener.Rows[row.RowIndex2];
				int listenerFieldIndex = -1;
				RelatedField listenerField = field == null ? null : listener.Columns.FindLink(field, null);
				if (listenerField != null) {
					listenerFieldIndex = listenerField.Ordinal;
				}
				if (listenerFieldIndex != -1 || fieldIndex == -1) {
					action.Spawn(listener, listenerRow, listenerFieldIndex, ActionPhase.Before, true, false);
				}	
			}
			
			action.Spawn(this, row, fieldIndex, ActionPhase.Perform, true, false);		
			foreach (DerivedRowset listener in Listeners) {
				RowProxy listenerRow = row == null ? null : (RowProxy) listener.Rows[row.RowIndex2];
				int listenerFieldIndex = -1;
				RelatedField listenerField = field == null ? null : listener.Columns.FindLink(field, null);
				if (listenerField != null) {
					listenerFieldIndex = listenerField.Ordinal;
				}
				if (listenerFieldIndex != -1 || fieldIndex == -1) {
					action.Spawn(listener, listenerRow, listenerFieldIndex, ActionPhase.After, true, false);
				}	
			}

			VisitLinks(action, row, ActionPhase.After);
			if (entityFieldIndex != -1 || fieldIndex == -1) {
				action.Spawn(ComplexEntity, entityRow, entityFieldIndex, ActionPhase.After, true, false);		
			}
			action.Spawn(this, row, fieldIndex, ActionPhase.After, true, false);		
		}

		/// <summary>
		/// Field actions follow only fields whose referenced field is itself a proxy, one level
		/// further to that inner field's rowset, at the row mapped from this row. Other actions go
		/// to each matching child link node of the definition, with no field.
		/// </summary>
		private void VisitLinks(ActionItem action, RowProxy row, ActionPhase phase)
		{
			if (action.FieldCount != 0) {
				for (int i = 0; i < action.FieldCount; i ++) {
					RelatedField field = action.GetField(i) as RelatedField;
					if (field != null) {
						RelatedField innerField = field.ReferencedField as RelatedField;
						if (innerField != null) {
							int fieldIndex = innerField.ReferencedField.Ordinal;
							int rowIndex = row == null ? -1 : innerField.GetReferencedRowNo(row.RowIndex2);
							RowProxy linkedRow = rowIndex == -1 ? null : (RowProxy) innerField.ReferencingRowset.Rows[rowIndex];
							action.Spawn(innerField.ReferencingRowset, linkedRow, fieldIndex, phase, true, false);
						}
					}
				}
			}
			else {
				foreach (RowsetRelation relation in childRelation.ReferencedRowset.ChildLinkList) {
					LinkNode node = relation as LinkNode;
					if (node != null) {																		 
						if (action.MatchesRelation(relation)) {
							int rowIndex = row == null ? -1 : relation.GetReferencedRowNo(row.RowIndex2);
							RowProxy linkedRow = rowIndex == -1 ? null : (RowProxy) relation.ReferencedRowset.Rows[rowIndex];
							action.Spawn(relation.ReferencedRowset, linkedRow, -1, phase, true, false);
						}
					}
				}
			}
		}

		internal ComplexEntityRowset ComplexEntity
		{
			get
			{
				return (ComplexEntityRowset) childRelation.ReferencedRowset;
			}
		}

		internal override bool AllowAddNew
		{
			get
			{
				// Both this view and its definition must allow it; AllowDelete below follows the
				// same rule.
				return base.AllowAddNew && ComplexEntity.AllowAddNew;
			}
		}

		internal override bool AllowDelete
		{
			get
			{
				return base.AllowDelete && ComplexEntity.AllowDelete;
			}
		}


	}
}
