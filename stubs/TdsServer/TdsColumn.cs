// Stands in for SQL Server's side of TDS data types: reads RPC parameter values (TYPE_INFO and
// value) into .NET values with their Npgsql types, and writes result columns (COLMETADATA, ROW).
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using Npgsql;
using Npgsql.Schema;
using NpgsqlTypes;

namespace TdsServer
{
	/// <summary>One RPC parameter as read from the request.</summary>
	internal class TdsParam
	{
		internal string Name;
		internal bool Output;
		internal object Value;
		internal NpgsqlDbType Type;
	}

	/// <summary>One result column: its TDS type and how its values are written.</summary>
	internal class TdsColumn
	{
		internal string Name;
		internal byte Type;
		internal int MaxLen;
		internal byte Precision, Scale;
		internal ushort Flags;
		internal byte FixedType;    // the fixed-length type that a NOT NULL column is sent as, else 0

		internal const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DecimalN = 0x6A, DateN = 0x28,
			TimeN = 0x29, DateTime2N = 0x2A, Guid = 0x24, NVarChar = 0xE7, NChar = 0xEF, VarBinary = 0xA5;

		// SQL_Latin1_General_CP1_CI_AS: LCID 1033, sort id 52 (code page 1252)
		internal static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

		/// <summary>Picks the TDS type for a PostgreSQL column; unconstrained numerics take the largest scale of their values.</summary>
		internal static TdsColumn From(NpgsqlDbColumn c, int ordinal, List<object[]> rows)
		{
			TdsColumn col = new TdsColumn();
			col.Name = c.ColumnName;
			bool identity = c.IsAutoIncrement == true || c.IsIdentity == true;
			// a NOT NULL column of an outer join's inner side still gives nulls
			bool nullable = c.AllowDBNull != false || rows.Exists(row => row[ordinal] is DBNull);
			col.Flags = (ushort)((nullable ? 0x01 : 0) | (identity ? 0x10 : 0) | (c.IsReadOnly == false && !identity ? 0x08 : 0));
			Type t = c.DataType;
			string pgType = c.DataTypeName;
			if (t == typeof(bool)) col.Set(BitN, 1);
			else if (t == typeof(short)) col.Set(IntN, 2);
			else if (t == typeof(int)) col.Set(IntN, 4);
			else if (t == typeof(long)) col.Set(IntN, 8);
			else if (t == typeof(float)) col.Set(FltN, 4);
			else if (t == typeof(double)) col.Set(FltN, 8);
			else if (t == typeof(decimal) && pgType == "money") col.Set(MoneyN, 8);
			else if (t == typeof(decimal))
			{
				col.Set(DecimalN, 17);
				col.Precision = (byte)(c.NumericPrecision > 0 ? c.NumericPrecision.Value : 38);
				if (c.NumericScale != null && c.NumericPrecision > 0)
					col.Scale = (byte)c.NumericScale.Value;
				else
					foreach (object[] row in rows)
						if (row[ordinal] is decimal)
							col.Scale = Math.Max(col.Scale, (byte)((decimal.GetBits((decimal)row[ordinal])[3] >> 16) & 0xFF));
			}
			else if (t == typeof(DateTime) && pgType == "date") col.Set(DateN, 0);
			else if (t == typeof(DateTime)) { col.Set(DateTime2N, 0); col.Scale = 7; }
			else if (t == typeof(TimeSpan) && pgType.StartsWith("time")) { col.Set(TimeN, 0); col.Scale = 7; }
			else if (t == typeof(System.Guid)) col.Set(Guid, 16);
			else if (t == typeof(byte[])) col.Set(VarBinary, 0xFFFF);
			else
			{
				// Strings, and any other type as its text: nvarchar(n) where PostgreSQL gives a
				// length of at most 4000, name as sysname's nvarchar(128), else nvarchar(max).
				int n = c.ColumnSize > 0 && c.ColumnSize <= 4000 && t == typeof(string) ? c.ColumnSize.Value : pgType == "name" ? 128 : 0;
				col.Set(pgType == "character" && n > 0 ? NChar : NVarChar, n > 0 ? n * 2 : 0xFFFF);
			}
			// SqlClient reads a NOT NULL column of these types as the fixed-length type (no length byte)
			if (!nullable && (col.Type == IntN || col.Type == BitN || col.Type == FltN || col.Type == MoneyN))
				col.FixedType = col.Type == BitN ? (byte)0x32 : col.Type == MoneyN ? (byte)0x3C : col.Type == FltN ? (col.MaxLen == 4 ? (byte)0x3B : (byte)0x3E)
					: col.MaxLen == 1 ? (byte)0x30 : col.MaxLen == 2 ? (byte)0x34 : col.MaxLen == 4 ? (byte)0x38 : (byte)0x7F;
			return col;
		}

