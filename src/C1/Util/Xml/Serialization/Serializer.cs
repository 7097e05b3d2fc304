using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Writes objects to XML and reads them back, through their public properties.</summary>
	public class Serializer
	{
		/// <summary>Writes the object to the stream as XML.</summary>
		public void Serialize(Stream stream, object o, XmlSerializerNamespaces namespaces)
		{
			throw new NotImplementedException();
		}

		/// <summary>Writes the object to the stream as XML and hands back the writer, which the caller closes.</summary>
		public void Serialize(Stream stream, object o, XmlSerializerNamespaces namespaces, out XmlTextWriter writer)
		{
			throw new NotImplementedException();
		}

		/// <summary>Reads an object of the given type from the XML in the stream.</summary>
		public object Deserialize(Stream stream, Type type)
		{
			throw new NotImplementedException();
		}
	}
}
