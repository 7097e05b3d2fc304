using System;


namespace App.Data
{
	/// <summary>
	/// Provides a means of associating User Data classes with a schema.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, Inherited=false, AllowMultiple=true)]
	public class DataClassAttribute : Attribute 
	{
		private Type dataClassValue;

		/// <summary>
		/// Creates an instance of the <see cref="DataClassAttribute"/> class.
		/// </summary>
		/// <param name="dataClass">The class to be associated with the User Data class.</param>
		public DataClassAttribute(Type dataClass) 
		{
			// Stored as given; several instances may be applied to one assembly, one per data
			// class.
			dataClassValue = dataClass;
		}

		/// <summary>
		/// Gets the type of the data class.
		/// </summary>
		public Type DataClass 
		{
			get 
			{
				return dataClassValue;
			}
		}


	}
}
