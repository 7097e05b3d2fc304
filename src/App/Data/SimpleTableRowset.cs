/*
 * Presents a view over a SimpleRowset entity while owning its own storage table. An EntityLink
 * maps each row here to an entity row; it uses an integer column added at construction and is
 * registered as a value link on the entity. Own columns are StorageFields, and proxy columns read
 * the entity through the link. Deletes and key lookups go to the entity and are mapped back
 * through the link. Visit spreads each action over this rowset, the entity and derived listeners
 * in nested phases.
 */
using System;
using System.Data;
using C1.Data.SchemaObjects;
using System.ComponentModel;
using App.Data;

namespace App.Data
{
	internal class SimpleTableRowset : BaseRowset
	{
		private EntityLink link;

		internal SimpleTableRowset(SimpleRowset simpleEntity, string name, C1.Data.SchemaObjects.TableView entity) : base(name, entity)
		{
			// The new integer column holds the entity row number the link uses for each row here.
			link = new EntityLink(this, simpleEntity, entity, this.AddRefColumn(BaseRowset.IntType));
			simpleEntity.RegisterValueLink(link);
		}

		internal BaseField CreateFieldDefinition(C1.Data.SchemaObjects.TableViewField field)
		{
			BaseField result = new StorageField(field, AddColumn(field.Name, field.Type));
			Columns.AddField(result);
			return result;
		}

		internal RelatedField CreateProxyField(C1.Data.SchemaObjects.TableViewField field, StorageField storageField)
		{
			RelatedField result = new RelatedField(field, link, storageField.Ordinal);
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
			base.Attach(session, dataSet);
		}

		internal override RowProxy WrapRow(StorageRow storageRow)
		{
			// A row not yet in a table is first added to this storage table. Each wrapper gets its
			// own clone of the entity's user data row, pointed back at the SimpleRow.
			if (storageRow.RowState == DataRowState.Detached) {
				StorageTable.Rows.Add(storageRow);
			}
			
			C1DataRow dataRow = TableEntity.UserDataRow.CloneRow();
			SimpleRow row = new SimpleRow(this, storageRow, dataRow);
			dataRow.InnerRow = row;
			Rows.Add(row);

			NotifyEdited(storageRow);

			return row;
		}

		internal override void RemoveSlot(int index)
		{
			// Own slots are removed directly, with a removal notification.
			Rows.RemoveItemAt(index);
			NotifyRowRemoved(index);
		}

		internal override void DeleteInTransaction(BaseRowset source, int index, bool cascade, bool notify)
		{
			// Deletion is done on the mapped entity row; this row is not deleted here.
			int referencedIndex = link.GetReferencedRowNo(index);
			link.ReferencedRowset.DeleteInTransaction(source, referencedIndex, cascade, notify);
		}

		internal override int MapIndex(BaseRowset target, int index)
		{
			if (target == this)	return index;
			if (target == link.ReferencedRowset)	return link.GetReferencedRowNo(index);	  
			return -1;
		}

		internal override void PrepareRows()
		{
			if (FieldArray != null) return;			
			 	
			// Each entity key field must have a proxy here, or SchemaException is thrown; with
			// zero entity fields FieldArray stays null for a later call.
			link.ReferencedRowset.PrepareRows();
			BaseField[] sourceFields = link.ReferencedRowset.Fields;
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
			// The entity row found by key is mapped back to the row here that references it.
			int referencedIndex = link.ReferencedRowset.FindRow(keyValues);
			return link.FindReferencedRowNo(referencedIndex);
		}
		internal override void Visit(ActionItem action)
		{
			RowAction rowAction = action as RowAction;
			FieldAction fieldAction = action as FieldAction;
			
			RowProxy row = rowAction == null ? null : rowAction.ActionRow;
			int fieldIndex = fieldAction == null ? -1 : fieldAction.FieldIndex;
			BaseField field = fieldIndex == -1 ? null : ColumnList[fieldIndex];
			// The entity row is the one linked from this row, and a proxy field is acted on in the
			// entity by its referenced ordinal. Editing an own StorageField leaves
			// linkedFieldIndex at -1, so the entity gets no spawn; actions without a field always
			// reach it.
			RowProxy linkedRow = row == null ? null : link.GetRow(row.RowIndex2);
			int linkedFieldIndex = -1;
			if (field != null) {
				RelatedField relatedField = field as RelatedField;
				if (relatedField != null) {
					linkedFieldIndex = relatedField.ReferencedField.Ordinal;
				}
			}

			// Before runs outward (here, entity, listeners), Perform runs here, and After runs
			// back inward (listeners, entity, here).
			action.Spawn(this, row, fieldIndex, ActionPhase.Before, true, false);		
			if (linkedFieldIndex != -1 || fieldIndex == -1) {
				action.Spawn(link.ReferencedRowset, linkedRow, linkedFieldIndex, ActionPhase.Before, true, false);		
			}
			// Listener rows share this row's position. For a field action, a listener is skipped
			// unless it proxies that field.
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
			if (linkedFieldIndex != -1 || fieldIndex == -1) {
				action.Spawn(link.ReferencedRowset, linkedRow, linkedFieldIndex, ActionPhase.After, true, false);		
			}
			action.Spawn(this, row, fieldIndex, ActionPhase.After, true, false);		
		}

		internal EntityLink Storage3
		{
			get
			{
				return link;
			}
		}
	}
}
