/*
 * Designer code serializer that produces the standard component statements, writes
 * schema-definition properties to resources, and replaces any existing assignment to
 * SerializedSchemaXML. The new assignment loads the schema at run time by calling the component's
 * GetSchemaFromResources. Deserialization is passed straight to the serializer registered for
 * Component.
 */
using System;
using System.ComponentModel.Design;
using System.ComponentModel;
using App.Data;

namespace App.Data.Design
{
	using System;
	using System.CodeDom;
	using System.ComponentModel.Design.Serialization;
	using System.ComponentModel;

	/// <include file='Doc/SchemaDefCodeDomSerializer.uex' path='docs/doc[@for="SchemaDefCodeDomSerializer"]'/>
	public partial class SchemaDefCodeDomSerializer : CodeDomSerializer
	{

		/// <include file='Doc/SchemaDefCodeDomSerializer.uex' path='docs/doc[@for="SchemaDefCodeDomSerializer.Deserialize"]'/>
		public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
		{
			CodeDomSerializer baseSerializer = GetBaseComponentSerializer(manager);
			return baseSerializer.Deserialize(manager, codeObject);
		}

		/// <include file='Doc/SchemaDefCodeDomSerializer.uex' path='docs/doc[@for="SchemaDefCodeDomSerializer.Serialize"]'/>
		public override object Serialize(IDesignerSerializationManager manager, object value)
		{
			// Base serialization runs first; a value that is not a component, or is not sited,
			// gets that output unchanged, since the added code needs Site.Name.
			IComponent component = value as IComponent;
			object serializedObject = GetBaseComponentSerializer(manager).Serialize(manager, value);
			if (component == null || (component.Site == null))
			{
				return serializedObject;
			}
			CodeStatementCollection statements = serializedObject as CodeStatementCollection;
			// Properties marked with SchemaDefPropertyAttribute are sent to the resource file
			// rather than to inline code.
			SerializePropertiesToResources(manager, statements, component, new Attribute[] { new SchemaDefPropertyAttribute() });

			CodeExpression assignValue = GetResourceInvokeExpression(manager, component);

			// assignment
			CodeThisReferenceExpression componentValue = new CodeThisReferenceExpression();
			// Together these build the target this.<site name>.SerializedSchemaXML for the new
			// assignment.
			CodeFieldReferenceExpression indexedProperty = new CodeFieldReferenceExpression(componentValue, component.Site.Name);
			CodePropertyReferenceExpression assignTarget = new CodePropertyReferenceExpression(indexedProperty, "SerializedSchemaXML");
			CodeAssignStatement assignStatement = new CodeAssignStatement(assignTarget, assignValue);

			// Removes at most one existing SerializedSchemaXML assignment. The break also stops
			// enumeration right after Remove, which would otherwise invalidate the collection's
			// enumerator.
			foreach (Object o in statements)
			{
				CodeAssignStatement assignStatement2 = o as CodeAssignStatement;
				if (assignStatement2 != null)
				{
					CodePropertyReferenceExpression left = assignStatement2.Left as CodePropertyReferenceExpression;
					if (left != null)
					{
						if (left.PropertyName == "SerializedSchemaXML")
						{
							statements.Remove(assignStatement2);
							break;
						}
					}

				}
			}

			// Appended after all other statements, so the schema assignment runs last in the
			// generated initialization code.
			statements.Add(assignStatement);

			return statements;
		}

		CodeDomSerializer GetBaseComponentSerializer(IDesignerSerializationManager manager)
		{
			return (CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer));
		}

		/// <summary>
		/// Builds a call of the form component.GetSchemaFromResources(resources, "siteName", this).
		/// The resources argument refers to a variable only by name; nothing here declares it.
		/// </summary>
		CodeExpression GetResourceInvokeExpression(IDesignerSerializationManager manager, IComponent component)
		{
			// Set up the invoke expression
			CodeVariableReferenceExpression resources = new CodeVariableReferenceExpression("resources");
			CodePrimitiveExpression primitiveStart = new CodePrimitiveExpression(component.Site.Name);
			CodeThisReferenceExpression sender = new CodeThisReferenceExpression();

			// Create a reference to the component
			CodeExpression componentRef = this.SerializeToReferenceExpression(manager, component);
			CodeMethodReferenceExpression methodRef = new CodeMethodReferenceExpression(componentRef, "GetSchemaFromResources");
			CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(methodRef);

			invoke.Parameters.Add(resources);
			invoke.Parameters.Add(primitiveStart);
			invoke.Parameters.Add(sender);
			return (CodeExpression)invoke;
		}


	}
}
