using System;

namespace C1.Util
{
	/// <summary>
	/// The LongOpInProgressArgs type holds the event arguments of the <see cref="LongOpInProgressEvent">LongOpInProgress Event</see>
	/// </summary>
	public class LongOpInProgressArgs : EventArgs
	{
		/// <summary>
		/// Specifies whether the interrogator desires the current operation to be canceled.
		/// </summary>
		/// <remarks>
		/// Note that the request for cancellation is not guaranteed, as some operations
		/// cannot or would not want to stop mid-process.
		/// </remarks>
		public bool CancelIfPossible = false;
	}
}
