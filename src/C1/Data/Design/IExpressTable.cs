using System;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>A table whose select command text is edited by SelectSqlEditor.</summary>
	public interface IExpressTable
	{
		CommandTypeEnum CommandType { get; }

		ConnectionTypeEnum ConnectionType { get; }

		string InternalConnectionString { get; }
	}
}
