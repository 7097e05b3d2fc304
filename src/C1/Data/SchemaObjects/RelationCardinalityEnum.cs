/*
 * Lists two cardinalities, each serialized to XML under its own name.
 */
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	public enum RelationCardinalityEnum
	{
		[ XmlEnum("OneToMany") ]
		OneToMany = 0,
		[ XmlEnum("ManyToOne") ]
		ManyToOne,
	}
}
