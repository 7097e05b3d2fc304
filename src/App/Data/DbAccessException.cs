using System;
using System.Runtime.Serialization;
using C1.Data.SchemaObjects;
namespace App.Data
{	// Comprises all the errors thrown by the client due to failure to get data or update as requested
	// (But note that constraint violation checking is done at the client).
	// This exception is a "bridge" between errors detected locally and the errors that need to be
	// reported to the user. This exception is thrown when the client can't interpret the condition
	// that caused the error.

	/// <summary>
	/// Thrown when an error occurs while filling or writing to the database.
	/// </summary>
	/// <example>
	/// The following code shows how to catch a DbAccessException.
	/// <code>
	/// [Visual Basic]
	/// Try
	/// ... code
	/// Catch e as DbAccessEcception ' Will catch DbAccessException.
	/// ... catching code
	/// End Try
	///	</code>
	/// </example>
[Serializable]
public class DbAccessException : C1DataException
{
		/// <summary>
		/// Empty when no connection was given; it is never null.
		/// </summary>
		private string connectionName = "";
		public DbAccessException(SerializationInfo si, StreamingContext context):base(si, context)
		{}
		
		/// <summary>
		/// The table view goes to the base class as a schema table, which sets IsTableView.
		/// </summary>
		internal DbAccessException(string message, Connection connection, TableView tableView):base(message, tableView)
		{
			if ( connection != null)
			connectionName = connection.Name;
		}
		internal DbAccessException(string message, Connection connection, Table table):base(message,  table)
		{
			if ( connection != null)
			connectionName = connection.Name;
		}
		
		internal DbAccessException(string message, Connection connection):base(message)
		{
			if ( connection != null)
			connectionName = connection.Name;
		}
		internal DbAccessException(string message):base(message)
		{}

		/// <summary>
		/// Keeps the low-level cause as InnerException, with no connection name.
		/// </summary>
		internal DbAccessException(string message, Exception innerException):base(message, innerException)
		{}
		
		#region Properties	
		/// <summary>
		/// Name of the connection in which the error occured (if any).
		/// </summary>
		public string Connection
		{
			get{	return connectionName;}
		}
		#endregion
}
}
