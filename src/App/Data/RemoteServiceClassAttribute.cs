using System;


namespace App.Data
{
	/// <summary>
	/// Provides a means of associating templates with a user data class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class RemoteServiceClassAttribute : Attribute 
	{
		/// <summary>
		/// Assembly-level attribute, applied at most once per assembly since AllowMultiple is not
		/// set.
		/// </summary>
		private Type remoteServiceClassValue;

		/// <summary>
		/// Creates an instance of the <see cref="RemoteServiceClassAttribute"/> class.
		/// </summary>
		/// <param name="serviceClass">The type of the remote service class.</param>
		public RemoteServiceClassAttribute(Type serviceClass) 
		{
			// Stored as given; null is not rejected.
			remoteServiceClassValue = serviceClass;
		}

		/// <summary>
		/// Gets the type of the remote service class.
		/// </summary>
		public Type RemoteServiceClass 
		{
			get 
			{
				return remoteServiceClassValue;
			}
		}
	}
}
