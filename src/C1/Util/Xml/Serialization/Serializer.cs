using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Writes objects to XML and reads them back, through their public properties.</summary>
	/// <remarks>
	/// An object is an element named after its type (the root) or after the member holding it.
	/// Its public read/write properties and fields are written in declaration order, base class
	/// first: simple values (strings, numbers, enums) as attributes when marked XmlAttribute and as
	/// child elements otherwise, objects as child elements, and list members (read-only ones too,
	/// their items are added back) as a child element holding one element per item. An item is
	/// named by the list's IMemberTypeEncoder, else after the CollectionElementType of the member,
	/// else after the type its Add method takes. Members that are XmlIgnore, hidden from
	/// designer serialization, indexed or typed object are left out, and so are null values and
	/// values equal to their DefaultValue, which the reader leaves at what the constructor set.
	/// A member marked TypeSerialization gets a "type" attribute naming the value's type: the
	/// full or assembly-qualified name, or the name the owner's IMemberTypeEncoder gives.
	/// </remarks>
	public class Serializer
	{
		private const string TypeAttributeName = "type";

		/// <summary>Writes the object to the stream as XML (no caller gives namespaces).</summary>
		public void Serialize(Stream stream, object o, XmlSerializerNamespaces namespaces)
		{
			XmlTextWriter writer;
			Serialize(stream, o, namespaces, out writer);
		}

		/// <summary>Writes the object to the stream as XML and hands back the writer, which the caller closes.</summary>
		public void Serialize(Stream stream, object o, XmlSerializerNamespaces namespaces, out XmlTextWriter writer)
		{
			// UTF-8 without a byte order mark, so text written ahead of the XML (the schema's
			// version header) is directly followed by the declaration. The writer is flushed but
			// not closed, which would close the caller's stream.
			writer = new XmlTextWriter(stream, new UTF8Encoding(false));
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			WriteObject(writer, o.GetType().Name, o, null);
			writer.WriteEndDocument();
			writer.Flush();
		}

		/// <summary>Reads an object of the given type from the XML in the stream.</summary>
		/// <remarks>
		/// Reads from the stream's current position to its end. Trailing zero bytes (the unused
		/// part of a MemoryStream buffer) are dropped; no XML at all gives null.
		/// </remarks>
		public object Deserialize(Stream stream, Type type)
		{
			MemoryStream copy = new MemoryStream();
			byte[] buffer = new byte[4096];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				copy.Write(buffer, 0, read);
			byte[] data = copy.ToArray();
			int length = data.Length;
			while (length > 0 && data[length - 1] == 0)
				length--;
			if (new UTF8Encoding(false).GetString(data, 0, length).Trim().Trim('\uFEFF').Length == 0)
				return null;

			// Whitespace is kept, so a value made only of spaces or line breaks reads back as written.
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(new MemoryStream(data, 0, length));
			object o = CreateInstance(type);
			ReadObject(doc.DocumentElement, o);
			return o;
		}

		#region members
		/// <summary>A public property or field, with the attributes that decide how it is written.</summary>
		private class Member
		{
			internal string Name;
			internal Type Type;
			internal MemberInfo Info;		// the most derived declaration, for attributes
			internal MethodInfo Getter;
			internal MethodInfo Setter;
			internal FieldInfo Field;

			internal bool CanRead
			{
				get { return Field != null || Getter != null; }
			}

			internal bool CanWrite
			{
				get { return Field != null ? !Field.IsInitOnly : Setter != null; }
			}

			internal object GetValue(object o)
			{
				return Field != null ? Field.GetValue(o) : Getter.Invoke(o, null);
			}

			internal void SetValue(object o, object value)
			{
				if (Field != null)
					Field.SetValue(o, value);
				else
					Setter.Invoke(o, new object[] { value });
			}

			internal Attribute GetAttribute(Type attributeType)
			{
				// Overrides inherit the attributes of the declarations they override.
				return Attribute.GetCustomAttribute(Info, attributeType, true);
			}

			internal bool IsAttribute;
			internal string XmlName;
		}

		private static Hashtable _members = new Hashtable();

		/// <summary>
		/// The serialized members of a type, base class members first. An override keeps the place
		/// of the member it overrides and takes any accessor it lacks from there.
		/// </summary>
		private static Member[] GetMembers(Type type)
		{
			lock (_members)
			{
				Member[] result = (Member[])_members[type];
				if (result != null)
					return result;

				ArrayList hierarchy = new ArrayList();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					hierarchy.Insert(0, t);

				ArrayList list = new ArrayList();
				Hashtable byName = new Hashtable();
				BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				foreach (Type t in hierarchy)
				{
					foreach (PropertyInfo p in t.GetProperties(flags))
					{
						if (p.GetIndexParameters().Length > 0)
							continue;
						Member m = (Member)byName[p.Name];
						if (m == null || m.Type != p.PropertyType)
						{
							m = new Member();
							m.Name = p.Name;
							m.Type = p.PropertyType;
							if (byName[p.Name] != null)
								list[list.IndexOf(byName[p.Name])] = m;
							else
								list.Add(m);
							byName[p.Name] = m;
						}
						m.Info = p;
						if (p.GetGetMethod() != null)
							m.Getter = p.GetGetMethod();
						if (p.GetSetMethod() != null)
							m.Setter = p.GetSetMethod();
					}
					foreach (FieldInfo f in t.GetFields(flags))
					{
						Member m = new Member();
						m.Name = f.Name;
						m.Type = f.FieldType;
						m.Info = f;
						m.Field = f;
						if (byName[f.Name] != null)
							list[list.IndexOf(byName[f.Name])] = m;
						else
							list.Add(m);
						byName[f.Name] = m;
					}
				}

				ArrayList serialized = new ArrayList();
				foreach (Member m in list)
				{
					if (!IsSerialized(m))
						continue;
					m.IsAttribute = m.GetAttribute(typeof(XmlAttributeAttribute)) != null && IsSimple(m.Type);
					m.XmlName = m.Name;
					serialized.Add(m);
				}
				result = (Member[])serialized.ToArray(typeof(Member));
				_members[type] = result;
				return result;
			}
		}

		private static bool IsSerialized(Member m)
		{
			if (!m.CanRead || m.Type == typeof(object) || m.Type.IsInterface || m.Type.IsPointer
				|| typeof(Delegate).IsAssignableFrom(m.Type) || typeof(Type).IsAssignableFrom(m.Type))
				return false;
			DesignerSerializationVisibilityAttribute dsv = (DesignerSerializationVisibilityAttribute)
				m.GetAttribute(typeof(DesignerSerializationVisibilityAttribute));
			if (dsv != null && dsv.Visibility == DesignerSerializationVisibility.Hidden)
				return false;
			// Lists are filled in place, so they need no setter; anything else is written only
			// when it can be read back.
			return IsList(m.Type) || m.CanWrite;
		}

		private static bool IsSimple(Type type)
		{
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
				|| type == typeof(DateTime);
		}

		private static bool IsList(Type type)
		{
			return typeof(IList).IsAssignableFrom(type) && !type.IsArray;
		}

		/// <summary>True when the value equals the member's DefaultValue.</summary>
		private static bool IsDefault(Member m, object value)
		{
			DefaultValueAttribute dv = (DefaultValueAttribute)m.GetAttribute(typeof(DefaultValueAttribute));
			if (dv == null)
				return false;
			object def = dv.Value;
			if (def != null && value != null && def.GetType() != value.GetType())
			{
				try
				{
					def = value.GetType().IsEnum ? Enum.ToObject(value.GetType(), def)
						: Convert.ChangeType(def, value.GetType(), CultureInfo.InvariantCulture);
				}
				catch
				{
					return false;
				}
			}
			return object.Equals(def, value);
		}
		#endregion

		#region simple values
		private static string ToText(object value)
		{
			Type type = value.GetType();
			if (type.IsEnum)
			{
				FieldInfo field = type.GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
				if (field != null)
				{
					XmlEnumAttribute xe = (XmlEnumAttribute)Attribute.GetCustomAttribute(field, typeof(XmlEnumAttribute));
					if (xe != null && xe.Name != null)
						return xe.Name;
				}
				return value.ToString();
			}
			if (value is bool)
				return XmlConvert.ToString((bool)value);
			if (value is DateTime)
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static object FromText(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					XmlEnumAttribute xe = (XmlEnumAttribute)Attribute.GetCustomAttribute(field, typeof(XmlEnumAttribute));
					if (xe != null && xe.Name == text)
						return field.GetValue(null);
				}
				return Enum.Parse(type, text);
			}
			if (type == typeof(bool))
				return XmlConvert.ToBoolean(text);
			if (type == typeof(DateTime))
				return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
		#endregion

		#region writing
		private void WriteObject(XmlWriter writer, string name, object o, string typeName)
		{
			writer.WriteStartElement(name);
			if (typeName != null)
				writer.WriteAttributeString(TypeAttributeName, typeName);

			Member[] members = GetMembers(o.GetType());
			foreach (Member m in members)
			{
				if (!m.IsAttribute)
					continue;
				object value = m.GetValue(o);
				if (value != null && !IsDefault(m, value))
					writer.WriteAttributeString(m.XmlName, ToText(value));
			}
			foreach (Member m in members)
			{
				if (m.IsAttribute)
					continue;
				object value = m.GetValue(o);
				if (value == null)
					continue;
				if (IsSimple(m.Type))
				{
					if (!IsDefault(m, value))
						writer.WriteElementString(m.XmlName, ToText(value));
				}
				else if (IsList(m.Type))
					WriteList(writer, m, (IList)value);
				else
					WriteObject(writer, m.XmlName, value, EncodeType(m, o, value));
			}
			writer.WriteEndElement();
		}

		private void WriteList(XmlWriter writer, Member m, IList list)
		{
			if (list.Count == 0)
				return;
			IMemberTypeEncoder encoder = list as IMemberTypeEncoder;
			Type elementType = GetElementType(m, list);
			writer.WriteStartElement(m.XmlName);
			foreach (object item in list)
			{
				if (item == null)
					continue;
				string name = encoder != null ? encoder.TypeToString(item) : null;
				if (name == null)
					name = (elementType != null ? elementType : item.GetType()).Name;
				if (IsSimple(item.GetType()))
					writer.WriteElementString(name, ToText(item));
				else
					WriteObject(writer, name, item, null);
			}
			writer.WriteEndElement();
		}

		/// <summary>The name written in the "type" attribute of a TypeSerialization member, or null.</summary>
		private static string EncodeType(Member m, object owner, object value)
		{
			TypeSerializationAttribute ts = (TypeSerializationAttribute)m.GetAttribute(typeof(TypeSerializationAttribute));
			if (ts == null)
				return null;
			switch (ts.Mode)
			{
				case TypeSerialization.FullName:
					return value.GetType().FullName;
				case TypeSerialization.AssemblyQualifiedName:
					return value.GetType().AssemblyQualifiedName;
				case TypeSerialization.Custom:
					IMemberTypeEncoder encoder = owner as IMemberTypeEncoder;
					return encoder != null ? encoder.TypeToString(value) : null;
			}
			return null;
		}
		#endregion

		#region reading
		private static object CreateInstance(Type type)
		{
			return Activator.CreateInstance(type, true);
		}

		private void ReadObject(XmlElement element, object o)
		{
			Member[] members = GetMembers(o.GetType());
			foreach (Member m in members)
			{
				if (!m.IsAttribute || !m.CanWrite)
					continue;
				XmlAttribute attribute = element.GetAttributeNode(m.XmlName);
				if (attribute != null)
					m.SetValue(o, FromText(attribute.Value, m.Type));
			}
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child == null)
					continue;
				Member m = null;
				foreach (Member candidate in members)
				{
					if (!candidate.IsAttribute && candidate.XmlName == child.LocalName)
					{
						m = candidate;
						break;
					}
				}
				// Elements no member takes (written by another version) are skipped.
				if (m == null)
					continue;

				if (IsSimple(m.Type))
				{
					if (m.CanWrite)
						m.SetValue(o, FromText(child.InnerText, m.Type));
				}
				else if (IsList(m.Type))
				{
					IList list = (IList)m.GetValue(o);
					if (list == null && m.CanWrite)
					{
						list = (IList)CreateInstance(m.Type);
						m.SetValue(o, list);
					}
					if (list != null)
						ReadList(child, m, list);
				}
				else
				{
					// An object already there (made by the owner's constructor) is filled in place
					// and set back, so setters that attach it to its owner run; otherwise one of
					// the written type is made.
					Type type = DecodeType(child, m, o);
					object value = m.GetValue(o);
					if (value == null || value.GetType() != type)
						value = CreateInstance(type);
					ReadObject(child, value);
					if (m.CanWrite)
						m.SetValue(o, value);
				}
			}
		}

		private void ReadList(XmlElement element, Member m, IList list)
		{
			IMemberTypeEncoder encoder = list as IMemberTypeEncoder;
			Type elementType = GetElementType(m, list);
			MethodInfo add = FindAdd(list.GetType());
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child == null)
					continue;
				Type type = encoder != null ? encoder.StringToType(child.LocalName) : null;
				if (type == null)
					type = elementType;
				// An item whose type cannot be told is skipped.
				if (type == null || type.IsAbstract)
					continue;
				object item;
				if (IsSimple(type))
					item = FromText(child.InnerText, type);
				else
				{
					item = CreateInstance(type);
					ReadObject(child, item);
				}
				// The list's own Add runs, so items are bound to their owner as when added in code.
				if (add != null && add.GetParameters()[0].ParameterType.IsInstanceOfType(item))
					add.Invoke(list, new object[] { item });
				else
					list.Add(item);
			}
		}

		/// <summary>The public one-argument Add of a list that takes a specific type, or null.</summary>
		private static MethodInfo FindAdd(Type listType)
		{
			foreach (MethodInfo method in listType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.Name == "Add" && method.GetParameters().Length == 1
					&& method.GetParameters()[0].ParameterType != typeof(object))
					return method;
			}
			return null;
		}

		/// <summary>The item type of a list member: its CollectionElementType, else what the list's Add takes.</summary>
		private static Type GetElementType(Member m, IList list)
		{
			CollectionElementTypeAttribute cet = (CollectionElementTypeAttribute)m.GetAttribute(typeof(CollectionElementTypeAttribute));
			if (cet != null)
				return cet.ElementType;
			MethodInfo add = FindAdd(list.GetType());
			return add != null ? add.GetParameters()[0].ParameterType : null;
		}

		/// <summary>The type named by the "type" attribute of a TypeSerialization member, else the member's type.</summary>
		private static Type DecodeType(XmlElement element, Member m, object owner)
		{
			TypeSerializationAttribute ts = (TypeSerializationAttribute)m.GetAttribute(typeof(TypeSerializationAttribute));
			XmlAttribute attribute = element.GetAttributeNode(TypeAttributeName);
			Type type = null;
			if (ts != null && attribute != null)
			{
				if (ts.Mode == TypeSerialization.Custom)
				{
					IMemberTypeEncoder encoder = owner as IMemberTypeEncoder;
					if (encoder != null)
						type = encoder.StringToType(attribute.Value);
				}
				else if (ts.Mode != TypeSerialization.None)
				{
					type = Type.GetType(attribute.Value);
					if (type == null)
						type = m.Type.Assembly.GetType(attribute.Value);
				}
			}
			return type != null ? type : m.Type;
		}
		#endregion
	}
}
