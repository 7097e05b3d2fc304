/*
 * Provides a second view over an existing rowset that shares that rowset's storage. The
 * constructor ties the two with a ParentRelation and registers this rowset on the source as a
 * listener and as a value link, and every field is a proxy reading through that relation. Sources
 * such as ComplexRowset and SimpleTableRowset spawn actions on listeners at the same row position.
 * Rows are appended through AddRow, and this rowset has no slots of its own to remove.
 */
using System;
using System.ComponentModel;
using System.Data;

using C1.Data.SchemaObjects;
using App.Data;

namespace App.Data
{
	internal class DerivedRowset : BaseRowset
	{
		private ParentRelation parentRelation;
		
		internal DerivedRowset(BaseRowset derivedRowset, string name, C1.Data.SchemaObjects.TableView entity) : base(name, entity)
		{
			parentRelation = new ParentRelation(this, derivedRowset, entity);
			parentRelation.ReferencedRowset.RegisterListener(this);
			derivedRowset.RegisterValueLink(parentRelation);
		}

		internal RelatedField CreateProxyField(C1.Data.SchemaObjects.TableViewField field, BaseField sourceField)
		{
			RelatedField result = new RelatedField(field, parentRelation, sourceField.Ordinal);
			Columns.AddField(result);
			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public override BaseRowset StorageRowset
		{
			get
			{
				return parentRelation.ReferencedRowset;
			}
		}

		internal override void Attach(C1.Data.Internal.RowsetSession session, DataSet dataSet)
		{
			base.Attach(session, dataSet);
			// Base attach runs first, then the storage table is replaced by the source's, so both
			// read the same table.
			StorageTable = parentRelation.ReferencedRowset.Storage2;
		}

		internal override RowProxy WrapRow(StorageRow storageRow)
		{
			return null;
		}

		internal override void RemoveSlot(int index)
		{
		}

		internal override int MapIndex(BaseRowset target, int index)
		{
			if (target == this)	return index;
			// Only this rowset and its source are mapped; any other target gives -1.
			if (target == parentRelation.ReferencedRowset)	return parentRelation.GetReferencedRowNo(index);
			return -1;
		}

		internal override void PrepareRows()
		{
			// Every key field of the source needs a proxy here, or SchemaException is thrown; a
			// source with zero fields leaves FieldArray null for a later call.
			if (FieldArray != null) return;
			
			parentRelation.ReferencedRowset.PrepareRows();
			BaseField[] sourceFields = parentRelation.ReferencedRowset.Fields;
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
			return parentRelation.ReferencedRowset.FindRow(keyValues);
		}

		internal void AddRow(StorageRow storageRow)
		{
			C1DataRow dataRow = TableEntity.UserDataRow.CloneRow();
			DerivedRow row = new DerivedRow(this, storageRow, dataRow);
			dataRow.InnerRow = row;
			Rows.Add(row);
		}

		internal void RemoveRow(int index)
		{
			Rows.RemoveItemAt(index);
		}

	}
}
