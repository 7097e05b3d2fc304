/*
 * Lists auto-increment scopes, with None as the zero value and ClientAndServer combining both.
 */
using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	public enum AutoIncrementEnum
	{
		None = 0,
		Client,
		Server,
		ClientAndServer
	}
}
