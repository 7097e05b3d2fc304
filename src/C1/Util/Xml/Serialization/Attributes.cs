using System;

namespace C1.Util.Xml.Serialization
{
	/// <summary>Names the type of the elements of a collection property, which the serializer creates when it reads one.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class CollectionElementTypeAttribute : Attribute
	{
		private Type _elementType;

		public CollectionElementTypeAttribute(Type elementType)
		{
			_elementType = elementType;
		}

		public Type ElementType
		{
			get { return _elementType; }
		}
	}

	/// <summary>How the serializer writes the type of a member's value.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TypeSerializationAttribute : Attribute
	{
		private TypeSerialization _mode;

		public TypeSerializationAttribute(TypeSerialization mode)
		{
			_mode = mode;
		}

		public TypeSerialization Mode
		{
			get { return _mode; }
		}
	}
}
