/*
 * Keeps two shared lookup tables between CLR types and OleDbType values, filled once by the static
 * constructor: one keyed by System.Type and one keyed by OleDbType. Each row stores the key, a
 * display name, the matching CLR type and the matching OleDbType. The index, name and conversion
 * queries scan a table linearly and stop at the first equal key. The static conversion methods
 * search the two tables and fall back to OleDbType.Variant or typeof(object), while
 * StdTypeToDbType switches on the TypeCode and never uses the tables.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.ComponentModel;
using App.Data;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Map of .NET types to OleDB types.
	/// </summary>
	public class FieldTypes
	{
		/// <summary>
		/// Keys are System.Type objects and names are Type.Name values; for example, the int row is
		/// named "Int32" and the byte[] row "Byte[]".
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public static FieldTypes DotNetFieldTypes = 
			new FieldTypes();
		/// <summary>
		/// Keys are boxed OleDbType values and names are the enum member names, such as "VarWChar".
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public static FieldTypes OleDbFieldTypes = 
			new FieldTypes();

		/// <summary>
		/// Both instances already exist when this body runs, because static field initializers run
		/// first. No key appears twice in either table, so a lookup by key has at most one match.
		/// </summary>
		static FieldTypes()
		{
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(bool), typeof(bool).Name, 
				typeof(bool), OleDbType.Boolean));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(byte), typeof(byte).Name, 
				typeof(byte), OleDbType.UnsignedTinyInt));
			// char gets OleDbType.UnsignedInt, the same value as uint below, so converting it back
			// with OleDbTypeToStdType gives uint, not char.
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(char), typeof(char).Name, 
				typeof(char), OleDbType.UnsignedInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(DateTime), typeof(DateTime).Name, 
				typeof(DateTime), OleDbType.Date));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(decimal), typeof(decimal).Name, 
				typeof(decimal), OleDbType.Decimal));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(double), typeof(double).Name, 
				typeof(double), OleDbType.Double));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(short), typeof(short).Name, 
				typeof(short), OleDbType.SmallInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(int), typeof(int).Name, 
				typeof(int), OleDbType.Integer));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(long), typeof(long).Name, 
				typeof(long), OleDbType.BigInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(sbyte), typeof(sbyte).Name, 
				typeof(sbyte), OleDbType.TinyInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(float), typeof(float).Name, 
				typeof(float), OleDbType.Single));
			// string maps to BSTR. The other string-typed OleDb rows (Char, VarChar, WChar and the
			// rest) are used only when converting from OleDbType to a CLR type.
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(string), typeof(string).Name, 
				typeof(string), OleDbType.BSTR));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(TimeSpan), typeof(TimeSpan).Name, 
				typeof(TimeSpan), OleDbType.DBTime));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(ushort), typeof(ushort).Name, 
				typeof(ushort), OleDbType.UnsignedSmallInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(uint), typeof(uint).Name, 
				typeof(uint), OleDbType.UnsignedInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(ulong), typeof(ulong).Name, 
				typeof(ulong), OleDbType.UnsignedBigInt));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(byte[]), typeof(byte[]).Name, 
				typeof(byte[]), OleDbType.Binary));
			DotNetFieldTypes.fields.Add(new FieldTypeInfo(typeof(Guid), typeof(Guid).Name, 
				typeof(Guid), OleDbType.Guid));

			// Several OleDb types share one CLR type. For example, Date, DBDate, DBTimeStamp and
			// Filetime all give DateTime, while StdTypeToOleDbType turns DateTime back into Date
			// only.
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.BigInt, OleDbType.BigInt.ToString(), 
				typeof(long), OleDbType.BigInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Binary, OleDbType.Binary.ToString(), 
				typeof(byte[]), OleDbType.Binary));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Boolean, OleDbType.Boolean.ToString(), 
				typeof(bool), OleDbType.Boolean));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.BSTR, OleDbType.BSTR.ToString(), 
				typeof(string), OleDbType.BSTR));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Char, OleDbType.Char.ToString(), 
				typeof(string), OleDbType.Char));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Currency, OleDbType.Currency.ToString(), 
				typeof(decimal), OleDbType.Currency));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Date, OleDbType.Date.ToString(), 
				typeof(DateTime), OleDbType.Date));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.DBDate, OleDbType.DBDate.ToString(), 
				typeof(DateTime), OleDbType.DBDate));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.DBTime, OleDbType.DBTime.ToString(), 
				typeof(TimeSpan), OleDbType.DBTime));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.DBTimeStamp, OleDbType.DBTimeStamp.ToString(), 
				typeof(DateTime), OleDbType.DBTimeStamp));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Decimal, OleDbType.Decimal.ToString(), 
				typeof(decimal), OleDbType.Decimal));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Double, OleDbType.Double.ToString(), 
				typeof(double), OleDbType.Double));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Filetime, OleDbType.Filetime.ToString(), 
				typeof(DateTime), OleDbType.Filetime));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Guid, OleDbType.Guid.ToString(), 
				typeof(Guid), OleDbType.Guid));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Integer, OleDbType.Integer.ToString(), 
				typeof(int), OleDbType.Integer));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.LongVarBinary, OleDbType.LongVarBinary.ToString(), 
				typeof(byte[]), OleDbType.LongVarBinary));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.LongVarChar, OleDbType.LongVarChar.ToString(), 
				typeof(string), OleDbType.LongVarChar));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.LongVarWChar, OleDbType.LongVarWChar.ToString(), 
				typeof(string), OleDbType.LongVarWChar));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Numeric, OleDbType.Numeric.ToString(), 
				typeof(decimal), OleDbType.Numeric));
			// PropVariant and Variant are the only rows that map to object.
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.PropVariant, OleDbType.PropVariant.ToString(), 
				typeof(object), OleDbType.PropVariant));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Single, OleDbType.Single.ToString(), 
				typeof(float), OleDbType.Single));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.SmallInt, OleDbType.SmallInt.ToString(), 
				typeof(short), OleDbType.SmallInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.TinyInt, OleDbType.TinyInt.ToString(), 
				typeof(sbyte), OleDbType.TinyInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.UnsignedBigInt, OleDbType.UnsignedBigInt.ToString(), 
				typeof(ulong), OleDbType.UnsignedBigInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.UnsignedInt, OleDbType.UnsignedInt.ToString(), 
				typeof(uint), OleDbType.UnsignedInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.UnsignedSmallInt, OleDbType.UnsignedSmallInt.ToString(), 
				typeof(ushort), OleDbType.UnsignedSmallInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.UnsignedTinyInt, OleDbType.UnsignedTinyInt.ToString(), 
				typeof(byte), OleDbType.UnsignedTinyInt));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.VarBinary, OleDbType.VarBinary.ToString(), 
				typeof(byte[]), OleDbType.VarBinary));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.VarChar, OleDbType.VarChar.ToString(), 
				typeof(string), OleDbType.VarChar));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.Variant, OleDbType.Variant.ToString(), 
				typeof(object), OleDbType.Variant));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.VarNumeric, OleDbType.VarNumeric.ToString(), 
				typeof(decimal), OleDbType.VarNumeric));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.VarWChar, OleDbType.VarWChar.ToString(), 
				typeof(string), OleDbType.VarWChar));
			OleDbFieldTypes.fields.Add(new FieldTypeInfo(OleDbType.WChar, OleDbType.WChar.ToString(), 
				typeof(string), OleDbType.WChar));
		}

		/// <summary>
		/// Returns index of the specified type
		/// </summary>
		/// <param name="type">An object representing the type</param>
		/// <returns>Index of specfied type, or -1 if not found</returns>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public int GetIndexOf(object type) 
		{ 
			// The stored key's Equals decides the match. A boxed OleDbType equals only another
			// OleDbType, so passing its int value, or null, finds nothing and returns -1.
			for(int i = 0; i < Count; i++)
			{
				if(this[i].TypeKey.Equals(type))
					return i;
			}
			return -1; 
		}

		internal int GetIndexOfTypeName(string name) 
		{ 
			for(int i = 0; i < Count; i++)
			{
				// String.Equals here is ordinal and case-sensitive, so "int32" does not find
				// "Int32"; a null name returns -1.
				if(this[i].TypeName.Equals(name))
					return i;
			}
			return -1; 
		}

		internal object GetTypeAt(int index) 
		{
			// The index is not range-checked here; an index outside 0..Count-1 throws
			// ArgumentOutOfRangeException from the ArrayList.
			return this[index].TypeKey;
		}

		/// <summary>
		/// Returns type name of the specified index
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public string GetTypeNameAt(int index) { return this[index].TypeName; }

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public int Count { get { return fields.Count; } }

		internal object GetTypeByName(string name)
		{
			int ndx = GetIndexOfTypeName(name);

			// An unknown name gives typeof(object) rather than null. A match in OleDbFieldTypes
			// returns a boxed OleDbType, not a Type, so what the caller receives depends on the
			// table and on whether the name was found.
			if(ndx == -1)
				return typeof(object);

			return this[ndx].TypeKey;
		}

		internal string GetTypeNameFor(object type)
		{
			int ndx = GetIndexOf(type);

			if(ndx > -1)
				return this[ndx].TypeName;

			// Unknown types get the shared MessageStrings.NotSpecified text instead of null.
			return MessageStrings.NotSpecified;
		}

		internal Type GetStdTypeFor(object type)
		{
			int ndx = GetIndexOf(type);

			// Unlike GetTypeByName, a miss here returns null.
			if(ndx == -1)
				return null;

			return this[ndx].StdType;
		}

		/// <summary>
		/// Convert a .NET type to a OleDB type(as described on MSDN).
		/// </summary>
		/// <param name="stdType">a .NET type</param>
		/// <returns>correct OleDB type if found, otherwise object type</returns>
		public static OleDbType StdTypeToOleDbType(Type stdType)
		{			
			// Always scans the static .NET table. For example, typeof(long) matches the BigInt
			// row, while typeof(object), an enum type or null finds no key and falls through to
			// Variant.
			for(int i = 0; i < DotNetFieldTypes.Count; i++)
			{
				if(DotNetFieldTypes[i].TypeKey.Equals(stdType))
					return DotNetFieldTypes[i].OleDbFieldType;
			}
			return OleDbType.Variant;
		}

		/// <summary>
		/// Convert a OleDB type to a .NET type(as described on MSDN).
		/// </summary>
		/// <param name="oledbType">a OleDB type</param>
		/// <returns>correct .NET type representation(if found), otherwise <b>object</b> type
		/// will be returned.
		/// </returns>
		public static Type OleDbTypeToStdType(OleDbType oledbType)
		{			
			// For example, OleDbType.Numeric returns typeof(decimal), while an OleDbType not in
			// the table, such as IUnknown, returns typeof(object).
			for(int i = 0; i < OleDbFieldTypes.Count; i++)
			{
				if(OleDbFieldTypes[i].TypeKey.Equals(oledbType))
					return OleDbFieldTypes[i].StdType;
			}
			return typeof(object);
		}

		/// <summary>
		/// Converts .NET type to corresponding DbType.
		/// </summary>
		/// <param name="stdType">A .NET Type to convert to a DbType.</param>
		/// <returns></returns>
		public static System.Data.DbType StdTypeToDbType(Type stdType)
		{
			// Type.GetTypeCode classifies an enum type by its underlying integer type, so an
			// int-based enum gives Int32. A null type gives TypeCode.Empty and reaches the default
			// branch.
			switch(System.Type.GetTypeCode(stdType))
			{
				case System.TypeCode.Boolean:
					return DbType.Boolean;
				case System.TypeCode.SByte:
					return DbType.SByte;
				case System.TypeCode.Byte:
					return DbType.Byte;
				// char has no DbType of its own here and is treated as a 16-bit unsigned value.
				case System.TypeCode.Char:
					return DbType.UInt16;
				case System.TypeCode.DateTime:
					return DbType.DateTime;
				case System.TypeCode.Decimal:
					return DbType.Decimal;
				case System.TypeCode.Double:
					return DbType.Double;
				case System.TypeCode.UInt16:
					return DbType.UInt16;
				case System.TypeCode.Int16:
					return DbType.Int16;
				case System.TypeCode.UInt32:
					return DbType.UInt32;
				case System.TypeCode.Int32:
					return DbType.Int32;
				case System.TypeCode.UInt64:
					return DbType.UInt64;
				case System.TypeCode.Int64:
					return DbType.Int64;
				case System.TypeCode.Single:
					return DbType.Single;
				case System.TypeCode.String:
					return DbType.String;
				// TypeCode.Object and every unlisted code end here. Guid is singled out, and types
				// such as byte[], TimeSpan or object become DbType.Object.
				default:
					return ((stdType == typeof(System.Guid))? DbType.Guid :	DbType.Object);
			}
		}

		/// <summary>
		/// One table row. TypeKey is typed object because it holds a Type in the .NET table and an
		/// OleDbType in the OleDb table. The constructor is internal, so rows can only be created
		/// inside this assembly.
		/// </summary>
		public class FieldTypeInfo 
		{
			internal FieldTypeInfo(object type, string name, Type stdType, OleDbType oledbType)
			{
				TypeKey        = type;
				TypeName       = name;
				StdType        = stdType;
				OleDbFieldType = oledbType;
			}

			internal object TypeKey;
			internal string TypeName;
			internal Type StdType;
			internal OleDbType OleDbFieldType;
		}

		/// <summary>
		/// Private, read-only access to a row by position. IndexerName only changes the indexer's
		/// metadata name from "Item" to "Indexer" and does not affect how C# code uses it.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Indexer")]
		FieldTypeInfo this[int i]
		{
			get
			{
				return (FieldTypeInfo)fields[i];
			}
		}

		/// <summary>
		/// A non-generic list of FieldTypeInfo rows. Within this class only the static constructor
		/// adds rows, so any FieldTypes created elsewhere stays empty and all of its lookups return
		/// their not-found results.
		/// </summary>
		ArrayList fields = new ArrayList();
	}
}
