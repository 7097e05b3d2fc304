using System.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
    /// <summary>
    /// Lists how rows are located on update; AllFields is zero.
    /// </summary>
    public enum TableUpdateLocateModeEnum
    {
		AllFields = 0,
        PrimaryKey,
		PrimaryKeyAndChangedFields
    }
}
