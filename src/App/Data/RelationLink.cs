using System;
using System.Collections;
using C1.Data.SchemaObjects;
using C1.Data.Internal;

namespace App.Data
{
	/// <summary>The rows of a many-to-many relation table that a data set session holds.</summary>
	internal class RelationLink
	{
	}

	/// <summary>One row of a relation table.</summary>
	internal class RelationRow
	{
	}
}
