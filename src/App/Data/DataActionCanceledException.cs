using System;
using System.Runtime.Serialization;
namespace App.Data
{	// This exception is thrown when the user cancels an operation through one of the events.
	// The expectation of programmers when receiving this exception is
	//	a) that they can safely ignore it (return now from the error-filtering function)
	//  b) that the condition that caused the operation to be aborted has been resolved and 
	//	 it is ok to retry the operation.
	// In those cases, the invocation stack can often be unwound safely back to the initiation point
	// of the operation.

[Serializable]
public class DataActionCanceledException : C1DataException
{
	/// <summary>
	/// The serialization constructor must be public so the runtime can rebuild the exception.
	/// </summary>
	public DataActionCanceledException(SerializationInfo si, StreamingContext context):base(si, context){}
	
	internal DataActionCanceledException() : base(MessageStrings.ActionCanceledByEvent)
	{}

	internal static DataActionCanceledException Wrap(C1DataTable table, DataField field, Exception inner)
	{
		string message = MessageStrings.ActionCanceledByEvent;
		
		// The inner message is used only when it is non-empty; otherwise the standard cancel
		// message applies.
		if(inner != null && inner.Message != null && inner.Message != "")
		{
			message = inner.Message;
		}
		
		DataActionCanceledException dace =  new DataActionCanceledException(message, table, field, inner);
		
		if(inner != null)
		{
			C1DataException c1inner = inner as C1DataException;
			if(c1inner != null)
			{
				// The wrapper keeps the inner exception's ShowMessage flag, so a quiet cancel
				// stays quiet after wrapping.
				dace.ShowMessage = c1inner.ShowMessage;
			}
		}
		
		return dace;
	}

	internal DataActionCanceledException(string message, C1DataTable table, DataField field, Exception inner):base(message, table, field, inner)
	{}
}
}
