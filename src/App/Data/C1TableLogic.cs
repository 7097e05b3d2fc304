using System;
using System.ComponentModel;

namespace App.Data
{
	/// <summary>Business logic component of one table of the schema.</summary>
	public class C1TableLogic : BaseLogic
	{
	}
}
