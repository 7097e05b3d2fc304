namespace C1.Data.SchemaObjects
{
	/// <summary>Storage medium of a data cache.</summary>
	public enum CacheStorageEnum
	{
		File = 0,
		Memory
	}
}
