/*
 * Lists the table names of the schema behind a C1DataView's data set. A view without a data set,
 * or a data set that still has no schema after EnsureSchema, leaves the list empty.
 */
using System.Collections;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>Offers the tables of the data set's schema (C1DataView.TableName).</summary>
	public class ViewEntityNameEditor : NameListEditor
	{
		protected override void AddNames(object instance, IList names)
		{
			C1DataView view = instance as C1DataView;
			if (view == null || view.DataSet == null)
			{
				return;
			}
			view.DataSet.EnsureSchema();
			if (view.DataSet.Schema != null)
			{
				foreach (Table table in view.DataSet.Schema.Tables)
				{
					names.Add(table.Name);
				}
			}
		}
	}
}
