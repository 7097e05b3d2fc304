using System;
using System.IO;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Writes objects to XML and reads them back, through their public properties.</summary>
	public class Serializer
	{
	}
}
