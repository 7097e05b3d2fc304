/*
 * Lists connection kinds; Custom is zero, and four provider-specific kinds follow.
 */
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	public enum ConnectionTypeEnum
	{
		Custom = 0,
		OleDb,
		SqlServer,
		Oracle,
		MSOracle,
	}
}
