/*
 * Abstract Table subclass and base of DbTable that adds no members; each constructor only forwards
 * to the matching Table constructor.
 */
namespace C1.Data.SchemaObjects
{
	using App.Data;
	
	public abstract class SimpleTable : Table
	{
		protected SimpleTable(Schema schema, C1DataRow userObjPrototype) : base(schema, userObjPrototype)
		{
		}

		protected SimpleTable(Schema schema) : base(schema)
		{
		}

		protected SimpleTable()
		{
		}

	}
}
