using System;
using System.Runtime.Serialization;
namespace App.Data
{	// Comprises all the errors thrown by the client due to failure to get data or update as requested
	// (But note that constraint violation checking is done at the client).
	// This exception is a "bridge" between errors detected locally and the errors that need to be
	// reported to the user. This exception is thrown when the client can't interpret the condition
	// that caused the error.

	/// <summary>
	/// Thrown when the data on which a method operates is invalid.
	/// </summary>
[Serializable]
public class InvalidDataOperationException : C1DataException
{
	/// <summary>
	/// Public so the serialization infrastructure can call it.
	/// </summary>
	public InvalidDataOperationException(SerializationInfo si, StreamingContext context):base(si, context)
	{}
	
	/// <summary>
	/// Carries table, field and row, so ErrorRow can locate the offending row.
	/// </summary>
	internal InvalidDataOperationException(string message, C1DataTable table, DataField field, C1DataRow row):base(message, table, field, row)
	{}
	
	internal InvalidDataOperationException(string message, C1DataTable table):base(message, table)
	{}
	
	internal InvalidDataOperationException(string message):base(message)
	{}
}

}
