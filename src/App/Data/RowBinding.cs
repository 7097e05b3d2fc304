using System;

namespace App.Data
{
	/// <summary>The binding of a row object to its storage row.</summary>
	internal class RowBinding
	{
	}
}
