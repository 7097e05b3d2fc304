/*
 * Moves rows between a DiagramSession's DataSet and detached change sets. MergeChanges unflattens
 * incoming per-view results: each flattened row holds, per link column, a position in the incoming
 * linked table, which is resolved to a found or newly added row in the linked rowset's storage and
 * rewritten as that row's rowset position before the main row is appended. ExtractChanges packs
 * added, modified and deleted rows plus new diagram-entity rows into a DataSetChanges, and
 * ApplyChanges replays one onto a session, matching rows by primary key.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using App.Data;
using SO = C1.Data.SchemaObjects;

namespace C1.Data.Internal
{
	internal class DataSetMerger
	{
		internal DataSetMerger(DiagramSession diagramSession)
		{
			this._session = diagramSession;
		}

		/// <summary>
		/// ChildRelation2 rowsets are bulk-loaded first, then the flattened rows are walked in
		/// order; with a tracker, rows whose links hit its deleted rows are added and then
		/// discarded again.
		/// </summary>
		internal void MergeChanges(ListDictionary datas, DataSetChanges tracker)
		{
			// handle table entities
			ListDictionary customTableResultSetLookup = null;
			foreach (SO.TableView entityDef in datas.Keys)
			{
				CachedDataSet cachedData = (CachedDataSet) datas[entityDef];
				SerializableDataSet data = cachedData.Data;
				CachedDataSetInfo info = cachedData.Info;
				BaseRowset view = _session.FindTableViewRowset(entityDef);
				DataTable viewTable = view.Storage2;
				DataTable table = data.InternalDataSet.Tables[viewTable.TableName];
				// Null without a tracker or when it holds no deletes, which skips every delete
				// step below.
				DataSet deletedData = tracker == null ? null : tracker.EntityDeletes;

				// handle the child nodes...
				ArrayList children = new ArrayList();
				view.CollectRequiredLinks(children, false);

				IList leaves = view.GetReferenceFields();

				// remove and handle child relations first
				for (int i = children.Count - 1; i >= 0; i--)
				{
					ColumnRelation child = children[i] as ColumnRelation;
					if (child is ChildRelation2)
					{
						children.RemoveAt(i);
						BaseRowset bridgedView = child.ReferencedRowset;

						// need to add the data
						// do it here in one chunk so that there's no potential for a table column collection clear within a row
						if (customTableResultSetLookup == null)
							customTableResultSetLookup = new ListDictionary();
						// Keep track of whether we've already added rows so we don't add
						// existing rows multiple times
						if (customTableResultSetLookup[bridgedView] != data)
						{
							customTableResultSetLookup[bridgedView] = data;

							DataTable bridgedTable = bridgedView.Storage2;
							DataTable dataTable = data.ExposedDataSet.Tables[bridgedTable.TableName];
							DataRowCollection bridgedRows = bridgedTable.Rows;
							DataRowCollection dataRows = dataTable.Rows;
							DataColumn[] keyCols = dataTable.PrimaryKey;
							object[] keys = new object[keyCols.Length];
							DataRowCollection deletedRows = deletedData == null ? null : deletedData.Tables[bridgedTable.TableName].Rows;
							for (int row = 0; row < dataRows.Count; row++)
							{
								DataRow dataRow = dataRows[row];
								for (int k = 0; k < keyCols.Length; k++)
								{
									keys[k] = dataRow[keyCols[k]];
								}

								// only add it if it doesn't exist in the diagram entity already and not in the deletes
								if (bridgedRows.Find(keys) == null
									&& (deletedRows == null || !deletedRows.Contains(keys)))
								{
									StorageRow newRow = (StorageRow)bridgedRows.Add(dataRows[row].ItemArray);
									newRow.AcceptChanges(); // newly added, so no changes
									// Read before WrapRow, so this is the new proxy's position:
									// with 4 proxies already, the row gets 4 as both RowIndex and
									// ViewIndex.
									newRow.RowIndex = bridgedView.Rows.Count;
									newRow.ViewIndex = newRow.RowIndex;
									bridgedView.WrapRow(newRow);
								}
							}
						}
					}
				}

				// Same order as children, so relChildren[t] pairs with children[t] in the row
				// loop.
				TableMergeState[] relChildren = new TableMergeState[children.Count];
				for (int i = 0; i < children.Count; i++)
				{
					ColumnRelation child = children[i] as ColumnRelation;
					string bTableName = child.ReferencedRowset.Storage2.TableName;
					DataTable bTable = data.ExposedDataSet.Tables[bTableName];
					relChildren[i] = new TableMergeState();
					relChildren[i].targetRows = bTable.Rows;
					DataColumn[] relKeys = bTable.PrimaryKey;
					relChildren[i].keyColumns = relKeys;
					relChildren[i].keyBuffer = new object[relKeys.Length];
					if (deletedData != null)
					{
						// A key found among these original-value rows marks the flattened row as
						// referring to a deleted row.
						relChildren[i].baseRows = deletedData.Tables[bTableName].Rows;
					}
					else
						relChildren[i].baseRows = null;

					// when the related rowset is still empty, rows are added without looking them up first
					bool addRowIfNecessary = false;
					if (child.ReferencedRowset.Rows.Count == 0)
					{
						if (child is EntityLink)
							addRowIfNecessary = true;
						else if (child is LinkRelation && info.RelationNames != null && info.RelationNames.Contains(child.Label))
							addRowIfNecessary = true;
					}
					relChildren[i].isStandalone = addRowIfNecessary;
				}

				// Reused buffers: newRowData gets rowset positions (RowIndex), newDeleteRowData
				// storage positions (ViewIndex); columns no link fills stay DBNull.
				object[] newRowData = new object[viewTable.Columns.Count];
				object[] newDeleteRowData = deletedData == null ? null : new object[viewTable.Columns.Count];
				int t;
				for (t= 0; t < newRowData.Length; t++)
				{
					newRowData[t] = DBNull.Value;
					if (newDeleteRowData != null)
						newDeleteRowData[t] = DBNull.Value;
				}

				// the data is flattened, so we need to iterate over it, and map the rows
				// to the related rowsets
					int s;
				for (s = 0; s < table.Rows.Count; s++)
				{
					// Cleared on the first link whose keys are among the deleted rows; that main
					// row is then added and removed again below.
					bool isNewRow = true;
					for (t= 0; t < children.Count; t++)
					{
						ColumnRelation child = (ColumnRelation) children[t];
						// Reset first so a -1 link does not keep the previous flattened row's
						// value.
						newRowData[child.RowNoOrdinal] = DBNull.Value;
						if (newDeleteRowData != null)
							newDeleteRowData[child.RowNoOrdinal] = DBNull.Value;
						BaseRowset childView = child.ReferencedRowset;
						DataRowCollection newRows = childView.Storage2.Rows;
						
						// determine foreign key pos
						int idIndex = (int) table.Rows[s][child.RowNoOrdinal];
						if (idIndex != -1) // not NULL
						{
							TableMergeState relChild = relChildren[t];
							// The flattened value is a position in the incoming linked table: 3
							// reads targetRows[3] and takes the keys from it.
							DataRow entityRow = relChild.targetRows[idIndex];
							bool rowCreated = relChild.isStandalone;
							object[] keys = null;
							// Keys are needed for the lookup or the deleted-row check; a
							// standalone link without deletes never builds them.
							if (!rowCreated || deletedData != null)
							{
							keys = relChild.keyBuffer;
							for (int i = 0; i < relChild.keyColumns.Length; i++)
							{
								keys[i] = entityRow[relChild.keyColumns[i]];
							}
							}

							bool addedPreviously = false;
							// Checked only while isNewRow is true, so after the first deleted
							// match later links keep addedPreviously false.
							if (isNewRow && deletedData != null)
							{
								DataRowCollection deletedRows = relChild.baseRows;
								if (deletedRows != null && deletedRows.Contains(keys))
								{
									addedPreviously = true;
									isNewRow = false;
								}
							}

							StorageRow newDataRow = null;

							if (!rowCreated)
							{
								bool match = false;
								// reuse the last row when the keys are the same
								if (relChild.lastKey != null)
								{
									match = true;
									for (int k = 0; match && k < relChild.keyColumns.Length; k++)
									{
										if (!keys[k].Equals(relChild.lastKey[k]))
											match = false;
									}
								}

								if (match)
								{
									newDataRow = relChild.lastRow;
								}
								else
								{
									newDataRow = (StorageRow)newRows.Find(keys);
								}
							}

							if (newDataRow == null)
							{
								// not found, add it
								newDataRow = (StorageRow)newRows.Add(entityRow.ItemArray);
								newDataRow.AcceptChanges(); // newly added, so no changes
								// ViewIndex is the position in the storage table; RowIndex is the
								// position among the rowset's proxies, and the two can differ.
								newDataRow.ViewIndex = newRows.Count - 1;
								// A row matched against the deleted rows is stored but never
								// wrapped, so it stays out of the rowset and its RowIndex falls
								// back to its storage position.
								if (!addedPreviously)
								{
									newDataRow.RowIndex = childView.Rows.Count;
									childView.WrapRow(newDataRow);
								}
								else
									newDataRow.RowIndex = newDataRow.ViewIndex;
							}
							newRowData[child.RowNoOrdinal] = newDataRow.RowIndex;
							if (newDeleteRowData != null)
								newDeleteRowData[child.RowNoOrdinal] = newDataRow.ViewIndex;
							if (!rowCreated)
							{
								if (relChild.lastKey == null)
									relChild.lastKey = new object[relChild.keyColumns.Length];
								// Copied because keyBuffer is overwritten for the next flattened
								// row.
								keys.CopyTo(relChild.lastKey, 0);
								relChild.lastRow = newDataRow;
							}


						}
					}
					StorageRow newMainRow;
					// With deletes, the row is added with storage positions and, after
					// AcceptChanges, given rowset positions, so its Original version keeps the
					// former and its Current version the latter.
					if (deletedData != null)
						newMainRow = (StorageRow)viewTable.Rows.Add(newDeleteRowData);
					else
						newMainRow = (StorageRow)viewTable.Rows.Add(newRowData);
					// With 10 proxies and 12 storage rows already, the new main row gets RowIndex
					// 10 and ViewIndex 12.
					newMainRow.RowIndex = view.Rows.Count;
					newMainRow.ViewIndex = viewTable.Rows.Count - 1;
					RowProxy resultRow = view.WrapRow(newMainRow);
					resultRow.HasChildChanges();

					newMainRow.AcceptChanges(); // newly added, so no changes
					if (deletedData != null)
					{
						newMainRow.ItemArray = newRowData;
						resultRow.HasChildChanges();
					}

					// discard rows that refer to deleted rows
					if (!isNewRow)
					{
						// Deleting after AcceptChanges leaves the row in storage as Deleted; the
						// proxy wrapped just above is the last item, so removing the last item
						// drops it.
						newMainRow.Delete();
						view.Rows.Items.RemoveAt(view.Rows.Count - 1);
						// need to remove child results too
						if (leaves != null)
						{
							foreach (RowsetRelation result in leaves)
							{
								// Each reference field's rowset also loses its last item.
								result.ReferencedRowset.Rows.Items.RemoveAt(result.ReferencedRowset.Rows.Count - 1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a DataSetChanges from a copy of added and modified rows, the original values of
		/// deleted rows, and key arrays for added rows of changed diagram views.
		/// </summary>
		internal DataSetChanges ExtractChanges()
		{
			// Null when nothing was added or modified; GetChanges returns a copy, so the edits
			// below leave the session's rows untouched.
			DataSet changes = _session.ExposedDataSet.GetChanges(DataRowState.Added | DataRowState.Modified);
			if (changes != null)
			{
				changes.Relations.Clear();
				foreach (DataTable table in changes.Tables)
				{
					// remove the foreign key constraints
					for (int i = table.Constraints.Count - 1; i >= 0; i--)
					{
						ForeignKeyConstraint constraint = table.Constraints[i] as ForeignKeyConstraint;
						if (constraint != null)
						{
							table.Constraints.RemoveAt(i);
						}
					}

					RowTable rowTable = _session.ExposedDataSet.Tables[table.TableName] as RowTable;
					BaseRowset entity = rowTable.Rowset;
					foreach(BaseField field in entity.Columns)
					{
						// reset the watched columns
						foreach(IRowCalculation watcher in field.Watchers)
						{
							// Every copied row of this table gets ValidationState.Invalid in the
							// watcher's column, whatever it held.
							int index = watcher.GetColumnOrdinal();
							foreach (DataRow tableRow in table.Rows)
							{
								tableRow[index] = ValidationState.Invalid;
							}
						}
					}
				}
			}

			// Stays null when no table holds a deleted row, and the result then carries no
			// deletes.
			DataSet originals = null;
			foreach(DataTable table in _session.ExposedDataSet.Tables)
			{
				DataTable originalTable = null;
				if (originals != null)
				{
					originalTable = originals.Tables[table.TableName];
				}
				object[] values = new object[table.Columns.Count];
				for (int r = 0; r < table.Rows.Count; r++)
				{
					DataRow row = table.Rows[r];
					if (row.RowState == DataRowState.Deleted)
					{
						// lazily create the deletes table
						if (originals == null)
						{
							// On the first deleted row every session table is cloned, schema only
							// and without foreign keys, so later tables find their clone at the
							// top of the loop.
							originals = new DataSet();
							foreach (DataTable tab in _session.ExposedDataSet.Tables)
							{
								DataTable clone = tab.Clone();
								// remove the foreign key constraints
								for (int i = clone.Constraints.Count - 1; i >= 0; i--)
								{
									ForeignKeyConstraint constraint = clone.Constraints[i] as ForeignKeyConstraint;
									if (constraint != null)
									{
										clone.Constraints.RemoveAt(i);
									}
								}
								originals.Tables.Add(clone);
							}
							originals.Relations.Clear();
							originalTable = originals.Tables[table.TableName];
						}
						// add values
						for (int c = 0; c < table.Columns.Count; c++)
						{
							values[c] = row[c, DataRowVersion.Original];
						}
						originalTable.Rows.Add(values);
					}
				}
			}

			DataSetChanges result = new DataSetChanges(changes, originals);
			#region Handle Entity Adds
			// find all new rows of changed rowsets
			foreach (SO.TableView entityDef in _session.OwnerDiagram.TableViews)
			{
				BaseRowset view = _session.FindTableViewRowset(entityDef);
				// Only rowsets flagged as changed are scanned, and in them only Added rows.
				if (view.RowsChangedFlag)
				{
					IList entityNames = GetChildNodeEntityNames(view);
					foreach(RowProxy row in view.Rows)
					{
						DataRow dataRow = row.StorageRow;
						if (dataRow.RowState == DataRowState.Added)
						{
							bool foundAll = true;
							// we have to record the related DataRow PK(s)
							object[] mainEntityKeys = new object[entityNames.Count];
							for (int i = 0; foundAll && i < entityNames.Count; i++)
							{
								ColumnRelation childLink = entityNames[i] as ColumnRelation;
								DataTable childTable = childLink.ReferencedRowset.Storage2;
								// The slot is used as a row position in the linked storage table;
								// -1 means no link, and a row with any such link is not recorded:
								// links [A, B] with B at -1 give no entry.
								int fkValue = (int) dataRow[childLink.RowNoOrdinal];

								if (fkValue != -1)
								{
									object[] keys = GetPrimaryKeyArray(childTable, fkValue);
									mainEntityKeys[i] = keys;
								}
								else
								{
									foundAll = false;
								}
							}

							if (foundAll)
							{
								result.AddDiagEntityRow(entityDef.Name, mainEntityKeys, null);
							}
						}
					}
				}
			}
			#endregion

			return result;
		}

		/// <summary>
		/// Applies adds and updates first, then deletes, then diagram-entity rows rebuilt from
		/// their recorded keys.
		/// </summary>
		internal void ApplyChanges(DataSetChanges tracker)
		{
			if (tracker.EntityAddsAndUpdates != null)
			{

			foreach (DataTable table in tracker.EntityAddsAndUpdates.Tables)
			{
				RowTable origDiagEntity = (RowTable) _session.ExposedDataSet.Tables[table.TableName];
				for (int r = 0; r < table.Rows.Count; r++)
				{
					DataRow row = table.Rows[r];
					object[] keys = GetPrimaryKeyArray(table, r);
					// A found row is overwritten in place; a missing row is added only when Added,
					// so a modified row with no match is dropped.
					DataRow origRow = origDiagEntity.Rows.Find(keys);

					// if this row exists update the row, otherwise add it
					if (origRow != null)
					{
						origRow.ItemArray = row.ItemArray;
					}
					else
					{
						if (row.RowState == DataRowState.Added)
						{
							origDiagEntity.Rowset.AddRowCore(row.ItemArray, false);
						}
					}
				}
			}
			}

			if (tracker.EntityDeletes != null)
			{
				foreach (DataTable table in tracker.EntityDeletes.Tables)
				{
					DataTable origTable = _session.ExposedDataSet.Tables[table.TableName];
					for (int i = 0; i < table.Rows.Count; i++)
					{
						object[] keys = GetPrimaryKeyArray(table, i);
						DataRow origRow = origTable.Rows.Find(keys);
						if (origRow != null)
						{
							origRow.Delete();
						}
					}
				}
			}

			#region Merge Entity Adds
			if (tracker.DiagEntityAdds != null)
			{
				foreach (DictionaryEntry entry in tracker.DiagEntityAdds)
				{
					string summaryName = (string) entry.Key;
					BaseRowset entity = _session.FindTableViewRowset(_session.OwnerDiagram.TableViews[summaryName]);

					// Must yield links in the order used when the keys were recorded, since
					// MainEntityKeys[b] pairs with children[b].
					IList children = GetChildNodeEntityNames(entity);

					// create rowdata
					DataTable table = entity.Storage2;
					object[] rowData = new object[table.Columns.Count];
					IList rows = (IList) entry.Value;
					foreach (DataSetChanges.DiagramEntityRow diaEntRow in rows)
					{
						// The reused buffer is reset to DBNull for each recorded row.
						for (int c = 0; c < rowData.Length; c++)
						{
							rowData[c] = DBNull.Value;
						}

						// need to find the rows that correspond to the existing diagram in this session
						bool foundEntity = true;
						for (int b = 0; b < children.Count; b++)
						{
							ColumnRelation childLink = children[b] as ColumnRelation;
							DataTable childTable = childLink.ReferencedRowset.Storage2;
							// get kv from row
							object[] keys = (object[]) diaEntRow.MainEntityKeys[b];
							// The slot gets the found row's RowIndex; if any linked row is
							// missing, the entry is skipped, though the remaining links are still
							// looked up.
							StorageRow childRow = childTable.Rows.Find(keys) as StorageRow;
							if (childRow != null)
							{
								rowData[childLink.RowNoOrdinal] = childRow.RowIndex;
							}
							else
							{
								foundEntity = false;
							}
						}

						if (foundEntity)
						{
							RowProxy resultRow = entity.AddRowCore(rowData, false);
							resultRow.HasChildChanges();
							entity.RowsChangedFlag = true;
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Primary-key values of the row at a storage position, in key column order; a table
		/// without a primary key yields an empty array.
		/// </summary>
		private object[] GetPrimaryKeyArray(DataTable table, int index)
		{
			DataRow row = (DataRow) table.Rows[index];
			DataColumn[] keys = table.PrimaryKey;
			object[] keysArray = new object[keys.Length];
			for (int i = 0; i < keysArray.Length; i++)
			{
				keysArray[i] = row[keys[i]];
			}
			return keysArray;
		}

		/// <summary>
		/// Keeps only required links whose referenced rowset is a SimpleRowset, in
		/// CollectRequiredLinks order; the reverse walk keeps RemoveAt from skipping entries.
		/// </summary>
		private IList GetChildNodeEntityNames(BaseRowset parentEntity)
		{
			ArrayList entityNames = new ArrayList();
			parentEntity.CollectRequiredLinks(entityNames, true);

			for (int i = entityNames.Count - 1; i >= 0; i--)
			{
				RowsetRelation entityNode = ((RowsetRelation) entityNames[i]);
				if (!(entityNode.ReferencedRowset is SimpleRowset))
				{
					entityNames.RemoveAt(i);
				}
			}
			return entityNames;
		}

		private class TableMergeState
		{
			internal DataRowCollection targetRows;
			internal DataRowCollection baseRows;
			internal DataColumn[] keyColumns;
			/// <summary>
			/// Reused for every flattened row, which is why lastKey holds a copy.
			/// </summary>
			internal object[] keyBuffer;
			internal object[] lastKey;
			/// <summary>
			/// Row matched for lastKey, reused when the next flattened row carries the same keys.
			/// </summary>
			internal StorageRow lastRow;
			internal bool isStandalone;
		}

        private DiagramSession _session;
	}
}
