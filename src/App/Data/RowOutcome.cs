/*
 * Result of writing one row: the row, whether it succeeded and an error message, with an optional
 * exception in Error.
 */
namespace App.Data {
	internal class RowOutcome {
		internal RowProxy Row;
		internal bool Succeeded;
		internal System.Exception Error;
		internal string ErrorMessage = "";
		internal RowOutcome(RowProxy row, bool succeeded, string errorMessage) {
			Row = row;
			Succeeded = succeeded;
			ErrorMessage = errorMessage;
		}
	}
}
