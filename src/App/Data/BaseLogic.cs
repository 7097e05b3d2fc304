using System;
using System.ComponentModel;

namespace App.Data
{
	/// <summary>
	/// Base of the business logic components (C1DataSetLogic, C1TableLogic) that a schema
	/// component holds.
	/// </summary>
	public abstract class BaseLogic : Component
	{
		internal virtual string GetDataSetName()
		{
			throw new NotImplementedException();
		}
	}
}
