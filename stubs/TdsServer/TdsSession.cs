// Stands in for Microsoft SQL Server, one client connection: speaks the part of TDS 7.4 that
// System.Data.SqlClient uses (prelogin without TLS, login, SQL batch, RPC, transaction manager
// requests, attention) and runs every statement on PostgreSQL through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace TdsServer
{
	internal class TdsSession
	{
		static int lastSpid = 50;
		static long lastTransaction;

		readonly TcpClient client;
		readonly int spid = Interlocked.Increment(ref lastSpid);
		Stream stream;
		int packetSize = 4096;
		NpgsqlConnection pg;
		bool fmtOnly, inTransaction;
		byte[] transaction;
		readonly Dictionary<int, string> prepared = new Dictionary<int, string>();
		int lastHandle;

		/// <summary>A SQL Server error that PostgreSQL does not raise itself.</summary>
		class TdsError : Exception
		{
			internal readonly int Number;
			internal TdsError(int number, string message) : base(message) { Number = number; }
		}

		internal TdsSession(TcpClient client)
		{
			this.client = client;
		}

		internal void Run()
		{
			try
			{
				stream = client.GetStream();
				while (Serve())
				{
				}
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
			}
			finally
			{
				if (pg != null)
					pg.Dispose();
				client.Close();
			}
		}

		/// <summary>Reads one request and answers it; false ends the connection.</summary>
		bool Serve()
		{
			byte type, status;
			byte[] payload = ReadMessage(out type, out status);
			if (payload == null)
				return false;
			TdsWriter w = new TdsWriter();
			BinaryReader r = new BinaryReader(new MemoryStream(payload), Encoding.Unicode);
			bool keep = true;
			if (type == 0x12)
			{
				Prelogin(w);
				Send(w.ToArray());
				return true;
			}
			// RESETCONNECTION (0x08): a pooled connection is reused
			if ((status & 0x08) != 0 && pg != null)
			{
				if (inTransaction)
				{
					Exec("ROLLBACK");
					inTransaction = false;
				}
				fmtOnly = false;
				prepared.Clear();
				w.EnvChange(18, null, null);
			}
			switch (type)
			{
				case 0x10:
					keep = Login(payload, w);
					break;
				case 0x01:
					SkipHeaders(r);
					foreach (string s in TSql.Split(Encoding.Unicode.GetString(payload, (int)r.BaseStream.Position, payload.Length - (int)r.BaseStream.Position)))
						if (!Statement(s, null, TdsWriter.Done, w))
							break;
					break;
				case 0x03:
					SkipHeaders(r);
					Rpc(r, w);
					break;
				case 0x0E:
					SkipHeaders(r);
					TransactionRequest(r, w);
					break;
				// Nothing running is ever cancelled here. A request is read only after the answer
				// to the previous one has been sent in full, so attention just gets a DONE with
				// the attention flag. SQL Server instead stops the request still in progress.
				case 0x06:
					w.DoneToken(TdsWriter.Done, TdsWriter.DoneAttn, 0, 0);
					break;
				default:
					w.Error(50000, "TDS request type 0x" + type.ToString("X2") + " is not supported.", "");
					break;
			}
			w.EndResponse();
			Send(w.ToArray());
			return keep;
		}

		byte[] ReadMessage(out byte type, out byte status)
		{
			MemoryStream ms = new MemoryStream();
			byte[] header = new byte[8];
			type = status = 0;
			for (bool first = true; ; first = false)
			{
				if (!ReadFull(header))
					return null;
				if (first)
				{
					type = header[0];
					status = header[1];
				}
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFull(body))
					return null;
				ms.Write(body, 0, body.Length);
				if ((header[1] & 0x01) != 0)
					return ms.ToArray();
			}
		}

		bool ReadFull(byte[] b)
		{
			for (int n = 0, k; n < b.Length; n += k)
				if ((k = stream.Read(b, n, b.Length - n)) <= 0)
					return false;
			return true;
		}

		/// <summary>Sends a response as tabular-result packets (type 4) of the negotiated size.</summary>
		void Send(byte[] data)
		{
			byte id = 1;
			int off = 0;
			do
			{
				int n = Math.Min(packetSize - 8, data.Length - off);
				byte[] p = new byte[n + 8];
				p[0] = 0x04;
				p[1] = (byte)(off + n == data.Length ? 1 : 0);
				p[2] = (byte)((n + 8) >> 8);
				p[3] = (byte)(n + 8);
				p[4] = (byte)(spid >> 8);
				p[5] = (byte)spid;
				p[6] = id++;
				Buffer.BlockCopy(data, off, p, 8, n);
				stream.Write(p, 0, p.Length);
				off += n;
			} while (off < data.Length);
		}

		static void SkipHeaders(BinaryReader r)
		{
			uint length = r.ReadUInt32();
			r.BaseStream.Position += length - 4;
		}

		/// <summary>PRELOGIN answer: version 15.0.2000, encryption not supported (so no TLS), no instance, no MARS.</summary>
		static void Prelogin(TdsWriter w)
		{
			byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			int offset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				w.Write((byte)i);
				w.Write((byte)(offset >> 8));
				w.Write((byte)offset);
				w.Write((byte)0);
				w.Write((byte)options[i].Length);
				offset += options[i].Length;
			}
			w.Write((byte)0xFF);
			foreach (byte[] o in options)
				w.Write(o);
		}

		/// <summary>
		/// LOGIN7: the login's user, password and database open the PostgreSQL connection (host and
		/// port from C1TEST_PG_HOST/C1TEST_PG_PORT).
		/// </summary>
		bool Login(byte[] p, TdsWriter w)
		{
			Func<int, string> field = at => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
			string user = field(40);
			byte[] pw = new byte[BitConverter.ToUInt16(p, 46) * 2];
			Buffer.BlockCopy(p, BitConverter.ToUInt16(p, 44), pw, 0, pw.Length);
			for (int i = 0; i < pw.Length; i++)
			{
				int b = pw[i] ^ 0xA5;
				pw[i] = (byte)((b << 4) | (b >> 4));
			}
			NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
			csb.Host = Program.Setting("C1TEST_PG_HOST", "127.0.0.1");
			csb.Port = int.Parse(Program.Setting("C1TEST_PG_PORT", "5432"));
			csb.Username = user;
			csb.Password = Encoding.Unicode.GetString(pw);
			csb.Database = field(68);
			try
			{
				pg = new NpgsqlConnection(csb.ConnectionString);
				pg.Open();
			}
			catch (Exception e)
			{
				pg = null;
				w.Error(18456, "Login failed for user '" + user + "'. " + e.Message, "");
				w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
				return false;
			}
			int requested = BitConverter.ToInt32(p, 8);
			w.EnvChange(1, csb.Database, "master");
			w.EnvChange(7, TdsColumn.Collation, null);
			w.Token(0xAD, t =>
			{
				t.Write((byte)1);
				t.Write(new byte[] { 0x74, 0, 0, 4 });  // TDS 7.4
				t.BVarChar("TdsServer");
				t.Write(new byte[] { 15, 0, 0x07, 0xD0 });
			});
			packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
			w.EnvChange(4, packetSize.ToString(), "4096");
			w.DoneToken(TdsWriter.Done, 0, 0, 0);
			return true;
		}

		/// <summary>
		/// One or more RPCs: a system procedure by the id that SqlClient gives it, sp_executesql (10),
		/// sp_prepexec (13) or sp_execute (12), or a stored procedure by name (a table read through a
		/// stored procedure), called as a PostgreSQL function with named arguments.
		/// </summary>
		void Rpc(BinaryReader r, TdsWriter w)
		{
			Stream s = r.BaseStream;
			while (s.Position < s.Length)
			{
				ushort nameLen = r.ReadUInt16();
				int procId = nameLen == 0xFFFF ? r.ReadUInt16() : 0;
				string proc = nameLen == 0xFFFF ? "" : Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
				r.ReadUInt16();
				List<TdsParam> ps = new List<TdsParam>();
				try
				{
					while (s.Position < s.Length)
					{
						int next = s.ReadByte();
						if (next == 0xFF || next == 0x80)
							break;
						s.Position--;
						ps.Add(TdsColumn.ReadParam(r));
					}
				}
				catch (NotSupportedException e)
				{
					w.Error(8016, e.Message, "");
					w.DoneToken(TdsWriter.DoneProc, TdsWriter.DoneError, 0, 0);
					return;
				}
				CallProc(procId, proc, ps, w);
			}
		}

		void CallProc(int procId, string proc, List<TdsParam> ps, TdsWriter w)
		{
			string sql = null;
			int skip = 0;
			TdsParam handle = null;
			bool ok = true;
			if (procId == 10)                               // sp_executesql: statement, declarations, values
			{
				sql = (string)ps[0].Value;
				skip = 2;
			}
			else if (procId == 13)                          // sp_prepexec: handle, declarations, statement, values
			{
				handle = ps[0];
				handle.Value = ++lastHandle;
				sql = prepared[lastHandle] = (string)ps[2].Value;
				skip = 3;
			}
			else if (procId == 12)                          // sp_execute: handle, values
			{
				if (!prepared.TryGetValue(Convert.ToInt32(ps[0].Value), out sql))
				{
					w.Error(8179, "Could not find prepared statement with handle " + ps[0].Value + ".", "sp_execute");
					ok = false;
				}
				skip = 1;
			}
			else if (procId == 0)
			{
				List<string> args = new List<string>();
				foreach (TdsParam p in ps)
					if (!p.Output)
						args.Add("\"" + p.Name.TrimStart('@') + "\" => @" + p.Name.TrimStart('@'));
				sql = "SELECT * FROM " + TSql.Translate(proc) + "(" + string.Join(", ", args.ToArray()) + ")";
			}
			else
			{
				w.Error(2812, "Could not find stored procedure id " + procId + ".", "");
				ok = false;
			}
			List<TdsParam> values = ps.GetRange(Math.Min(skip, ps.Count), ps.Count - Math.Min(skip, ps.Count));
			if (sql != null)
				foreach (string s in TSql.Split(sql))
					if (!(ok = Statement(s, values, TdsWriter.DoneInProc, w)))
						break;
			if (procId == 0)
			{
				w.Write((byte)0x79);                        // RETURNSTATUS
				w.Write(ok ? 0 : -6);
			}
			// The sp_prepexec handle is the only RETURNVALUE sent. Output parameters of a stored
			// procedure or of sp_executesql never get a value back, unlike in SQL Server.
			if (handle != null)
			{
				w.Write((byte)0xAC);                        // RETURNVALUE
				w.Write((ushort)0);
				w.BVarChar(handle.Name);
				w.Write((byte)1);
				w.Write(0u);
				w.Write((ushort)0);
				w.Write(TdsColumn.IntN);
				w.Write((byte)4);
				w.Write((byte)4);
				w.Write((int)handle.Value);
			}
			w.DoneToken(TdsWriter.DoneProc, (ushort)(TdsWriter.DoneMore | (ok ? 0 : TdsWriter.DoneError)), 0, 0);
		}

		/// <summary>
		/// Runs one statement and writes its result: COLMETADATA and ROWs for a query, then a DONE
		/// (or DONEINPROC inside an RPC) with the row count. SET FMTONLY, which SqlClient sends
		/// around a schema-only query, is kept here. Inside a transaction a savepoint keeps a failed
		/// statement from aborting the whole transaction, as in SQL Server.
		/// </summary>
		bool Statement(string s, List<TdsParam> ps, byte doneToken, TdsWriter w)
		{
			string[] words = TSql.FirstWords(s, 3);
			string w0 = words.Length > 0 ? words[0] : "", w1 = words.Length > 1 ? words[1] : "", w2 = words.Length > 2 ? words[2] : "";
			ushort curCmd = (ushort)(w0 == "SELECT" || w0 == "WITH" ? 0xC1 : w0 == "INSERT" ? 0xC3 : w0 == "DELETE" ? 0xC4 : w0 == "UPDATE" ? 0xC5 : 0);
			bool savepoint = false;
			try
			{
				if (w0 == "SET" && w1 == "FMTONLY")
					fmtOnly = w2 == "ON";
				else if (!fmtOnly || curCmd == 0xC1)
				{
					savepoint = inTransaction;
					if (savepoint)
						Exec("SAVEPOINT tds_statement");
					long count;
					using (NpgsqlCommand cmd = new NpgsqlCommand(TSql.Translate(s), pg))
					{
						if (ps != null)
							foreach (TdsParam p in ps)
							{
								NpgsqlParameter np = new NpgsqlParameter(p.Name.TrimStart('@'), p.Type);
								np.Value = p.Value;
								cmd.Parameters.Add(np);
							}
						using (NpgsqlDataReader r = cmd.ExecuteReader(fmtOnly ? CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo : CommandBehavior.KeyInfo))
						{
							count = r.FieldCount > 0 ? WriteRows(r, w) : 0;
							// Any result sets after the first are read past and dropped, where SQL
							// Server returns each of them.
							while (r.NextResult())
							{
							}
							if (curCmd != 0xC1)
								count = r.RecordsAffected;
						}
					}
					if (savepoint)
						Exec("RELEASE SAVEPOINT tds_statement");
					bool counted = curCmd != 0 && count >= 0 && !fmtOnly;
					w.DoneToken(doneToken, (ushort)(TdsWriter.DoneMore | (counted ? TdsWriter.DoneCount : 0)), curCmd, counted ? count : 0);
					return true;
				}
				w.DoneToken(doneToken, TdsWriter.DoneMore, 0, 0);
				return true;
			}
			catch (Exception e) when (!(e is IOException))
			{
				if (savepoint)
					Exec("ROLLBACK TO SAVEPOINT tds_statement");
				PostgresException pe = e as PostgresException;
				// Every failed statement is reported as error number 50000 with PostgreSQL's
				// message text. SQL Server would give its own number for each kind of error.
				w.Error(50000, pe != null ? pe.MessageText : e.Message, "");
				w.DoneToken(doneToken, TdsWriter.DoneError, curCmd, 0);
				return false;
			}
		}

		/// <summary>Reads all rows (an unconstrained numeric's scale comes from its values), then writes COLMETADATA and ROWs.</summary>
		static long WriteRows(NpgsqlDataReader r, TdsWriter w)
		{
			var schema = r.GetColumnSchema();
			List<object[]> rows = new List<object[]>();
			while (r.Read())
			{
				object[] v = new object[r.FieldCount];
				for (int i = 0; i < v.Length; i++)
					v[i] = r.IsDBNull(i) ? DBNull.Value : r.GetValue(i);
				rows.Add(v);
			}
			TdsColumn[] cols = new TdsColumn[schema.Count];
			for (int i = 0; i < cols.Length; i++)
				cols[i] = TdsColumn.From(schema[i], i, rows);
			w.Write((byte)0x81);                            // COLMETADATA
			w.Write((ushort)cols.Length);
			foreach (TdsColumn c in cols)
				c.WriteMetadata(w);
			foreach (object[] row in rows)
			{
				w.Write((byte)0xD1);                        // ROW
				for (int i = 0; i < cols.Length; i++)
					cols[i].WriteValue(w, row[i]);
			}
			return rows.Count;
		}

		/// <summary>
		/// Transaction manager request: begin (5), commit (7) or rollback (8). The isolation level of
		/// a begin is not read: BeginTransaction() without one sends READ COMMITTED, which is
		/// PostgreSQL's default too.
		/// </summary>
		void TransactionRequest(BinaryReader r, TdsWriter w)
		{
			ushort type = r.ReadUInt16();
			try
			{
				// Only begin, commit and rollback are served. A save-transaction request (9),
				// which SQL Server accepts, gets error 50000 here. A rollback always ends the
				// whole transaction.
				if (type == 5)
					Begin(w);
				else if (type == 7)
					Commit(w);
				else if (type == 8)
					Rollback(w);
				else
					throw new TdsError(50000, "Transaction manager request " + type + " is not supported.");
				w.DoneToken(TdsWriter.Done, 0, 0, 0);
			}
			catch (Exception e) when (!(e is IOException))
			{
				PostgresException pe = e as PostgresException;
				w.Error(e is TdsError ? ((TdsError)e).Number : 50000, pe != null ? pe.MessageText : e.Message, "");
				w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
			}
		}

		void Begin(TdsWriter w)
		{
			Exec("BEGIN");
			inTransaction = true;
			transaction = BitConverter.GetBytes(Interlocked.Increment(ref lastTransaction));
			w.EnvChange(8, transaction, null);
		}

		void Commit(TdsWriter w)
		{
			if (!inTransaction)
				throw new TdsError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			inTransaction = false;
			Exec("COMMIT");
			w.EnvChange(9, null, transaction);
		}

		void Rollback(TdsWriter w)
		{
			if (!inTransaction)
				throw new TdsError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
			inTransaction = false;
			Exec("ROLLBACK");
			w.EnvChange(10, null, transaction);
		}

		void Exec(string sql)
		{
			using (NpgsqlCommand c = new NpgsqlCommand(sql, pg))
				c.ExecuteNonQuery();
		}
	}
}
