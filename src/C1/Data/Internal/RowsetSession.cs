using System;
using System.Collections;
using System.Data;
using App.Data;

namespace C1.Data.Internal
{
	/// <summary>
	/// The rowsets of one data set session: their storage, the action contexts of the threads
	/// that change them, the execution mode and the notifications.
	/// </summary>
	public class RowsetSession
	{
	}
}
