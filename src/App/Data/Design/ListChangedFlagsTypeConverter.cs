/*
 * Binds the ListChangedFlags enum to FlagsConverter, passing the ListChangedFlagOptions row table.
 */
namespace App.Data.Design
{
	using App.Util.Design;

	internal class ListChangedFlagsTypeConverter : FlagsConverter
	{
		public ListChangedFlagsTypeConverter() : base(typeof(ListChangedFlags), MessageStrings.ListChangedFlagOptions)
		{
		}
	}
}
