/*
 * DataRelation that keeps the SimpleRelation it was built from and exposes it through
 * SchemaRelation; the relation name, columns and constraint flag go to the base class unchanged.
 */
using System.Data;

namespace App.Data
{
	internal class SchemaRelationLink : System.Data.DataRelation
	{
		internal SchemaRelationLink(C1.Data.SchemaObjects.SimpleRelation rel, string relationName, System.Data.DataColumn[] parentColumns, System.Data.DataColumn[] childColumn, bool createConstraints) : base(relationName, parentColumns, childColumn, createConstraints)
		{
			schemaRelation = rel;
		}
		internal C1.Data.SchemaObjects.SimpleRelation SchemaRelation
		{
			get
			{
				return schemaRelation;
			}
		}
		private C1.Data.SchemaObjects.SimpleRelation schemaRelation;
	}
}
