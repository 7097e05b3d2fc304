using System.Data;
using System.Collections;
#if (!NET_RUNTIME && !Java_RUNTIME)
using System.Windows.Forms;
#endif

namespace App.Data
{
    internal class RelationRowResolver : RowRelation
    {
        private DataRelation dataRelation;
        private bool inverse;
        private int parentRowNoOrdinal;
        private int childRowNoOrdinal;
        private DataView parentView;
        private DataView childView;
        private bool getRowsEvent;
        private bool oneWay;

        internal RelationRowResolver(BaseRowset parent, BaseRowset child, string relName, DataRelation dataRelation, int parentRowNoOrdinal, int childRowNoOrdinal, bool inverse, bool getRowsEvent, bool oneWay) : base(parent, child, relName)
        {
            this.dataRelation = dataRelation;
            this.parentRowNoOrdinal = parentRowNoOrdinal;
            this.childRowNoOrdinal = childRowNoOrdinal;
            this.inverse = inverse;
            this.getRowsEvent = getRowsEvent;
            this.oneWay = oneWay;
        }

        internal override void Initialize()
        {
            if (parentRowNoOrdinal != -1)
            {
                parentView = new DataView((DataTable)ParentRowset.Storage2);
                parentView.Sort = ParentRowset.Storage2.Columns[parentRowNoOrdinal].ColumnName;
            }
            if (childRowNoOrdinal != -1)
            {
                childView = new DataView((DataTable)ChildRowset.Storage2);
                childView.Sort = ChildRowset.Storage2.Columns[childRowNoOrdinal].ColumnName;
            }
        }

        internal override int GetParentIndex(int index)
        {
            if (getRowsEvent)
            {
                if (oneWay)
                {
                    throw new C1DataException(MessageStrings.RelationNoGetParentRow + LinkName, ChildRowset.Table);
                }
                RowProxy proxy = (RowProxy)ChildRowset.Rows[index];
                proxy.FindUserRow(out C1DataRow row, LinkName);
                if (row == null)
                {
                    return -1;
                }
                RowProxy parentProxy = row.InnerRow;
                if (parentProxy.Rowset2 != ParentRowset)
                {
                    throw new C1DataException(MessageStrings.GetParentRowNotInParentView, ChildRowset.Table, null, null, row);
                }
                return parentProxy.RowIndex2;
            }
            else
            {
                var row = (StorageRow)ChildRowset.GetDataRow(index);
                if (childRowNoOrdinal != -1)
                {
                    var rowNumber = (int)row[childRowNoOrdinal];
                    if (rowNumber < 0)
                    {
                        return -1;
                    }
                    var dataTable = (RowTable)(inverse ? dataRelation.ParentTable : dataRelation.ChildTable);
                    row = dataTable.Rowset.GetDataRow(rowNumber);
                    if (row == null)
                    {
                        return -1;
                    }
                }
                StorageRow dataRow = null;
                if (inverse)
                {
                    var childRows = row.GetChildRows(dataRelation);
                    if (childRows != null && childRows.Length > 0)
                    {
                        dataRow = (StorageRow)childRows[0];
                    }
                }
                else
                {
                    dataRow = row.GetParentRow(dataRelation) as StorageRow;
                }
                if (dataRow == null)
                {
                    return -1;
                }
                if (!dataRow.IsLive)
                {
                    return -1;
                }
                int rowNo;
                rowNo = dataRow.RowIndex;
                if (parentRowNoOrdinal == -1)
                {
                    return rowNo;
                }
                ParentRowset.ResetChildLinks();
                int i;
                i = parentView.Find(rowNo);
                if (i < 0)
                {
                    return -1;
                }
                StorageRow parentRow;
                parentRow = (StorageRow)parentView[i].Row;
                return parentRow.RowIndex;
            }
        }

        internal override int[] GetChildIndexes(int index)
        {
            if (getRowsEvent)
            {
                return new int[0];
            }
            var row = (StorageRow)ChildRowset.GetDataRow(index);
            if (childRowNoOrdinal != -1)
            {
                var rowNumber = (int)row[childRowNoOrdinal];
                if (rowNumber < 0)
                {
                    return new int[0];
                }
                var dataTable = (RowTable)(inverse ? dataRelation.ParentTable : dataRelation.ChildTable);
                row = dataTable.Rowset.GetDataRow(rowNumber);
                if (row == null)
                {
                    return new int[0];
                }
            }
            if (parentRowNoOrdinal != -1)
            {
                ParentRowset.ResetChildLinks();
            }
            DataRow[] relatedRows = null;
            if (inverse)
            {
                relatedRows = row.GetChildRows(dataRelation);
            }
            else
            {
                var parentRow = row.GetParentRow(dataRelation) as StorageRow;
                if (parentRow == null)
                {
                    relatedRows = new DataRow[0];
                }
                else
                {
                    relatedRows = new DataRow[1];
                    relatedRows[0] = parentRow;
                }
            }
            if (relatedRows == null)
            {
                return new int[0];
            }
            var array = new int[relatedRows.Length];
            for (int i = 0; i < relatedRows.Length; i++)
            {
                var dataRow = (StorageRow)relatedRows[i];
                if (!dataRow.IsLive)
                {
                    array[i] = -1;
                }
                else
                {
                    int rowNo;
                    rowNo = dataRow.RowIndex;
                    if (parentRowNoOrdinal == -1)
                    {
                        array[i] = rowNo;
                    }
                    else
                    {
                        int j;
                        j = parentView.Find(rowNo);
                        if (j < 0)
                        {
                            array[i] = -1;
                            continue;
                        }
                        StorageRow viewRow;
                        viewRow = (StorageRow)parentView[j].Row;
                        array[i] = viewRow.RowIndex;
                    }
                }
            }
            return array;
        }

