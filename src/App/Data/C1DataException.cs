using System;
using System.Runtime.Serialization;
using C1.Data.SchemaObjects;
namespace App.Data
{	// Base Exception for this namespace.

	/// <summary>
	/// Base class for all exceptions thrown on behalf of C1Data.
	/// </summary>
[Serializable]
public class C1DataException : Exception 
{
		/// <summary>
		/// Empty name and -1 row stand for "unknown"; every constructor leaves these values when
		/// its argument is null.
		/// </summary>
		private string errorTable = "";private bool isTableView;
		private string errorField = "";private int errorRow = -1;
		public C1DataException(SerializationInfo si, StreamingContext context):base(si, context)
		{}
		internal C1DataException(string message, C1DataTable table, DataField field, Exception innerException, C1DataRow row):base(message, innerException)
		{
			if(table != null)
			{
				errorTable = table.SchemaTable.Name;
				// A null table leaves isTableView false, so IsTable reports true even when no
				// table is known.
				isTableView = (table.SchemaTable is C1.Data.SchemaObjects.TableView);
			}
			if(field != null)
				errorField = field.Name;
			if(row != null)
				errorRow =  row.InnerRow.RowIndex2;
		}
		
		internal C1DataException(string message, C1DataTable table, DataField field, Exception innerException):base(message, innerException)
		{
			if(table != null)
			{
				errorTable = table.SchemaTable.Name;
				isTableView = (table.SchemaTable is C1.Data.SchemaObjects.TableView);
			}
			if(field != null)
				errorField = field.Name;
		}

		internal C1DataException(string message, C1DataTable table, DataField field, C1DataRow row):base(message)
		{
			if(table != null)
			{
				errorTable = table.SchemaTable.Name;
				isTableView = (table.SchemaTable is C1.Data.SchemaObjects.TableView);
			}
			if(field != null)
				errorField = field.Name;
			if(row != null)
				errorRow =  row.InnerRow.RowIndex2;
		}

		internal C1DataException(string message, C1DataTable table , DataField field):base(message)
		{
			if(table != null)
			{	
				errorTable = table.SchemaTable.Name;
				isTableView = table.SchemaTable is C1.Data.SchemaObjects.TableView;
			}
			if(field != null)
				errorField = field.Name;
		}

		internal C1DataException(string message, C1DataTable table):base(message)
		{
			if (table != null)
			{
				errorTable = table.SchemaTable.Name;
				isTableView = table.SchemaTable is C1.Data.SchemaObjects.TableView;
			}
		}

		/// <summary>
		/// Main constructor of the <see cref="C1DataException"/> class.
		/// </summary>
		/// <param name="message">Message of the exceptioan.</param>
		/// <param name="baseTable">Table in which the exception occured (if such exists).</param>
		public C1DataException(string message, C1.Data.SchemaObjects.BaseTable baseTable):base(message)
		{
			if (baseTable != null)
			{
				errorTable = baseTable.Name;
				isTableView = (baseTable is C1.Data.SchemaObjects.TableView);
			}
		}

		/// <summary>
		/// Exception on error in program inputs
		/// </summary>
		/// <param name="message">To be displayed to the user</param>
		public C1DataException(string message):base(message)
		{ }
		
		internal C1DataException(string message, Exception innerException):base(message, innerException)
		{ }

		/// <summary>
		/// The message is shown by default; only the showMessage constructor or the setter turns
		/// this off.
		/// </summary>
		protected bool m_showMessage = true;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="message">String describing the error condition.</param>
		/// <param name="showMessage">Boolean value indicating whether the error message should be shown to the end-user or not.</param>
		public C1DataException(string message, bool showMessage):base(message)
		{
			m_showMessage = showMessage;
		}

		#region Properties	
		/// <summary>
		/// Name of the table in which the error occured.
		/// </summary>
		public string ErrorTable
		{
			get{	return errorTable;}
		}

		/// <summary>
		/// Return whether the error occured in the <see cref="Table"/> within <see cref="ErrorTable"/> property.
		/// </summary>
		public bool IsTable
		{
			// This is the negation of IsTableView, so it is also true when no table was recorded.
			get{	return isTableView == false;}
		}

		/// <summary>
		/// Return whether the error occured in the <see cref="TableView"/> within <see cref="ErrorTable"/> property.
		/// </summary>
		public bool IsTableView
		{
			get{	return isTableView;}
		}
		/// <summary>
		/// Name of the field in which the error occured (if any).
		/// </summary>
		public string ErrorField
		{
			get{	return errorField;}
		}
		
		/// <summary>
		/// Position of the row in which the error occured (-1 if unavailable).
		/// </summary>
		public int ErrorRow
		{
			get{	return errorRow;}
		}

		/// <summary>
		/// Gets or sets whether the error message should be shown to the end-user or not.
		/// </summary>
		/// <value>Should be <b>true</b> to show the error message to the end-user. <b>False</b> otherwise.</value>
		public bool ShowMessage
		{
			set
			{
				m_showMessage = value;
			}
			get
			{
				return m_showMessage;
			}
		}
		 #endregion
}
}
