/*
 * Lists referential integrity rules; Cascade is zero and therefore the default value.
 */
namespace C1.Data.SchemaObjects
{
	public enum ReferentialIntegrityRuleEnum
	{
		Cascade = 0,
		None,
		SetDefault,
		SetNull,
	}
}