        internal override int[] GetRelatedIndexes(int index)
        {
            if (getRowsEvent)
            {
                RowProxy proxy = (RowProxy)ParentRowset.Rows[index];
                var arrayList = new ArrayList();
                proxy.FillList(ref arrayList, LinkName);
                var arrayList2 = new ArrayList();
                foreach (object obj in arrayList)
                {
                    C1DataRow row = obj as C1DataRow;
                    if (row == null)
                    {
                        throw new C1DataException(MessageStrings.GetChildRowsInvalidRow, ParentRowset.Table);
                    }
                    RowProxy childProxy = row.InnerRow;
                    if (childProxy.Rowset2 != ChildRowset)
                    {
                        throw new C1DataException(MessageStrings.GetChildRowsRowNotInChildView, ParentRowset.Table, null, null, row);
                    }
                    arrayList2.Add(childProxy.RowIndex2);
                }
                return (int[])arrayList2.ToArray(typeof(int));
            }
            var row2 = (StorageRow)ParentRowset.GetDataRow(index);
            if (parentRowNoOrdinal != -1)
            {
                var rowNumber = (int)row2[parentRowNoOrdinal];
                if (rowNumber < 0)
                {
                    return null;
                }
                var dataTable = (RowTable)(inverse ? dataRelation.ChildTable : dataRelation.ParentTable);
                row2 = dataTable.Rowset.GetDataRow(rowNumber);
            }
            if (row2 == null)
            {
                return null;
            }
            if (childRowNoOrdinal != -1)
            {
                ChildRowset.ResetChildLinks();
            }
            var array = inverse ? row2.GetParentRows(dataRelation) : row2.GetChildRows(dataRelation);
            if (array == null)
            {
                return new int[0];
            }
            var arrayList3 = new ArrayList();
            for (int i = 0; i < array.Length; i++)
            {
                var dataRow = (StorageRow)array[i];
                if (dataRow.IsLive)
                {
                    int rowNo;
                    rowNo = dataRow.RowIndex;
                    if (childRowNoOrdinal == -1)
                    {
                        arrayList3.Add(rowNo);
                    }
                    else
                    {
                        int j;
                        j = childView.Find(rowNo);
                        if (j >= 0)
                        {
                            for (int k = j - 1; k >= 0; k--)
                            {
                                var previousRow = (StorageRow)childView[k].Row;
                                var value = previousRow[childRowNoOrdinal];
                                if (!(value is int) || (int)value != rowNo)
                                {
                                    break;
                                }
                                j = k;
                            }
                            for (int k = j; k < childView.Count; k++)
                            {
                                var nextRow = (StorageRow)childView[k].Row;
                                var value2 = nextRow[childRowNoOrdinal];
                                if (!(value2 is int) || (int)value2 != rowNo)
                                {
                                    break;
                                }
                                arrayList3.Add(nextRow.RowIndex);
                            }
                        }
                    }
                }
            }
            return (int[])arrayList3.ToArray(typeof(int));
        }

        internal override void CopyKeys(RowProxy source, RowProxy target)
        {
            if (getRowsEvent)
            {
                return;
            }
            var num = (int)source.StorageRow[parentRowNoOrdinal];
            var num2 = (int)target.StorageRow[childRowNoOrdinal];
            if (num < 0 || num2 < 0)
            {
                return;
            }
            var dataTable = (RowTable)(inverse ? dataRelation.ChildTable : dataRelation.ParentTable);
            var dataTable2 = (RowTable)(inverse ? dataRelation.ParentTable : dataRelation.ChildTable);
            var row = dataTable.Rowset.GetDataRow(num);
            var row2 = dataTable2.Rowset.GetDataRow(num2);
            dataTable2.Rowset.SyncSession();
            for (int i = 0; i < dataRelation.ParentColumns.Length; i++)
            {
                row2[inverse ? dataRelation.ParentColumns[i] : dataRelation.ChildColumns[i]] = row[inverse ? dataRelation.ChildColumns[i] : dataRelation.ParentColumns[i]];
            }
        }

        internal override ICollection GetChildRecords()
        {
            if (getRowsEvent)
            {
                return new BaseField[0];
            }
            return DataRelationLink.GetMatchingFields(dataRelation, true, inverse);
        }

        internal override ICollection GetParentRecords()
        {
            if (getRowsEvent)
            {
                return new BaseField[0];
            }
            return DataRelationLink.GetMatchingFields(dataRelation, false, inverse);
        }
    }
}
