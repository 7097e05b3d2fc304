/*
 * Exposes a DataTable used as storage and the rowset that storage belongs to.
 */
using System.Data;

namespace C1.Data.Internal
{
	public interface IInternalRowset
	{
		DataTable Storage { get; }
		IInternalRowset StorageRowset { get; }
	}
}
