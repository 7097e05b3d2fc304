using System;
using System.Collections;

namespace App.Data
{
	/// <summary>The rows of a <see cref="C1DataTable"/>.</summary>
	public class C1DataRowCollection
	{
	}
}
