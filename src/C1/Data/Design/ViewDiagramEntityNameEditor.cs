using System.Collections;
using App.Data;

namespace C1.Data.Design
{
	/// <summary>Offers the table views of the data set's definition (C1DataView.TableViewName).</summary>
	public class ViewDiagramEntityNameEditor : NameListEditor
	{
		protected override void AddNames(object instance, IList names)
		{
			C1DataView view = instance as C1DataView;
			if (view != null)
			{
				AddTableViews(view.DataSet, names);
			}
		}
	}
}
