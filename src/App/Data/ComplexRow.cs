/*
 * RowProxy subtype adding no members; its constructor passes all three arguments to the base
 * unchanged.
 */
namespace App.Data
{
    internal class ComplexRow : RowProxy
    {
        internal ComplexRow(BaseRowset rowset, StorageRow storageRow, C1DataRow userRowObj) :
            base(rowset, storageRow, userRowObj)
        {
        }
    }
}
