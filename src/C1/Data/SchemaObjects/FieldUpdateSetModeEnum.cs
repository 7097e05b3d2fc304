/*
 * Lists when an updated field is set; Always is implicitly zero.
 */
namespace C1.Data.SchemaObjects
{
	public enum FieldUpdateSetModeEnum
	{
		Always,
		Never,
		IfChanged,
	}
}
