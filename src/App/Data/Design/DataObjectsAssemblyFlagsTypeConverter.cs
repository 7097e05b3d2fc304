/*
 * Binds the DataObjectsAssemblyFlags enum to FlagsConverter, passing the AssemblyFlagOptions row
 * table.
 */
namespace App.Data.Design
{
	using App.Util.Design;

	internal class DataObjectsAssemblyFlagsTypeConverter : FlagsConverter
	{
		public DataObjectsAssemblyFlagsTypeConverter() : base(typeof(DataObjectsAssemblyFlags), MessageStrings.AssemblyFlagOptions)
		{ 
		}
	}
}
