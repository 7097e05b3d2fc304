using System;
using System.Runtime.Serialization;
namespace App.Data
{	// Thrown by or on behalf of the expression parser-evaluator

	/// <summary>
	/// Thrown when an error occurs while attempting to parse or evaluate an expression.
	/// </summary>
	/// <example>
	/// The following example highlights the way to catch an ExpressionException.
	/// <code>
	/// [Visual Basic]
	/// Try
	///		...code...
	/// Catch e as ExpressionException ' Will catch ExpressionException
	///		...catching code...
	/// End Try
	/// </code>
	/// </example>
[Serializable]
public class ExpressionException : C1DataException
{
	/// <summary>
	/// Required by ISerializable for rebuilding the exception from serialized data.
	/// </summary>
	public ExpressionException(SerializationInfo si, StreamingContext context):base(si, context)
	{}
	
	internal ExpressionException(string message, C1DataTable table):base(message, table)
	{}
	
	///<summary>
	///Initializes a new instance of the <see cref="ExpressionException"/> class with the specified error message.
	///</summary>
	///<param name="message">Message describing the error condition.</param>
	internal ExpressionException(string message):base(message)
	{
	}
}


}
