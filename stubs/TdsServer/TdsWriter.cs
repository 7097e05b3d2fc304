// Stands in for SQL Server's TDS token stream: builds one response (tokens, little-endian) that
// TdsSession then sends in packets.
using System;
using System.IO;
using System.Text;

namespace TdsServer
{
	internal class TdsWriter : BinaryWriter
	{
		internal const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
		internal const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

		int lastDone = -1;

		internal TdsWriter() : base(new MemoryStream(), Encoding.Unicode)
		{
		}

		internal byte[] ToArray()
		{
			return ((MemoryStream)BaseStream).ToArray();
		}

		internal void BVarChar(string s)
		{
			s = s ?? "";
			Write((byte)s.Length);
			Write(Encoding.Unicode.GetBytes(s));
		}

		internal void UsVarChar(string s)
		{
			Write((ushort)s.Length);
			Write(Encoding.Unicode.GetBytes(s));
		}

		internal static string ReadBVarChar(BinaryReader r)
		{
			return Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
		}

		/// <summary>Writes a DONE, DONEPROC or DONEINPROC token; curCmd 0xC1 marks a SELECT's row count.</summary>
		internal void DoneToken(byte token, ushort status, ushort curCmd, long count)
		{
			Write(token);
			lastDone = (int)BaseStream.Position;
			Write(status);
			Write(curCmd);
			Write(count);
		}

		/// <summary>Clears DONE_MORE on the last DONE written: it closes the response.</summary>
		internal void EndResponse()
		{
			if (lastDone < 0)
				DoneToken(Done, 0, 0, 0);
			byte[] b = ((MemoryStream)BaseStream).GetBuffer();
			b[lastDone] &= unchecked((byte)~DoneMore);
		}

		/// <summary>An ERROR token (class 16), which SqlClient raises as a SqlException with this message.</summary>
		internal void Error(int number, string message, string proc)
		{
			Token(0xAA, w =>
			{
				w.Write(number);
				w.Write((byte)1);
				w.Write((byte)16);
				w.UsVarChar(message);
				w.BVarChar("TdsServer");
				w.BVarChar(proc);
				w.Write(1);
			});
		}

		/// <summary>An ENVCHANGE token with new and old values, either strings (B_VARCHAR) or bytes (B_VARBYTE).</summary>
		internal void EnvChange(byte type, object newValue, object oldValue)
		{
			Token(0xE3, w =>
			{
				w.Write(type);
				foreach (object v in new object[] { newValue, oldValue })
				{
					if (v is string)
						w.BVarChar((string)v);
					else
					{
						byte[] b = (byte[])v ?? new byte[0];
						w.Write((byte)b.Length);
						w.Write(b);
					}
				}
			});
		}

		/// <summary>Writes a token whose USHORT length precedes its body.</summary>
		internal void Token(byte token, Action<TdsWriter> body)
		{
			TdsWriter inner = new TdsWriter();
			body(inner);
			byte[] b = inner.ToArray();
			Write(token);
			Write((ushort)b.Length);
			Write(b);
		}
	}
}
