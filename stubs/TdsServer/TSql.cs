// Stands in for SQL Server's T-SQL dialect: turns the forms that the project's own SQL sends into
// PostgreSQL ([name] quoting, @@IDENTITY, USER_NAME(), SELECT TOP n); @name parameters are left
// as they are, Npgsql binds them by name.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TdsServer
{
	internal static class TSql
	{
		/// <summary>
		/// Splits a batch into statements at the ';' outside quotes, brackets and comments. SqlClient
		/// appends " SET FMTONLY OFF;" to a statement without a ';' between, so such a tail becomes
		/// a statement of its own.
		/// </summary>
		internal static List<string> Split(string sql)
		{
			List<string> list = new List<string>();
			int start = 0;
			for (int i = 0; i <= sql.Length; i++)
			{
				if (i < sql.Length && sql[i] != ';')
				{
					i = Skip(sql, i) - 1;
					continue;
				}
				string s = sql.Substring(start, i - start).Trim();
				Match m = Regex.Match(s, @"^(.*\S)\s+(SET\s+FMTONLY\s+OFF)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				if (m.Success)
				{
					list.Add(m.Groups[1].Value);
					list.Add(m.Groups[2].Value);
				}
				else if (s.Length != 0)
					list.Add(s);
				start = i + 1;
			}
			return list;
		}

		/// <summary>Returns the index after the token at i: a quoted text, a bracketed name, a comment or one char.</summary>
		static int Skip(string sql, int i)
		{
			char c = sql[i];
			if (c == '\'' || c == '"' || c == '[')
			{
				char close = c == '[' ? ']' : c;
				for (int j = i + 1; j < sql.Length; j++)
				{
					if (sql[j] != close)
						continue;
					if (j + 1 < sql.Length && sql[j + 1] == close)
						j++;
					else
						return j + 1;
				}
				return sql.Length;
			}
			if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
			{
				int e = sql.IndexOf('\n', i);
				return e < 0 ? sql.Length : e + 1;
			}
			if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
			{
				int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
				return e < 0 ? sql.Length : e + 2;
			}
			return i + 1;
		}

		/// <summary>The upper-cased words at the start of a statement (comments skipped), at most n.</summary>
		internal static string[] FirstWords(string sql, int n)
		{
			List<string> words = new List<string>();
			int i = 0;
			while (i < sql.Length && words.Count < n)
			{
				if (char.IsLetter(sql[i]) || sql[i] == '_')
				{
					int j = i;
					while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_'))
						j++;
					words.Add(sql.Substring(i, j - i).ToUpperInvariant());
					i = j;
				}
				else if (char.IsWhiteSpace(sql[i]) || sql[i] == '(')
					i++;
				else if (Skip(sql, i) > i + 1)
					i = Skip(sql, i);
				else
					break;
			}
			return words.ToArray();
		}

		/// <summary>
		/// Translates one statement: [a]]b] becomes "a]b", @@IDENTITY becomes lastval() (the last value
		/// any sequence gave in this session, as @@IDENTITY is the last identity), USER_NAME() becomes
		/// current_schema() (the schema that the user's unqualified names go to, as a SQL Server user's
		/// default schema), and the TOP n of a statement that starts SELECT TOP n becomes a LIMIT n at
		/// its end.
		/// </summary>
		internal static string Translate(string sql)
		{
			StringBuilder sb = new StringBuilder();
			Match top = Regex.Match(sql, @"^SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
			int i = 0;
			if (top.Success)
			{
				sb.Append("SELECT ");
				i = top.Length;
			}
			while (i < sql.Length)
			{
				char c = sql[i];
				if (c == '[')
				{
					int e = Skip(sql, i);
					string name = sql.Substring(i + 1, Math.Max(0, e - i - 2)).Replace("]]", "]");
					sb.Append('"').Append(name.Replace("\"", "\"\"")).Append('"');
					i = e;
				}
				else if (c == '@' && i + 1 < sql.Length && sql[i + 1] == '@' && string.Compare(Word(sql, i + 2), "IDENTITY", true) == 0)
				{
					sb.Append("lastval()");
					i += 2 + "IDENTITY".Length;
				}
				else if (c == '@')
				{
					string w = Word(sql, i + 1);
					sb.Append('@').Append(w);
					i += 1 + w.Length;
				}
				else if (char.IsLetter(c) || c == '_')
				{
					string w = Word(sql, i);
					Match m;
					if (string.Compare(w, "USER_NAME", true) == 0 && (m = Regex.Match(sql.Substring(i + w.Length), @"^\s*\(\s*\)")).Success)
					{
						sb.Append("current_schema()");
						i += w.Length + m.Length;
					}
					else
					{
						sb.Append(w);
						i += w.Length;
					}
				}
				else
				{
					int e = Skip(sql, i);
					sb.Append(sql, i, e - i);
					i = e;
				}
			}
			if (top.Success)
				sb.Append(" LIMIT ").Append(top.Groups[1].Value);
			return sb.ToString();
		}

		static string Word(string sql, int i)
		{
			int j = i;
			while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '$' || sql[j] == '#'))
				j++;
			return sql.Substring(i, j - i);
		}
	}
}
