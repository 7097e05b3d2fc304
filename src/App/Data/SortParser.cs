using System;

namespace App.Data
{
	/// <summary>Scans names and spaces in sort and expression strings.</summary>
	internal class SortParser
	{
	}
}
