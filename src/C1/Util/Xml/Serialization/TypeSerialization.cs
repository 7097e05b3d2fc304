/*
 * Lists how a type is written: none, full name, assembly-qualified name, or custom.
 */
namespace C1.Util.Xml.Serialization
{
    public enum TypeSerialization
    {
		None = 0,
		FullName,
		AssemblyQualifiedName,
		Custom
	}
}
