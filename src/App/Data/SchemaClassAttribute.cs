using System;


namespace App.Data
{
	/// <summary>
	/// Provides a means of associating templates with a user data class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class SchemaClassAttribute : Attribute 
	{
		/// <summary>
		/// Assembly-level attribute, applied at most once per assembly since AllowMultiple is not
		/// set.
		/// </summary>
		private Type schemaClassValue;

		/// <summary>
		/// Creates an instance of the <see cref="SchemaClassAttribute"/> class.
		/// </summary>
		/// <param name="schemaClass">The class to be associated with the User Data class.</param>
		public SchemaClassAttribute(Type schemaClass) 
		{
			// Stored as given; null is not rejected.
			schemaClassValue = schemaClass;
		}

		/// <summary>
		/// Gets the class type of the schema class.
		/// </summary>
		public Type SchemaClass 
		{
			get 
			{
				return schemaClassValue;
			}
		}
	}
}
