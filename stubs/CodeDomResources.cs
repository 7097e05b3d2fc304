// Stand-in for CodeDomSerializerBase.SerializePropertiesToResources of System.Design, which Mono's
// System.Design leaves unimplemented (it throws NotImplementedException). Where the framework's
// method is missing, each property that the filter selects is written to the resources of the
// designed document (the host's IResourceService) under "<component name>.<property name>", once
// per save however often the serializer runs, and the code that reads them declares, once, the
// local "resources" over the class's resources.
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Resources;

namespace App.Data.Design
{
	public partial class SchemaDefCodeDomSerializer
	{
		private new void SerializePropertiesToResources(IDesignerSerializationManager manager, CodeStatementCollection statements, object value, Attribute[] filter)
		{
			try
			{
				base.SerializePropertiesToResources(manager, statements, value, filter);
				return;
			}
			catch (NotImplementedException)
			{
			}
			IResourceWriter writer = ((IResourceService) manager.GetService(typeof(IResourceService))).GetResourceWriter(CultureInfo.InvariantCulture);
			if (manager.Context[typeof(IResourceWriter)] == null)
			{
				manager.Context.Append(writer);
				manager.Context.Append(new HashSet<string>());   // the names written in this save
				// The designed class bears the root component's name.
				string className = ((IDesignerHost) manager.GetService(typeof(IDesignerHost))).RootComponent.Site.Name;
				statements.Insert(0, new CodeVariableDeclarationStatement(typeof(ComponentResourceManager), "resources",
					new CodeObjectCreateExpression(typeof(ComponentResourceManager), new CodeTypeOfExpression(className))));
			}
			HashSet<string> written = (HashSet<string>) manager.Context[typeof(HashSet<string>)];
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(value, filter))
			{
				string name = ((IComponent) value).Site.Name + "." + property.Name;
				if (written.Add(name))
					writer.AddResource(name, property.GetValue(value));
			}
		}
	}
}
