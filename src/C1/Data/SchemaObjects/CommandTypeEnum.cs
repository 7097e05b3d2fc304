namespace C1.Data.SchemaObjects
{
	/// <summary>How the text of a command is read: as SQL or as the name of a stored procedure.</summary>
	public enum CommandTypeEnum
	{
		Text = 0,
		StoredProcedure
	}
}
