namespace C1.Data.SchemaObjects
{
	/// <summary>Under what conditions a data set definition's data is cached.</summary>
	public enum CacheModeEnum
	{
		InWebForms = 0
	}
}
