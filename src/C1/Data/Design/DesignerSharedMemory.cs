/*
 * Passes a component name, schema text and a shared state value between processes through named
 * Win32 file mappings that live in the paging file. One side calls CreateMappings to publish a
 * component name together with its schema, and keeps both mappings alive until CloseMappings. The
 * other side reads them with ReadComponentAndSchema, sends text back with WriteSchemaFromDesigner,
 * and that text is read with ReadSchemaFromDesigner. Both sides coordinate through SetState and
 * GetState, which share one int. Every reader must open a length-bearing mapping first, because
 * the schema text is read by character count.
 */
using System;
using System.Runtime.InteropServices;

namespace C1.Data.Design 
{
    /// <summary>
    /// Only CreateMappings and CloseMappings use instance state; every other member is static and
    /// opens its mapping by name on each call.
    /// </summary>
    internal class DesignerSharedMemory
    {
	    /// <summary>
	    /// These numeric values are what crosses the process boundary as an int, so both processes
	    /// depend on them staying unchanged.
	    /// </summary>
	    internal enum SharedState
	    {
		    None = 0,
		    Loading = 1,
		    NotFound = 2,
		    Ready = 3,
		    Idle = 4,
		    SchemaChanged = 5,
		    Exiting = 6,
		    ExitingWithoutAsk = 7
	    }

	    internal const uint AllocationGranularity = 0x10000;
	    /// <summary>
	    /// Each key is a system-wide mapping name, and the processes find each other only by using
	    /// identical strings.
	    /// </summary>
	    internal const string SchemaFromComponentKey = "C1DataSchemaDefDesignerSchemaFromComponent";
	    internal const string ComponentNameKey = "C1DataSchemaDefDesignerComponentName";
	    internal const string StateKey = "C1DataSchemaDefDesignerState";
	    internal const string SchemaFromDesignerKey = "C1DataSchemaDefDesignerSchemaFromDesigner";
	    internal const string SchemaFromDesignerLengthKey = "C1DataSchemaDefDesignerSchemaFromDesignerLength";

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern IntPtr CreateFileMappingW(uint hFile, uint dwAccess, uint flProtect, uint dwMaximumSizeHigh,
		    uint dwMaximumSizeLow, IntPtr lpName);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern IntPtr OpenFileMappingW(uint dwAccess, int bInheritHandle, IntPtr lpName);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern IntPtr MapViewOfFile(IntPtr hMapping, uint access, uint dwOffsetHigh, uint dwOffsetLow,
		    uint dwMapLength);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern Int32 UnmapViewOfFile(IntPtr pMapView);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern Int32 CloseHandle(IntPtr hFile);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern IntPtr lstrcpynW(IntPtr lpString1, IntPtr lpString2, Int32 iMaxLength);

	    [DllImport("Kernel32.dll", CharSet=CharSet.Unicode)]
	    private static extern uint GetLastError();

	    /// <summary>
	    /// Handles held here keep the two published mappings alive from CreateMappings until
	    /// CloseMappings.
	    /// </summary>
	    private IntPtr schemaMapping = IntPtr.Zero;
	    private IntPtr nameMapping = IntPtr.Zero;

	    internal DesignerSharedMemory() 
	    {
	    }

