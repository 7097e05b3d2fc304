using System;
using System.Collections;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Turns the types of collection members into short names and back, from a table of names and types.</summary>
	public class MemberTypeEncoderHelper
	{
		private Hashtable _typeToName = new Hashtable();
		private Hashtable _nameToType = new Hashtable();

		/// <summary>
		/// Takes rows of {Type, name}; a type listed more than once is written under its first name,
		/// and every name reads back to its type.
		/// </summary>
		public MemberTypeEncoderHelper(object[,] typeNames)
		{
			for (int i = 0; i < typeNames.GetLength(0); i++)
			{
				Type type = (Type)typeNames[i, 0];
				string name = (string)typeNames[i, 1];
				if (!_typeToName.ContainsKey(type))
					_typeToName[type] = name;
				_nameToType[name] = type;
			}
		}

		/// <summary>Returns the name of the member's type, or null if the table has no such type.</summary>
		public string TypeToString(object member)
		{
			if (member == null)
				return null;
			return (string)_typeToName[member.GetType()];
		}

		/// <summary>Returns the type stored under the name, or null if the table has no such name.</summary>
		public Type StringToType(string memberType)
		{
			if (memberType == null)
				return null;
			return (Type)_nameToType[memberType];
		}
	}
}
