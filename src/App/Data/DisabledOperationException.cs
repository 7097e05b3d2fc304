/*
 * Exception for an operation that current settings forbid; it records which operation failed and
 * builds its message from the operation and, when given, the enclosing operation.
 */
using System;
using System.Runtime.Serialization;
namespace App.Data
{	// This exception is thrown in case the program tries to do an operation that has been specified as disabled
	// (eg: deleting a row in an ItemsView specified as RowMask.AllowDelete = false)

[Serializable]
public class DisabledOperationException : C1DataException
{
	/// <summary>
	/// Operation reported by the Operation property; stays None only if no constructor sets it.
	/// </summary>
	private OperationEnum failedOperation = OperationEnum.None;
	private OperationEnum enclosingOperation = OperationEnum.None;
	
	public DisabledOperationException(SerializationInfo si, StreamingContext context):base(si, context)
	{}
	
	internal DisabledOperationException(string message, C1DataTable table, DataField field, C1DataRow row,
		OperationEnum operation, OperationEnum insideOperation) : base(message, table, field, row)
	{
		failedOperation = operation;
		enclosingOperation = insideOperation;
	}
	
	internal DisabledOperationException(string message, C1DataTable table, DataField field, C1DataRow row, OperationEnum operation) : base(message, table, field, row)
	{
		failedOperation = operation;
	}

	internal DisabledOperationException(C1DataTable table, DataField field, C1DataRow row, OperationEnum operation, OperationEnum insideOperation)
		:base(BuildMessage(operation, insideOperation), table, field, row)
	{
		failedOperation = operation;
	}


	internal DisabledOperationException(C1DataTable table, DataField field, OperationEnum operation):base(BuildMessage(operation, OperationEnum.None), table, field)
	{
		failedOperation = operation;
	}

	internal DisabledOperationException(C1DataTable table, OperationEnum operation):base(BuildMessage(operation, OperationEnum.None), table)
	{
		failedOperation = operation;
	}

	private static string BuildMessage(OperationEnum operation, OperationEnum insideOperation)
	{
		// An operation without a case, such as None, leaves the action phrase empty and only a
		// suffix is appended.
		string message = "";
		
		switch(operation)
		{
			case OperationEnum.AddNew:
				message = MessageStrings.AddingNewRowAction;
				break;
			case OperationEnum.Delete:
				message = MessageStrings.DeletingRowsAction;
				break;
			case OperationEnum.Modify:
				message = MessageStrings.ModifyingDataAction;
				break;
			case OperationEnum.Update:
				message = MessageStrings.UpdateAction;
				break;
			case OperationEnum.Fill:
				message = MessageStrings.FetchingDataAction;
				break;
		}
		
		// Delete with no enclosing operation gives DeletingRowsAction followed by
		// NotAllowedWithCurrentSettings.
		if(insideOperation == OperationEnum.None)
		{
			message += MessageStrings.NotAllowedWithCurrentSettings;
		}
		else
		{
			message += MessageStrings.IsNotAllowed;
			
			// Delete inside Initialization gives DeletingRowsAction, IsNotAllowed and
			// InInitializationSuffix; any other enclosing operation adds no suffix after
			// IsNotAllowed.
			switch(insideOperation)
			{
				case OperationEnum.Initialization:
					message += MessageStrings.InInitializationSuffix;
					break;
			}
		}
		return message;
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
