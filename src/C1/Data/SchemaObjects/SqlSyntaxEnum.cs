/*
 * Lists SQL syntax kinds: SQL2 is zero, Oracle is one and SQL1 is two.
 */
namespace C1.Data.SchemaObjects
{
    public enum SqlSyntaxEnum
    {
        SQL2 = 0,
        Oracle,
		SQL1
    }
}
