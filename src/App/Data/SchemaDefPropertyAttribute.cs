using System;


namespace App.Data
{
	/// <summary>
	/// Provides a means of collecting schema definition properties.
	/// </summary>
	public class SchemaDefPropertyAttribute : Attribute 
	{
		/// <summary>
		/// Creates an instance of the <see cref="SchemaDefPropertyAttribute"/> class.
		/// </summary>
		public SchemaDefPropertyAttribute() 
		{

		}
	}
}
