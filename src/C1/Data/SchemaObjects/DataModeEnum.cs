/*
 * Lists three data modes, with Bound as the zero value.
 */
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	public enum DataModeEnum
	{
		Bound = 0,
		SqlBased,
		Unbound
	}
}
