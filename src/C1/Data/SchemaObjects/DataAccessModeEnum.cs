/*
 * Lists four data access modes; Static is zero, and three Virtual variants follow.
 */
namespace C1.Data.SchemaObjects
{
	public enum DataAccessModeEnum
	{
		Static = 0,
		Virtual,
		VirtualUnlimited,
		VirtualAutomatic
    }
}
