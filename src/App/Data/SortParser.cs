using System;

namespace App.Data
{
	/// <summary>Scans names and spaces in sort and expression strings.</summary>
	internal class SortParser
	{
		/// <summary>Returns the position of the first character at or after pos that is not a space.</summary>
		internal static int SkipSpaces(string s, int pos)
		{
			while (pos < s.Length && s[pos] == ' ')
				pos++;
			return pos;
		}

		/// <summary>Returns the position of the first character at or after pos that is neither a space nor a tab.</summary>
		internal static int SkipSpacesAndTabs(string s, int pos)
		{
			while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t'))
				pos++;
			return pos;
		}

		/// <summary>A letter or '_' may start a plain SQL name.</summary>
		internal static bool IsNameStartChar(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		/// <summary>Letters, digits and '_' may follow in a plain SQL name.</summary>
		internal static bool IsNameChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>A letter or '_' starts a field name in an expression; a digit starts a number.</summary>
		internal static bool IsIdentChar(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		/// <summary>
		/// Reads the field name at pos: "[Name]" gives Name, otherwise the run of name characters.
		/// pos moves past what was read. "" means no name is there (or the bracket is not closed,
		/// in which case pos is unchanged).
		/// </summary>
		internal static string GetFieldName(string s, ref int pos)
		{
			if (pos < s.Length && s[pos] == '[')
			{
				int end = s.IndexOf(']', pos + 1);
				if (end == -1)
					return "";
				string name = s.Substring(pos + 1, end - pos - 1);
				pos = end + 1;
				return name;
			}
			int start = pos;
			while (pos < s.Length && IsNameChar(s[pos]))
				pos++;
			return s.Substring(start, pos - start);
		}

		/// <summary>Skips white space in a sort string; returns the position of the next other character.</summary>
		internal static int SkipWhiteSpace(string s, int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
			return pos;
		}

		/// <summary>
		/// Reads one field name of a sort string at pos: "[Name]" gives Name, otherwise everything up
		/// to white space, ',' or ';'. pos moves past the name; "" means no name is there.
		/// </summary>
		internal static string ReadName(string s, ref int pos)
		{
			if (pos < s.Length && s[pos] == '[')
				return GetFieldName(s, ref pos);
			int start = pos;
			while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != ',' && s[pos] != ';')
				pos++;
			return s.Substring(start, pos - start);
		}
	}
}
