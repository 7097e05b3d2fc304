using System;
using System.Runtime.Serialization;
namespace App.Data
{	// This exception is thrown when an incorrect schema is used 
	// (eg: defining a primary key in a field that is not unique (that is not in a unique index))

	/// <summary>
	/// Thrown when an invalid (or null) schema is provided.
	/// </summary>
	/// <example>
	/// The following code sample illustrates how to catch a SchemaException type exception.
	/// <code>
	/// [Visual Basic]
	/// Try
	///		...code...
	/// Catch se as SchemaException
	///		...catching code...
	/// End Try
	/// </code>
	/// </example>
[Serializable]
public class SchemaException : C1DataException
{
	private string errorObjectName = "";
	private string errorObjectTypeName = "";

	public SchemaException(SerializationInfo si, StreamingContext context):base(si, context)
	{}
	
	internal SchemaException(string message, string objectName, Type objectType):base(message)
	{
		errorObjectName = objectName;
		// A null type leaves the type name empty rather than throwing.
		if(objectType != null)
		{
			// The full name includes the namespace, which distinguishes types that share a short
			// name.
			errorObjectTypeName = objectType.FullName; 
		}
	}


	#region Properties	

	/// <summary>
	/// Name of object that was wrong.
	/// </summary>	
	public string ObjectName
	{
		get{	return errorObjectName;}
	}

	/// <summary>
	/// Name of Type of object that was wrong.
	/// </summary>
	public string ObjectTypeName
	{
		get{	return errorObjectTypeName;}
	}

	#endregion
}

}
