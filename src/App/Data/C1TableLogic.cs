using System;
using System.ComponentModel;
using System.Data;

namespace App.Data
{
	/// <summary>Business logic component of one table of the schema.</summary>
	public class C1TableLogic : BaseLogic
	{
		private string _table = "";
		private IDbDataAdapter _dataAdapter = null;

		internal override string GetDataSetName()
		{
			return MessageStrings.TablePrefix + _table;
		}

		/// <summary>Name of the schema table this component serves.</summary>
		public string Table
		{
			get { return _table; }
			set { _table = value; }
		}

		/// <summary>Adapter that fills and updates the table; only for a SqlBased DbTable.</summary>
		public IDbDataAdapter DataAdapter
		{
			get { return _dataAdapter; }
			set { _dataAdapter = value; }
		}
	}
}
