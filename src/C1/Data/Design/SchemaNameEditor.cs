using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using App.Data;

namespace C1.Data.Design
{
	/// <summary>
	/// Offers the names of the C1SchemaDef components in the open documents (C1SchemaRef.SchemaDef),
	/// where C1SchemaRef looks for the one it names.
	/// </summary>
	public class SchemaNameEditor : NameListEditor
	{
		protected override void AddNames(object instance, IList names)
		{
			C1SchemaRef schemaRef = instance as C1SchemaRef;
			if (schemaRef == null || schemaRef.Site == null)
			{
				return;
			}
			IDesignerEventService des = schemaRef.Site.GetService(typeof(IDesignerEventService)) as IDesignerEventService;
			if (des == null)
			{
				return;
			}
			foreach (IDesignerHost host in des.Designers)
			{
				foreach (IComponent component in host.Container.Components)
				{
					if (component is C1SchemaDef && component.Site != null && !names.Contains(component.Site.Name))
					{
						names.Add(component.Site.Name);
					}
				}
			}
		}
	}
}
