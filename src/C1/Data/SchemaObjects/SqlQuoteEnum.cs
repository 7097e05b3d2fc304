/*
 * Lists SQL quoting styles; None is zero, and brackets and quote characters follow.
 */
namespace C1.Data.SchemaObjects
{
    public enum SqlQuoteEnum
    {
        None = 0,
        Brackets,
        DoubleQuote,
        SingleQuote
    }
}
