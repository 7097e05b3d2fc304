/*
 * Row proxy that adds nothing to the base RowProxy behavior.
 */
namespace App.Data
{
	internal class StorageRowsetRow : RowProxy
	{
		internal StorageRowsetRow(BaseRowset rowset, StorageRow storageRow, C1DataRow userRowObj)
			: base(rowset, storageRow, userRowObj)
		{
		}
	}


}
