using System;
using System.ComponentModel.Design;
using App.Data;
using C1.Data.SchemaObjects;

namespace C1.Data.Design
{
	/// <summary>
	/// Designer of C1SchemaRef: besides the About verb, a verb creates the business logic components
	/// of the schema the component refers to, a C1TableLogic for each table and a C1DataSetLogic for
	/// each data set definition that has none yet, each named after what it serves.
	/// </summary>
	public class SchemaComponentDesigner : C1DataComponentDesigner
	{
		private DesignerVerb m_logicVerb;

		public override DesignerVerbCollection Verbs
		{
			get
			{
				DesignerVerbCollection result = base.Verbs;
				if (m_logicVerb == null)
				{
					m_logicVerb = new DesignerVerb(DesignResources.CreateBusinessLogicMenu, new EventHandler(OnCreateLogic));
				}
				if (result.IndexOf(m_logicVerb) == -1)
					result.Add(m_logicVerb);
				return result;
			}
		}

		private void OnCreateLogic(object sender, EventArgs e)
		{
			C1SchemaRef schemaRef = (C1SchemaRef) Component;
			// A C1SchemaDef missing from the open documents is reported.
			C1SchemaDef schemaDef = DesignTimeHelper.FindSchemaDef(schemaRef, true);
			IDesignerHost host = (IDesignerHost) GetService(typeof(IDesignerHost));
			if (schemaDef == null || host == null)
			{
				return;
			}
			DesignerTransaction transaction = host.CreateTransaction(DesignResources.CreateBusinessLogicMenu);
			try
			{
				foreach (Table table in schemaDef.Schema.Tables)
				{
					if (schemaRef.FindTableLogic(table.Name) == null)
					{
						C1TableLogic logic = (C1TableLogic) host.CreateComponent(typeof(C1TableLogic));
						logic.Table = table.Name;
						Attach(logic, schemaRef);
					}
				}
				foreach (Diagram diagram in schemaDef.Schema.DataSetDefs)
				{
					if (schemaRef.FindDataSetLogic(diagram.Name) == null)
					{
						C1DataSetLogic logic = (C1DataSetLogic) host.CreateComponent(typeof(C1DataSetLogic));
						logic.DataSetDef = diagram.Name;
						Attach(logic, schemaRef);
					}
				}
			}
			finally
			{
				transaction.Commit();
			}
		}

		private static void Attach(BaseLogic logic, SchemaBase schemaComponent)
		{
			logic.SchemaComponent = schemaComponent;
			DesignTimeHelper.SetName(logic);
		}
	}
}
