/*
 * Validates a schema that holds a single table with only a name, with no connection, source table
 * or fields, and expects exactly the two codes 102 and 118 to be reported.
 */
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SchemaCheckerTests
	{
		[Fact]
		public void BoundTableWithoutSourceOrKeyIsReported()
		{
			Schema schema = new Schema();
			DbTable table = new DbTable(schema);
			table.Name = "Orders";

			SchemaChecker checker = new SchemaChecker(schema);
			checker.ValidateSchema();

			Assert.Contains(SchemaConstants.ErrorCode102, checker.Codes.ToArray());
			Assert.Contains(SchemaConstants.ErrorCode118, checker.Codes.ToArray());
			Assert.Equal(2, checker.ErrorCount);
		}
	}
}
