using System;
using System.Collections;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
	/// <summary>The rows of a many-to-many relation table that a data set session holds.</summary>
	internal class RelationLink
	{
		/// <summary>The link of a schema relation in the session; null when the relation has none.</summary>
		internal static RelationLink FindForRelation(DiagramSession session, Relation relation)
		{
			throw new NotImplementedException();
		}

		/// <summary>The rows of the relation table, as <see cref="RelationRow"/> objects.</summary>
		internal IEnumerable RelationRows
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The rowset whose storage holds the rows of the relation table.</summary>
		internal BaseRowset OwnerRowset
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The table whose writer checks its rows against this link.</summary>
		internal DbTable dbv
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The table fields of the relation; a writer asks for the link of a field here.</summary>
		internal IList Fields
		{
			get { throw new NotImplementedException(); }
		}

		/// <summary>The relation row that a row refers to; null when there is none.</summary>
		internal RelationRow FindRow(RowProxy row)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>One row of a relation table.</summary>
	internal class RelationRow
	{
		internal bool IsUnmodified
		{
			get { throw new NotImplementedException(); }
		}

		internal RowProxy Row
		{
			get { throw new NotImplementedException(); }
		}
	}
}
