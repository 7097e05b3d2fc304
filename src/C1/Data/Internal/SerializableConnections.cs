/*
 * Turns a connection collection into a string and back using the project's Serializer, with
 * in-memory streams carrying the bytes between the two. SerializeToString serializes this wrapper
 * into a stream and reads that stream's raw buffer back as text. DeserializeConnections writes the
 * text into a stream and deserializes a wrapper from its buffer, returning only the collection
 * inside it.
 */
using System;
using C1.Data.SchemaObjects;
using C1.Util.Xml.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace C1.Data.Internal
{
	public class SerializableConnections
	{
		public ConnectionCollection ConnectionCollection;
		public SerializableConnections(ConnectionCollection connections)
		{
			this.ConnectionCollection = connections;
		}
		public SerializableConnections()
		{
			// Starts from an empty collection created with a null argument, so deserialization has
			// an instance to fill.
			this.ConnectionCollection = new C1.Data.SchemaObjects.ConnectionCollection(null);
		}

		internal string SerializeToString()
		{
			// A null collection becomes an empty string, and DeserializeConnections turns an empty
			// string back into null.
			if (this.ConnectionCollection == null)
				return "";

			MemoryStream outputStream = new MemoryStream();
			Serializer ser = new Serializer();
			ser.Serialize(outputStream, this, null);
			// GetBuffer returns the whole internal buffer, which can be longer than the written
			// data; the unused tail is zero bytes, which the TrimEnd('\0') below removes.
			MemoryStream inputStream = new MemoryStream(outputStream.GetBuffer());
			outputStream.Close();

			StreamReader reader = new StreamReader(inputStream);
			string s = reader.ReadToEnd().TrimEnd('\0');
			reader.Close();
			inputStream.Close();
			return s;
		}

		internal static ConnectionCollection DeserializeConnections(string s, Schema schema)
		{
			if (s == null || s.Length == 0)
				return null;

			MemoryStream inputStream = new MemoryStream();
			StreamWriter writer = new StreamWriter(inputStream);
			writer.Write(s);
			writer.Close();

			// As in SerializeToString, the buffer can extend past the written text with trailing
			// zero bytes.
			MemoryStream outputStream = new MemoryStream(inputStream.GetBuffer());
			inputStream.Close();            

			Serializer ser = new Serializer();
			SerializableConnections sc = (SerializableConnections)ser.Deserialize(outputStream, typeof(SerializableConnections));
			outputStream.Close();                                                                                             

			if (sc == null)
				return null;

			return sc.ConnectionCollection;
		}
	}
}
