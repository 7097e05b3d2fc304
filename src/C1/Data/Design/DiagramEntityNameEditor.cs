using System.Collections;
using App.Data;

namespace C1.Data.Design
{
	/// <summary>Offers the table views of the data set's definition (C1DataTableSource.TableView).</summary>
	public class DiagramEntityNameEditor : NameListEditor
	{
		protected override void AddNames(object instance, IList names)
		{
			C1DataTableSource tableSource = instance as C1DataTableSource;
			if (tableSource != null)
			{
				AddTableViews(tableSource.DataSet, names);
			}
		}
	}
}
