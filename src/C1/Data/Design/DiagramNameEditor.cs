/*
 * Fills a designer name list with the names of the data set definitions in the schema behind the
 * edited component. That component is either a C1DataSet or a C1DataSetLogic that has a schema
 * component; any other instance, or a missing schema, adds no names.
 */
using System.Collections;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>Offers the data set definitions of the schema (C1DataSet.DataSetDef, C1DataSetLogic.DataSetDef).</summary>
	public class DiagramNameEditor : NameListEditor
	{
		protected override void AddNames(object instance, IList names)
		{
			Schema schema = null;
			C1DataSet dataSet = instance as C1DataSet;
			C1DataSetLogic logic = instance as C1DataSetLogic;
			if (dataSet != null)
			{
				dataSet.EnsureSchema();
				schema = dataSet.Schema;
			}
			else if (logic != null && logic.SchemaComponent != null)
			{
				schema = logic.SchemaComponent.Schema;
			}
			if (schema != null)
			{
				// Names are added in the schema's own order, and duplicates are not filtered.
				foreach (Diagram diagram in schema.DataSetDefs)
				{
					names.Add(diagram.Name);
				}
			}
		}
	}
}
