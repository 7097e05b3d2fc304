namespace C1.Util
{
	/// <summary>
	/// Represents the method that handles the LongOpInProgress event.
	/// </summary>
	public delegate void LongOpInProgressHandler(object sender, LongOpInProgressArgs e);
}