		void Set(byte type, int maxLen)
		{
			Type = type;
			MaxLen = maxLen;
		}

		internal void WriteMetadata(TdsWriter w)
		{
			w.Write(0u);            // user type
			w.Write(Flags);
			w.Write(FixedType != 0 ? FixedType : Type);
			switch (FixedType != 0 ? FixedType : Type)
			{
				case DecimalN: w.Write((byte)MaxLen); w.Write(Precision); w.Write(Scale); break;
				case DateN: break;
				case TimeN: case DateTime2N: w.Write(Scale); break;
				case NVarChar: case NChar: w.Write((ushort)MaxLen); w.Write(Collation); break;
				case VarBinary: w.Write((ushort)MaxLen); break;
				case IntN: case BitN: case FltN: case MoneyN: case Guid: w.Write((byte)MaxLen); break;
			}
			w.BVarChar(Name);
		}

		internal void WriteValue(TdsWriter w, object v)
		{
			bool isNull = v == null || v is DBNull;
			switch (Type)
			{
				case NVarChar: case NChar: case VarBinary:
				{
					byte[] b = isNull ? null : v as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
					if (MaxLen != 0xFFFF)
						w.Write(isNull ? (ushort)0xFFFF : (ushort)b.Length);
					else
					{
						// PLP: total length, one chunk, terminator
						w.Write(isNull ? ulong.MaxValue : (ulong)b.Length);
						if (isNull)
							return;
						if (b.Length > 0)
							w.Write((uint)b.Length);
						w.Write(b);
						w.Write(0u);
						return;
					}
					if (!isNull)
						w.Write(b);
					return;
				}
			}
			if (isNull)
			{
				w.Write((byte)0);
				return;
			}
			if (FixedType == 0 && (Type == BitN || Type == IntN || Type == FltN || Type == MoneyN))
				w.Write((byte)MaxLen);
			switch (Type)
			{
				case BitN: w.Write((byte)((bool)v ? 1 : 0)); break;
				case IntN:
					if (MaxLen == 2) w.Write((short)v);
					else if (MaxLen == 4) w.Write((int)v);
					else w.Write((long)v);
					break;
				case FltN:
					if (MaxLen == 4) w.Write((float)v); else w.Write((double)v);
					break;
				case MoneyN:
				{
					long m = (long)decimal.Round((decimal)v * 10000m);
					w.Write((int)(m >> 32)); w.Write((uint)m);
					break;
				}
				case DecimalN:
				{
					SqlDecimal d = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)v), Precision, Scale);
					w.Write((byte)17); w.Write((byte)(d.IsPositive ? 1 : 0));
					foreach (int part in d.Data)
						w.Write(part);
					break;
				}
				case DateN: w.Write((byte)3); WriteDays(w, (DateTime)v); break;
				case TimeN: w.Write((byte)5); Write40(w, ((TimeSpan)v).Ticks); break;
				case DateTime2N: w.Write((byte)8); Write40(w, ((DateTime)v).TimeOfDay.Ticks); WriteDays(w, (DateTime)v); break;
				case Guid: w.Write((byte)16); w.Write(((System.Guid)v).ToByteArray()); break;
			}
		}

		static void Write40(TdsWriter w, long ticks)
		{
			for (int i = 0; i < 5; i++)
				w.Write((byte)(ticks >> (8 * i)));
		}

		static void WriteDays(TdsWriter w, DateTime d)
		{
			int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay);
			w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));
		}

		/// <summary>
		/// Reads one RPC parameter: name, status, TYPE_INFO and value. Its type is one that SqlClient
		/// sends for integer, bool, floating-point, decimal, DateTime, Guid, string and byte[] values:
		/// IntN, bitN, floatN, numeric, datetime, uniqueidentifier, varchar, nvarchar or varbinary.
		/// </summary>
		internal static TdsParam ReadParam(BinaryReader r)
		{
			TdsParam p = new TdsParam();
			p.Name = TdsWriter.ReadBVarChar(r);
			p.Output = (r.ReadByte() & 0x01) != 0;
			byte type = r.ReadByte();
			int maxLen = 0;
			byte scale = 0;
			switch (type)
			{
				case IntN: case 0x6F: case BitN: case FltN: case Guid: maxLen = r.ReadByte(); break; // int, datetime, bit, float, uniqueidentifier
				case VarBinary: maxLen = r.ReadUInt16(); break;
				case 0x6C: maxLen = r.ReadByte(); r.ReadByte(); scale = r.ReadByte(); break;   // numeric
				case 0xA7: case NVarChar: maxLen = r.ReadUInt16(); r.ReadBytes(5); break;      // varchar, nvarchar
				default: throw new NotSupportedException("The parameter " + p.Name + " has TDS type 0x" + type.ToString("X2") + ", which this server does not take.");
			}
			byte[] data;
			if (maxLen == 0xFFFF)
			{
				// PLP (varchar(max), nvarchar(max)): total length, chunks, terminator
				ulong total = r.ReadUInt64();
				MemoryStream ms = new MemoryStream();
				if (total != ulong.MaxValue)
					for (uint chunk; (chunk = r.ReadUInt32()) != 0; )
						ms.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
				data = total == ulong.MaxValue ? null : ms.ToArray();
			}
			else if (type == 0xA7 || type == NVarChar || type == VarBinary)
			{
				int len = r.ReadUInt16();
				data = len == 0xFFFF ? null : r.ReadBytes(len);
			}
			else
			{
				int len = r.ReadByte();
				data = len == 0 ? null : r.ReadBytes(len);
			}
			p.Type = NpgsqlTypeOf(type, maxLen);
			p.Value = data == null ? (object)DBNull.Value : Decode(type, data, scale);
			return p;
		}

		static NpgsqlDbType NpgsqlTypeOf(byte type, int len)
		{
			switch (type)
			{
				case IntN: return len == 8 ? NpgsqlDbType.Bigint : len == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
				case 0x6C: return NpgsqlDbType.Numeric;
				case 0x6F: return NpgsqlDbType.Timestamp;
				case BitN: return NpgsqlDbType.Boolean;
				case FltN: return len == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double;
				case Guid: return NpgsqlDbType.Uuid;
				case VarBinary: return NpgsqlDbType.Bytea;
				// strings go as 'unknown', so that PostgreSQL converts them to the column's type
				// as SQL Server converts a character value
				default: return NpgsqlDbType.Unknown;
			}
		}

		static object Decode(byte type, byte[] d, byte scale)
		{
			int n = d.Length;
			switch (type)
			{
				case IntN: return n == 1 ? (short)d[0] : n == 2 ? BitConverter.ToInt16(d, 0) : n == 4 ? (object)BitConverter.ToInt32(d, 0) : BitConverter.ToInt64(d, 0);
				case 0x6F:
					return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(d, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(d, 4) * (TimeSpan.TicksPerSecond / 300.0)));
				case 0x6C:
				{
					int[] parts = new int[4];
					for (int i = 0; i < (n - 1) / 4; i++)
						parts[i] = BitConverter.ToInt32(d, 1 + 4 * i);
					return new SqlDecimal(38, scale, d[0] == 1, parts[0], parts[1], parts[2], parts[3]).Value;
				}
				case BitN: return d[0] != 0;
				case FltN: return n == 4 ? (object)BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
				case Guid: return new System.Guid(d);
				case VarBinary: return d;
				case 0xA7: return Encoding.GetEncoding(1252).GetString(d);
				default: return Encoding.Unicode.GetString(d);
			}
		}
	}
}
