/*
 * Converts a member's type to a string and converts a string back to a Type.
 */
using System;

namespace C1.Util.Xml.Serialization
{
	public interface IMemberTypeEncoder
	{
		string TypeToString(object member);
		Type StringToType(string memberType);
	}
}
