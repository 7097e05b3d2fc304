namespace C1.Data.Design
{
	/// <summary>The OLE DB column flags (DBCOLUMNFLAGS) that the schema import reads.</summary>
	internal enum DBCOLUMNFLAGSENUM
	{
		DBCOLUMNFLAGS_WRITE = 0x4,
		DBCOLUMNFLAGS_WRITEUNKNOWN = 0x8,
		DBCOLUMNFLAGS_ISROWID = 0x100,
		DBCOLUMNFLAGS_ISROWVER = 0x200
	}
}
