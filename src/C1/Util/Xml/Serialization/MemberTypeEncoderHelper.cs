using System;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Turns the types of collection members into short names and back, from a table of names and types.</summary>
	public class MemberTypeEncoderHelper
	{
	}
}
