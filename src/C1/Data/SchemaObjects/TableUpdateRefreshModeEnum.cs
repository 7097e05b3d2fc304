using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Lists refresh-after-update modes; Always is zero, followed by Never and IfPossible.
	/// </summary>
	public enum TableUpdateRefreshModeEnum
	{
		Always = 0,
		Never,
		IfPossible
	}
}
