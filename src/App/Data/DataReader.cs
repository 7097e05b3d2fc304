using System;
using System.Collections;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// Reads the rows of a table view and of the table views joined to it: the tree of table
	/// nodes, their fields and filters. SelectBuilder and SelectExecutor add the SQL.
	/// </summary>
	internal class DataReader
	{
		internal DataReader(RowsetFetcher rowsetReader, DataReader parent, FilterConditions filter, VirtualFetchInfo virtInfo, int segmentSize, int depth)
		{
			throw new NotImplementedException();
		}

		internal virtual TableReaderNode CreateChildSet(TableView childTableView, TableReaderNode parentNode, ViewRelation viewRelation)
		{
			throw new NotImplementedException();
		}

		internal virtual bool IsSelectedField(ReaderField field)
		{
			throw new NotImplementedException();
		}

		internal virtual void GenerateSql()
		{
			throw new NotImplementedException();
		}

		internal virtual bool OpenReader()
		{
			throw new NotImplementedException();
		}

		internal virtual bool ReadRow(bool first)
		{
			throw new NotImplementedException();
		}

		internal virtual void Close()
		{
			throw new NotImplementedException();
		}

		internal virtual object GetFieldValue(ReaderField field)
		{
			throw new NotImplementedException();
		}

		internal virtual int FieldCount
		{
			get { throw new NotImplementedException(); }
		}

		internal virtual object this[int index]
		{
			get { throw new NotImplementedException(); }
		}
	}
}
