/*
 * Three-state choice in which Yes, not Default, is the zero value.
 */
namespace C1.Data.SchemaObjects
{
    public enum YesNoDefaultEnum
    {
        Yes = 0,
        No,
        Default
    }
}