	    internal static bool ComponentNameExists() 
	    {
		    // A BSTR pointer addresses null-terminated UTF-16 text, which is the form the
		    // wide-character API expects for the name. It is freed right after the call.
		    IntPtr pBuildMsg = Marshal.StringToBSTR(ComponentNameKey);
		    // The handle is opened only to test for existence and is closed at once. A true result
		    // means some process still holds the name mapping.
		    IntPtr hMapping = OpenFileMappingW(0x0004 /*FILE_MAP_READ*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    if (hMapping != IntPtr.Zero)
		    {
			    CloseHandle(hMapping);
			    return true;
		    }
		    return false;
	    }

	    internal static void SetState(SharedState state) 
	    {
		    IntPtr pBuildMsg = Marshal.StringToBSTR(StateKey);
		    // unchecked((uint)-1) is INVALID_HANDLE_VALUE, so the mapping is backed by the paging
		    // file. If a mapping with this name already exists, it is opened instead, so repeated
		    // calls overwrite the same 64-byte block.
		    IntPtr hMapping = CreateFileMappingW(unchecked((uint)-1), 0, 0x0004 /*PAGE_READWRITE*/, 0, 0x40, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    IntPtr pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    int[] temp0 = new int[1]{(int)state};
		    // The state is stored as one int at offset 0, which is where GetState reads it.
		    Marshal.Copy(temp0, 0, pMapping, 1);
		    UnmapViewOfFile(pMapping);
	    }

	    internal static SharedState GetState() 
	    {
		    IntPtr pBuildMsg = Marshal.StringToBSTR(StateKey);
		    IntPtr hMapping = OpenFileMappingW(0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    // A missing mapping means that no process has set a state, or that every handle to it
		    // has been closed.
		    if (hMapping == IntPtr.Zero)
		    {
			    // no schema defs?
			    return SharedState.NotFound;
		    }
		    IntPtr pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    int[] temp0 = new int[1];
		    Marshal.Copy(pMapping, temp0, 0, 1);
		    UnmapViewOfFile(pMapping);
            CloseHandle(hMapping);
		    return (SharedState)temp0[0];
	    }

	    /// <summary>
	    /// The name mapping is read first because its text carries the schema length. When that
	    /// length is missing or zero, designerSchemaFromComponent stays null.
	    /// </summary>
	    internal static void ReadComponentAndSchema(ref string designerComponentName, ref string designerSchemaFromComponent) 
	    {

		    designerComponentName = "";
		    designerSchemaFromComponent = null;

		    int schemaFromComponentLength = 0;

		    IntPtr pBuildMsg;

		    pBuildMsg = Marshal.StringToBSTR(ComponentNameKey);
		    IntPtr hMapping = OpenFileMappingW(0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    if (hMapping != IntPtr.Zero)
		    {
			    IntPtr pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
			    if (pMapping != IntPtr.Zero)
			    {
				    string temp0 = Marshal.PtrToStringUni(pMapping);
				    // The text has the form "name/length". For example, "schemaDef1/1234" yields
				    // the name and a schema of 1234 characters.
				    string[] temp1 = temp0.Split(new char[] {'/'});
				    if (temp1.Length >= 1)
				    {
					    designerComponentName = temp1[0];
				    }
				    if (temp1.Length >= 2)
				    {
					    schemaFromComponentLength = Convert.ToInt32(temp1[1]);
				    }
				    UnmapViewOfFile(pMapping);
			    }
                CloseHandle(hMapping);
		    }

		    if (schemaFromComponentLength == 0)
		    {
			    return;
		    }

		    pBuildMsg = Marshal.StringToBSTR(SchemaFromComponentKey);
		    hMapping = OpenFileMappingW(0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    if (hMapping != IntPtr.Zero)
		    {
			    IntPtr pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
			    if (pMapping != IntPtr.Zero)
			    {
				    // Reads exactly the published number of UTF-16 characters rather than stopping
				    // at a terminator.
				    designerSchemaFromComponent = Marshal.PtrToStringUni(pMapping, schemaFromComponentLength);

				    UnmapViewOfFile(pMapping);
			    }
                CloseHandle(hMapping);
		    }
	    }

	    internal static void WriteSchemaFromDesigner(string designerSchemaFromDesigner) 
	    {
		    IntPtr pStringToSend;
		    IntPtr hMapping;
		    IntPtr pMapping;
		    IntPtr pBuildMsg;
            uint length;

		    // The byte size of the text plus its terminator is rounded up past the next multiple
		    // of 0x10000. For example, 100 characters give 202 bytes, which round to 65536. 32767
		    // characters give exactly 65536 bytes, which still move on to 131072.
		    length = (uint)(2*(designerSchemaFromDesigner.Length+1));
		    length = (length/0x10000)*0x10000 + 0x10000;
		    // The rounded size is part of the mapping name, so a reader can rebuild the name from
		    // the character count alone.
		    pBuildMsg = Marshal.StringToBSTR(SchemaFromDesignerKey + length.ToString());
		    hMapping = CreateFileMappingW(unchecked((uint)-1), 0, 0x0004 /*PAGE_READWRITE*/, 0, length, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    pStringToSend = Marshal.StringToBSTR(designerSchemaFromDesigner);

		    // Copies the characters together with the terminating null.
		    lstrcpynW(pMapping, pStringToSend, designerSchemaFromDesigner.Length + 1);

		    Marshal.FreeBSTR(pStringToSend);

		    UnmapViewOfFile(pMapping);

		    // The length is written after the text. Readers fetch it first and treat a missing
		    // mapping or a zero as no text.
		    pBuildMsg = Marshal.StringToBSTR(SchemaFromDesignerLengthKey);
		    hMapping = CreateFileMappingW(unchecked((uint)-1), 0, 0x0004 /*PAGE_READWRITE*/, 0, 0x40, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    int[] temp0 = new int[1]{designerSchemaFromDesigner.Length};
		    Marshal.Copy(temp0, 0, pMapping, 1);
		    UnmapViewOfFile(pMapping);
	    }

	    internal static string ReadSchemaFromDesigner() 
	    {
		    string designerSchemaFromDesigner = "";

		    IntPtr pMapping;

		    int schemaFromDesignerLength = 0;

		    IntPtr pBuildMsg;
		    pBuildMsg = Marshal.StringToBSTR(SchemaFromDesignerLengthKey);
		    IntPtr hMapping = OpenFileMappingW(0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    if (hMapping != IntPtr.Zero)
		    {
			    pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
			    if (pMapping != IntPtr.Zero)
			    {
				    int[] temp1 = new int[1];
				    Marshal.Copy(pMapping, temp1, 0, 1);
				    schemaFromDesignerLength = temp1[0];
				    UnmapViewOfFile(pMapping);
			    }
                CloseHandle(hMapping);
		    }

		    if (schemaFromDesignerLength == 0)
		    {
			    return designerSchemaFromDesigner;
		    }
		    uint length;

		    // This must repeat the rounding in WriteSchemaFromDesigner exactly; otherwise the
		    // named mapping is not found and "" is returned.
		    length = (uint)(2*(schemaFromDesignerLength+1));
		    length = (length/0x10000)*0x10000 + 0x10000;

		    pBuildMsg = Marshal.StringToBSTR(SchemaFromDesignerKey + length.ToString());
		    hMapping = OpenFileMappingW(0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    if (hMapping != IntPtr.Zero)
		    {
			    pMapping = MapViewOfFile(hMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
			    if (pMapping != IntPtr.Zero)
			    {
				    designerSchemaFromDesigner = Marshal.PtrToStringUni(pMapping, schemaFromDesignerLength);
				    UnmapViewOfFile(pMapping);
			    }
                CloseHandle(hMapping);
		    }

		    return designerSchemaFromDesigner;
	    }

	    /// <summary>
	    /// Returns false and creates nothing when any process already holds the name mapping, so
	    /// there is at most one publisher at a time. A null schema is published as empty with
	    /// length 0.
	    /// </summary>
	    internal bool CreateMappings(string designerComponentName, string designerSchemaFromComponent) 
	    {
		    if (designerSchemaFromComponent == null)
		    {
			    designerSchemaFromComponent = "";
		    }

		    if (ComponentNameExists()) 
		    {
			    return false;
		    }

		    IntPtr pStringToSend;
		    IntPtr pMapping;
		    IntPtr pBuildMsg;

		    pBuildMsg = Marshal.StringToBSTR(SchemaFromComponentKey);
		    // The size is exactly the UTF-16 schema plus its terminator.
		    schemaMapping = CreateFileMappingW(unchecked((uint)-1), 0, 0x0004 /*PAGE_READWRITE*/, 0,
			    (uint)(2*(designerSchemaFromComponent.Length+1)), pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    pMapping = MapViewOfFile(schemaMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    pStringToSend = Marshal.StringToBSTR(designerSchemaFromComponent);

		    lstrcpynW(pMapping, pStringToSend, designerSchemaFromComponent.Length + 1);

		    Marshal.FreeBSTR(pStringToSend);

		    UnmapViewOfFile(pMapping);

		    pBuildMsg = Marshal.StringToBSTR(ComponentNameKey);
		    // The 64 extra characters leave room after the name for the "/", the decimal length
		    // and the terminator.
		    nameMapping = CreateFileMappingW(unchecked((uint)-1), 0, 0x0004 /*PAGE_READWRITE*/, 0, (uint)(2*(designerComponentName.Length + 64)), pBuildMsg);
		    Marshal.FreeBSTR(pBuildMsg);
		    pMapping = MapViewOfFile(nameMapping, 0xf001f /*FILE_MAP_ALL_ACCESS*/, 0, 0, 0);
		    String temp0 = designerComponentName + "/" + designerSchemaFromComponent.Length.ToString();

		    pStringToSend = Marshal.StringToBSTR(temp0);

		    lstrcpynW(pMapping, pStringToSend, temp0.Length + 1);

		    Marshal.FreeBSTR(pStringToSend);

		    UnmapViewOfFile(pMapping);

		    return true;
	    }

	    /// <summary>
	    /// Zeroing the fields keeps a second call from closing the same handle again. Once no
	    /// process holds these handles, the named objects disappear and ComponentNameExists returns
	    /// false.
	    /// </summary>
	    internal void CloseMappings() 
	    {
		    if (schemaMapping != IntPtr.Zero)
		    {
			    CloseHandle(schemaMapping);
		    }
		    schemaMapping = IntPtr.Zero;
		    if (nameMapping != IntPtr.Zero)
		    {
			    CloseHandle(nameMapping);
		    }
		    nameMapping = IntPtr.Zero;
	    }
    }
}
