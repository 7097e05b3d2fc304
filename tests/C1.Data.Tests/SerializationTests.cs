/*
 * Builds one schema with a connection of every kind, two tables, a relation and a data set
 * definition, then saves it and loads it back through a file or a UTF-8 memory stream. The tests
 * check that objects, property values and cross references come back as instances inside the
 * loaded schema. The same builder feeds tests of the version check, composite tables, a
 * connection's derived dialect, copy and paste between schemas through the clipboard, and cloning
 * a connection. Each test builds its own schema, so the tests share no state.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using App.Data;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	public class SerializationTests
	{
		/// <summary>
		/// Adds a table, bound to the connection, whose logical name and source table name are both
		/// name. It has an int primary key field key and one more field, other, of type otherType.
		/// Each field joins the table by being constructed with it, so neither field object is
		/// added explicitly.
		/// </summary>
		private static DbTable AddTable(Schema schema, Connection connection, string name, string key, string other, Type otherType)
		{
			DbTable table = new DbTable(schema);
			table.Name = name;
			table.DbTableName = name;
			table.Connection = connection;
			DbTableField keyField = new DbTableField(table);
			keyField.Name = key;
			keyField.DbFieldName = key;
			keyField.Type = typeof(int);
			keyField.PrimaryKey = true;
			DbTableField field = new DbTableField(table);
			field.Name = other;
			field.DbFieldName = other;
			field.Type = otherType;
			return table;
		}

		/// <summary>Two tables, a relation with a join, a connection of each kind and a data set definition.</summary>
		private static Schema BuildSchema()
		{
			// Six connections are created here in all, and ConnectionCloneIsADetachedCopy relies
			// on that count. Only Northwind gets a connection string, and both tables bind to it.
			Schema schema = new Schema();
			C1OleDbConnection oleDb = new C1OleDbConnection(schema);
			oleDb.Name = "Northwind";
			oleDb.ConnectionString = "Provider=SQLOLEDB;Data Source=localhost";
			new C1SqlServerConnection(schema).Name = "SqlServer";
			new C1OracleConnection(schema).Name = "Oracle";
			new C1MSOracleConnection(schema).Name = "MSOracle";
			new C1BorlandDPConnection(schema).Name = "Borland";
			C1CustomConnection custom = new C1CustomConnection(schema);
			custom.Name = "Custom";
			custom.CustomProviderInfo.AssemblyName = "Npgsql";

			DbTable customers = AddTable(schema, oleDb, "Customers", "CustomerID", "CompanyName", typeof(string));
			DbTable orders = AddTable(schema, oleDb, "Orders", "OrderID", "CustomerID", typeof(int));
			TableField company = customers.Fields["CompanyName"];
			company.ConstraintExpression = "Len([CompanyName]) > 0";
			company.ConstraintErrorDescription = "A company needs a name.";
			company.CalculationExpression = "Trim([CompanyName])";
			// Set to 120 so the reload test can find the value again on the loaded table.
			customers.DesignInfo.Left = 120;

			SimpleRelation relation = new SimpleRelation(customers, orders);
			relation.Name = "CustomersOrders";
			relation.DeleteCascadeRule = ReferentialIntegrityRuleEnum.Cascade;
			// The join is attached by being constructed on relation.Joins. It links
			// Customers.CustomerID to the Orders field of the same name, and AddTable gave that
			// field type int on both sides.
			JoinCondition join = new JoinCondition(relation.Joins);
			join.ParentField = customers.Fields["CustomerID"];
			join.ChildField = orders.Fields["CustomerID"];

			DataSetDef dataSetDef = new DataSetDef(schema);
			dataSetDef.Name = "CustomerOrders";
			// The view relation names the schema relation. Its two ends are table views that
			// PgSchema.AddView adds to this definition under their tables' names, so the loaded
			// definition can look them up as Customers and Orders.
			ViewRelation viewRelation = new ViewRelation(dataSetDef, relation);
			viewRelation.Name = "CustomersOrders";
			viewRelation.Parent = PgSchema.AddView(dataSetDef, customers, customers.Name);
			viewRelation.Child = PgSchema.AddView(dataSetDef, orders, orders.Name);
			return schema;
		}

		/// <summary>
		/// Saves into a memory stream and decodes the bytes as UTF-8 so two schemas can be compared
		/// as text. LoadFromString reverses it.
		/// </summary>
		private static string SaveToString(Schema schema)
		{
			MemoryStream stream = new MemoryStream();
			schema.Save(stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		private static Schema LoadFromString(string text)
		{
			return Schema.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)));
		}

		[Fact]
		public void SchemaSavedToFileLoadsWithSameObjectsPropertiesAndLinks()
		{
			Schema schema = BuildSchema();
			string path = Path.GetTempFileName();
			try
			{
				// These are the path overloads of Save and Load; SaveToString and LoadFromString
				// use the stream overloads.
				schema.Save(path);
				Schema loaded = Schema.Load(path);

				// Saving the loaded schema again writes the same text: nothing was lost on the way.
				Assert.Equal(SaveToString(schema), SaveToString(loaded));
				Assert.IsType<C1MSOracleConnection>(loaded.Connections["MSOracle"]);
				Assert.Equal("Npgsql", ((C1CustomConnection)loaded.Connections["Custom"]).CustomProviderInfo.AssemblyName);
				DbTable customers = (DbTable)loaded.Tables["Customers"];
				// Assert.Same checks that each reference resolves to the object inside the loaded
				// schema, not merely to an equal copy.
				Assert.Same(loaded, customers.Schema);
				Assert.Same(loaded.Connections["Northwind"], customers.Connection);
				Assert.Equal("CustomerID", customers.PrimaryKey);
				Assert.Equal(120, customers.DesignInfo.Left);
				TableField company = customers.Fields["CompanyName"];
				Assert.Same(customers, company.Table);
				Assert.Equal(typeof(string), company.Type);
				Assert.Equal("A company needs a name.", company.ConstraintErrorDescription);
				Assert.Equal("Trim([CompanyName])", company.CalculationExpression);

				SimpleRelation relation = (SimpleRelation)loaded.Relations["CustomersOrders"];
				Assert.Same(customers, relation.Parent);
				Assert.Equal(ReferentialIntegrityRuleEnum.Cascade, relation.DeleteCascadeRule);
				Assert.Same(customers.Fields["CustomerID"], relation.Joins[0].ParentField);
				Assert.Same(loaded.Tables["Orders"].Fields["CustomerID"], relation.Joins[0].ChildField);

				DataSetDef dataSetDef = loaded.DataSetDefs["CustomerOrders"];
				TableView customerView = dataSetDef.TableViews["Customers"];
				Assert.Same(customers, customerView.Table);
				Assert.Same(company, customerView.Fields["CompanyName"].TableField);
				Assert.Same(relation, dataSetDef.ViewRelations[0].Relation);
				Assert.Same(customerView, dataSetDef.ViewRelations[0].Parent);
				Assert.Same(dataSetDef.TableViews["Orders"], dataSetDef.ViewRelations[0].Child);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void NewerVersionIsRefusedAndOlderLoads()
		{
			string text = SaveToString(BuildSchema());
			// The saved text carries the marker VERSION86:. Raising it to 87 must make loading
			// throw, while lowering it to 85 must still load with the links intact.
			Assert.Throws<SchemaException>(() => LoadFromString(text.Replace("VERSION86:", "VERSION87:")));

			Schema older = LoadFromString(text.Replace("VERSION86:", "VERSION85:"));
			Assert.Same(older.Tables["Customers"], older.Relations["CustomersOrders"].Parent);
		}

		[Fact]
		public void CompositeTableKeepsItsDefinitionAndLinks()
		{
			Schema schema = BuildSchema();
			// The composite table is added on top of BuildSchema, so its definition views, fields
			// and relation go through the save and load along with the usual objects.
			CompositeTable composite = new CompositeTable(schema);
			composite.Name = "CustomerList";
			CompositeDefView view = new CompositeDefView(composite.CompositeTableDef, schema.Tables["Customers"]);
			view.Name = "Customer";
			// RetrieveFields fills the view's fields from its table; the next lines need
			// CompanyName to be there.
			view.RetrieveFields();
			CompositeTableField field = new CompositeTableField(composite);
			field.Name = "Company";
			field.TableViewField = view.Fields["CompanyName"];
			// Relations[0] is CustomersOrders, the only relation BuildSchema adds. The composite
			// relation joins it from the composite table to Orders.
			CompositeRelation relation = new CompositeRelation((SimpleRelation)schema.Relations[0], composite, schema.Tables["Orders"]);
			relation.Name = "ListOrders";
			relation.ParentTableView = view;

			Schema loaded = LoadFromString(SaveToString(schema));

			CompositeTable table = (CompositeTable)loaded.Tables["CustomerList"];
			// After loading, the definition points back to its owning table, and its view keeps
			// its CompositeDefView type.
			Assert.Same(table, table.CompositeTableDef.CompositeTable);
			TableView loadedView = table.CompositeTableDef.TableViews["Customer"];
			Assert.IsType<CompositeDefView>(loadedView);
			Assert.Same(loaded.Tables["Customers"], loadedView.Table);
			Assert.Same(loadedView.Fields["CompanyName"], ((CompositeTableField)table.Fields["Company"]).TableViewField);
			CompositeRelation loadedRelation = (CompositeRelation)loaded.Relations["ListOrders"];
			Assert.Same(loaded.Relations["CustomersOrders"], loadedRelation.SimpleRelation);
			Assert.Same(loadedView, loadedRelation.ParentTableView);
		}

		[Fact]
		public void LoadedConnectionStillTakesItsDialectFromItsConnectionString()
		{
			// The dialect of Northwind was derived from its connection string, not set by the user.
			Schema loaded = LoadFromString(SaveToString(BuildSchema()));
			Connection connection = loaded.Connections["Northwind"];
			// SQLOLEDB in Northwind's string leads to DefaultInInsertValues being true. IsChanged
			// being false shows the value was not marked as set by hand.
			Assert.True(connection.SqlInfo.DefaultInInsertValues);
			Assert.False(connection.SqlInfo.IsChanged);

			// Switching to the Jet provider turns the derived setting to false, so the loaded
			// connection still follows its connection string.
			connection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=nw.mdb";
			Assert.False(connection.SqlInfo.DefaultInInsertValues);
		}

		[Fact]
		public void ClipboardPastesTablesAndRelationIntoAnotherSchema()
		{
			Schema source = BuildSchema();
			Schema target = new Schema();
			// The target already has a connection named Northwind, and the pasted tables end up
			// bound to it rather than to the source's connection object.
			new C1OleDbConnection(target).Name = "Northwind";

			SchemaClipboard clipboard = new SchemaClipboard();
			// Tables are pasted before the relation, so the relation's parent and child can be
			// found among the target's tables when it is pasted.
			clipboard.CopyEntities(new ArrayList { source.Tables["Customers"], source.Tables["Orders"] });
			clipboard.Paste(target, target.Tables);
			clipboard.CopyRelationships(new ArrayList { source.Relations["CustomersOrders"] });
			clipboard.Paste(target, target.Relations);

			DbTable customers = (DbTable)target.Tables["Customers"];
			Assert.NotSame(source.Tables["Customers"], customers);
			Assert.Same(target, customers.Schema);
			Assert.Same(target.Connections["Northwind"], customers.Connection);
			Assert.Equal("Len([CompanyName]) > 0", customers.Fields["CompanyName"].ConstraintExpression);
			SimpleRelation relation = (SimpleRelation)target.Relations["CustomersOrders"];
			Assert.Same(customers, relation.Parent);
			Assert.Same(target.Tables["Orders"].Fields["CustomerID"], relation.Joins[0].ChildField);
			// Copying leaves the source relation linked to the source tables.
			Assert.Same(source.Tables["Customers"], source.Relations["CustomersOrders"].Parent);
		}

		[Fact]
		public void ConnectionCloneIsADetachedCopy()
		{
			Schema schema = BuildSchema();
			Connection original = schema.Connections["Oracle"];
			// A connection string is set so the test can check that the clone carries it.
			original.ConnectionString = "Data Source=orcl";

			Connection copy = (Connection)original.Clone();

			Assert.IsType<C1OracleConnection>(copy);
			Assert.NotSame(original, copy);
			Assert.Equal("Oracle", copy.Name);
			Assert.Equal("Data Source=orcl", copy.ConnectionString);
			Assert.Equal(SqlSyntaxEnum.Oracle, copy.SqlInfo.Syntax);
			// The clone's SqlInfo points back to the clone, not to the original.
			Assert.Same(copy, copy.SqlInfo.Connection);
			Assert.Null(copy.Schema);
			// BuildSchema made six connections, so the count shows the clone was not added to the
			// schema.
			Assert.Equal(6, schema.Connections.Count);
		}
	}
}
