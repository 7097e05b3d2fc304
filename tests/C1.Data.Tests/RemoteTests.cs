using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using App.Data;
using Xunit;

[assembly: RemoteServiceClass(typeof(C1.Data.Tests.RemoteTests.SalesService))]

namespace C1.Data.Tests
{
	/// <summary>Shares its collection with WebTests: both start application domains, one at a time.</summary>
	[Collection("Application domains")]
	public class RemoteTests
	{
		private static string s_url;
		// Set in the server's application domain only.
		private static bool s_isServer;

		/// <summary>The data library: the server loads it by class name, the client for the structure.</summary>
		public class RemoteSalesLibrary
		{
			public C1SchemaDef Schema = new C1SchemaDef();

			public RemoteSalesLibrary()
			{
				Schema.SetSchema(PgSchema.Build("remote"));
				// Only the server reaches the database: the client's copy points at none.
				if (!s_isServer)
					Schema.Schema.Connections["pg"].ConnectionString = "Host=127.0.0.1;Port=1";
			}
		}

		/// <summary>The service class the data library names with RemoteServiceClassAttribute.</summary>
		public class SalesService : RemoteDataService
		{
		}

		/// <summary>Runs in a second application domain: serves SalesService over HTTP on 127.0.0.1.</summary>
		public class ServerHost : MarshalByRefObject
		{
			public string Start(int port)
			{
				s_isServer = true;
				Hashtable props = new Hashtable();
				props["port"] = port;
				props["bindTo"] = props["machineName"] = "127.0.0.1";
				HttpChannel channel = new HttpChannel(props, null, null);
				ChannelServices.RegisterChannel(channel, false);
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(SalesService), "Sales.rem", WellKnownObjectMode.SingleCall);
				return channel.GetUrlsForUri("Sales.rem")[0];
			}
		}

		/// <summary>A client data set of the library, whose URL points at the server (port: C1TEST_REMOTE_PORT, 0 = any free one).</summary>
		private static C1DataSet NewClient()
		{
			if (s_url == null)
			{
				// The server's domain has the tests' directory and configuration file.
				AppDomainSetup setup = new AppDomainSetup();
				setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
				setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				AppDomain domain = AppDomain.CreateDomain("server", null, setup);
				ServerHost host = (ServerHost)domain.CreateInstanceAndUnwrap(typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
				string port = Environment.GetEnvironmentVariable("C1TEST_REMOTE_PORT");
				s_url = host.Start(string.IsNullOrEmpty(port) ? 0 : int.Parse(port));
			}
			C1DataSet dataSet = new C1DataSet();
			dataSet.SchemaClassName = typeof(RemoteSalesLibrary).FullName;
			dataSet.DataLibrary = typeof(RemoteSalesLibrary).Assembly.GetName().Name;
			dataSet.DataSetDef = "Sales";
			dataSet.DataLibraryUrl = s_url;
			return dataSet;
		}

		[Fact]
		public void ClientFillsAndUpdatesThroughRemoteService()
		{
			PgSchema.CreateTables("remote");
			C1DataSet dataSet = NewClient();
			dataSet.Fill();
			Assert.Equal(3, dataSet.TableViews["Customers"].Rows.Count);
			Assert.Equal("Bob", dataSet.TableViews["CustOrders"].Rows[2]["CName"]);
			// Views filled by name are each merged once.
			dataSet.Fill(new string[] { "Customers", "Orders" });
			Assert.Equal(3, dataSet.TableViews["Customers"].Rows.Count);

			C1DataTable customers = dataSet.TableViews["Customers"];
			customers.Rows[1]["Name"] = "Bobby";
			C1DataRow dee = customers.AddNew();
			dee["Id"] = 4;
			dee["Name"] = "Dee";
			dee.EndEdit();
			dataSet.TableViews["Orders"].Rows[0].Delete();
			dataSet.Update();
			Assert.Equal(new[] { "Ann Bobby Cy Dee 2" }, PgSchema.Query("SELECT string_agg(name, ' ' ORDER BY id) || ' ' || (SELECT count(*) FROM remote_ord) FROM remote_cust"));
			Assert.False(dataSet.HasChanges());

			// The filter travels to the server, whose pooled session fetches again.
			dataSet.Fill(new FilterCondition(dataSet, "Orders", "[Amount] > 150"), false);
			Assert.Single(dataSet.TableViews["Orders"].Rows);
			Assert.Equal("Bobby", dataSet.TableViews["CustOrders"].Rows[1]["CName"]);
		}

		[Fact]
		public void ServerUpdateConflictComesBackToClientRow()
		{
			PgSchema.CreateTables("remote");
			C1DataSet dataSet = NewClient();
			dataSet.Fill();
			PgSchema.Exec("UPDATE remote_cust SET name = 'Robert' WHERE id = 2");
			C1DataRow bob = dataSet.TableViews["Customers"].Rows[1];
			bob["Name"] = "Bobby";
			OperationFailureException error = Assert.Throws<OperationFailureException>(() => dataSet.Update());
			Assert.Equal(error.Message, bob.RowError);
			Assert.Equal(DataRowStateEnum.Modified, bob.RowState);
		}

		[Fact]
		public void ClientDynamicConnectionReplacesServerConnection()
		{
			C1DataSet dataSet = NewClient();
			dataSet.DynamicConnections.Add(PgSchema.CreateConnection(null, "pg", PgSchema.ConnectionString.Replace("Database=", "Database=remote_absent_")));
			DbAccessException error = Assert.Throws<DbAccessException>(() => dataSet.Fill());
			Assert.Contains("remote_absent_", error.Message);
		}

		[Fact]
		public void ClientFillsWithServiceRegisteredAsWellKnownClientType()
		{
			PgSchema.CreateTables("remote");
			C1DataSet dataSet = NewClient();
			// As a remoting configuration file does; the client then makes no local service instance.
			RemotingConfiguration.RegisterWellKnownClientType(typeof(SalesService), dataSet.DataLibraryUrl);
			dataSet.Fill();
			Assert.Equal(3, dataSet.TableViews["Customers"].Rows.Count);
		}
	}
}
