using System;
using System.Runtime.Serialization;
namespace App.Data
{	// This exception is thrown in case the operation is possible but for some reason failed
	// (eg: deleting a row in an ItemsView specified as RowMask.AllowDelete = true)

	/// <summary>
	/// Thrown if an operation fails.
	/// </summary>
	/// <example>
	/// The following code samples illustrates how to catch an OperationFailureException.
	/// <code>
	/// [Visual Basic]
	/// Try
	///		...code...
	/// Catch exp as OperationFailedException ' Will catch OperationFailedException
	///		...catching code...
	/// End Try
	/// </code>
	/// </example>
[Serializable]
public class OperationFailureException : C1DataException
{
	/// <summary>
	/// Stays None after deserialization, because the field is not written to the serialized data.
	/// </summary>
	private OperationEnum failedOperation = OperationEnum.None;
	public OperationFailureException(SerializationInfo si, StreamingContext context):base(si, context)
	{}
	
	internal OperationFailureException(string message, C1DataTable table, DataField field, C1DataRow row, OperationEnum operation) : base(message, table, field, row)
	{
		failedOperation = operation;
	}

	internal OperationFailureException(string message, OperationEnum operation):base(message)
	{
		failedOperation = operation;
	}

	/// <summary>
	/// Keeps the table, field, row and inner exception, so a caller can locate the failure and see
	/// its cause.
	/// </summary>
	internal OperationFailureException(string message, C1DataTable table, DataField field , Exception innerException, C1DataRow row, OperationEnum operation) : base(message, table, field, innerException, row)
	{
		failedOperation = operation;
		
	}

	internal OperationFailureException(string message, Exception innerException, OperationEnum operation) : base(message, innerException)
	{
		failedOperation = operation;
	}

	#region Properties	

	/// <summary>
	/// Operation owning the throw of the exception.
	/// </summary>
	public OperationEnum Operation
	{
		get{	return failedOperation;}
	}
	#endregion
}

}
