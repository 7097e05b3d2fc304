/*
 * Checks that a C1DataSet works inside a Web Forms page hosted in its own application domain, and
 * that the schema's object pool hands out, refuses and takes back diagram sessions. It also checks
 * that Fill draws both rows and pending changes from a custom cache. The web test writes a
 * temporary application root and serves sales.aspx through ApplicationHost several times. Each
 * request builds the schema from resources, fills through the pool and prints the session's
 * identity hash, so requests can be compared. The cache test stores a CachedDataSet serialized and
 * replays changes taken from one data set into another.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using App.Data;
using C1.Data.Internal;
using C1.Data.SchemaObjects;
using Xunit;

namespace C1.Data.Tests
{
	[Collection("Application domains")]
	public class WebTests
	{
		/// <summary>The page's resources: the schema the designer stored there as XML.</summary>
		public class SalesPageResources : ResourceManager
		{
			public override object GetObject(string name)
			{
				// The schema is rebuilt and saved on every call; only the designer's key gets the
				// XML text, and any other name gets null.
				MemoryStream xml = new MemoryStream();
				PgSchema.Build("webw").Save(xml);
				return name == "c1SchemaDef1.SerializedSchemaXML" ? new StreamReader(new MemoryStream(xml.ToArray())).ReadToEnd() : null;
			}
		}

		/// <summary>A data set that takes its session from the schema's pool, as a web data set does.</summary>
		public class PooledDataSet : C1DataSet
		{
			protected override DiagramSession GetDiagramSession()
			{
				// The session comes from the pool keyed to this data set and its definition,
				// looked up by the DataSetDef name.
				return SchemaDef.ObjectPool.GetDiagramSessionFromPool(this, SchemaDef, (DataSetDef)SchemaDef.Schema.DataSetDefs[DataSetDef]);
			}
		}

		/// <summary>A Web Forms page with a C1SchemaDef and a C1DataSet set up as the designer writes it; it shows the customers.</summary>
		public class SalesPage : Page
		{
			private C1SchemaDef c1SchemaDef1;
			private PooledDataSet c1DataSet1;
			private GridView grid = new GridView();

			protected override void OnInit(EventArgs e)
			{
				ResourceManager resources = new SalesPageResources();
				c1SchemaDef1 = new C1SchemaDef();
				// The schema is loaded before c1DataSet1 gets this SchemaDef, because
				// GetDiagramSession reads SchemaDef.Schema.
				c1SchemaDef1.SerializedSchemaXML = c1SchemaDef1.GetSchemaFromResources(resources, "c1SchemaDef1", this);
				c1DataSet1 = new PooledDataSet();
				c1DataSet1.SchemaDef = c1SchemaDef1;
				c1DataSet1.DataSetDef = "Sales";
				c1DataSet1.WebPage = this;
				// The grid joins the control tree during init, so it already exists when OnLoad
				// binds and renders it.
				Controls.Add(grid);
				base.OnInit(e);
			}

			protected override void OnLoad(EventArgs e)
			{
				c1DataSet1.Fill();
				grid.DataSource = c1DataSet1.TableViews["Customers"];
				grid.DataBind();
				// RuntimeHelpers.GetHashCode ignores any override, so equal numbers across
				// requests point to the same session object being reused.
				Controls.Add(new LiteralControl("<p>session " + RuntimeHelpers.GetHashCode(c1DataSet1.DiagramSession) + "</p>"));
				base.OnLoad(e);
			}

			protected override void OnUnload(EventArgs e)
			{
				// The data set is disposed at the end of every request; the test then expects the
				// next request to show the same session.
				c1DataSet1.Dispose();
				base.OnUnload(e);
			}
		}

		/// <summary>Runs in the web application's domain and serves a request there.</summary>
		public class WebHost : MarshalByRefObject
		{
			public string Get(string page)
			{
				StringWriter output = new StringWriter();
				// The empty query string and the StringWriter capture the whole response body as
				// text.
				HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", output));
				return output.ToString();
			}
		}

		/// <summary>A web application under Mono's System.Web: web.config maps sales.aspx to SalesPage, bin holds the tests' assemblies.</summary>
		private static WebHost s_host;

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int symlink(string target, string path);

		private static string Get()
		{
			// The host and its application domain are created once and reused by every later
			// request.
			if (s_host == null)
			{
				string root = Path.Combine(Path.GetTempPath(), "c1web" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(root);
				File.WriteAllText(Path.Combine(root, "web.config"), "<configuration><system.web><httpHandlers><add verb=\"*\" path=\"sales.aspx\" type=\""
					+ typeof(SalesPage).AssemblyQualifiedName + "\"/></httpHandlers></system.web></configuration>");
				// The bin entry is a symbolic link to the test's base directory, so the web domain
				// loads the same assemblies without copying them.
				symlink(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(root, "bin"));
				// CreateApplicationHost creates WebHost inside the new domain, and the returned
				// proxy forwards Get calls there.
				s_host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
			}
			return s_host.Get("sales.aspx");
		}

		[Fact]
		public void PageFillsAndShowsRowsSharingPooledSession()
		{
			// The tables are created under the prefix webw; the later assertions expect rows 1 Ann
			// and 2 Bob.
			PgSchema.CreateTables("webw");
			// The first request of the evaluation copy comes within 10 seconds of its first data set.
			Assert.Contains(MessageStrings.EvaluationModeExceptionMessage, Get());

			string second = Get();
			Assert.Contains("<td>1</td><td>Ann</td>", second);
			Assert.Contains("<td>2</td><td>Bob</td>", second);
			// The row changes between requests, so the third page showing Bobby proves each
			// request reads the database again.
			PgSchema.Exec("UPDATE webw_cust SET name = 'Bobby' WHERE id = 2");
			string third = Get();
			Assert.Contains("<td>2</td><td>Bobby</td>", third);
			Assert.Equal(Regex.Match(second, "session -?[0-9]+").Value, Regex.Match(third, "session -?[0-9]+").Value);
		}

		[Fact]
		public void PoolRefusesSessionPastPoolSizeAfterPoolTimeout()
		{
			C1SchemaDef schemaDef = new C1SchemaDef();
			schemaDef.SetSchema(PgSchema.Build("webp"));
			DataSetDef sales = (DataSetDef)schemaDef.Schema.DataSetDefs["Sales"];
			// With PoolSize 1, a second session can't be handed out while the first one is still
			// taken.
			sales.CacheProperties.PoolSize = 1;
			sales.CacheProperties.PoolTimeout = 1;
			DiagramSession session = schemaDef.ObjectPool.GetDiagramSessionFromPool(null, schemaDef, sales);
			Assert.Throws<OperationFailureException>(() => schemaDef.ObjectPool.GetDiagramSessionFromPool(null, schemaDef, sales));

			schemaDef.ObjectPool.ReturnDiagramSessionToPool(session);
			// Assert.Same shows that a returned session is reused rather than replaced.
			Assert.Same(session, schemaDef.ObjectPool.GetDiagramSessionFromPool(null, schemaDef, sales));
		}

		/// <summary>A data cache in memory: what is added is kept serialized, per data set definition and table view.</summary>
		public class MemoryDataCache : IC1DataCache, IC1DataChangesCache
		{
			/// <summary>
			/// Entries are stored as bytes under "diagramName/entity", so each GetData call
			/// deserializes a fresh copy.
			/// </summary>
			private Hashtable _data = new Hashtable();
			private DataSetChanges _changes;

			/// <summary>
			/// Returning true makes every data set read from this cache.
			/// </summary>
			public bool IsCached(C1DataSet dataSet) { return true; }
			public int GetUniqueStamp() { return 0; }
			public CachedDataSet GetData(string diagramName, FilterConditions filter, string diagEntityName, int stamp)
			{
				byte[] data = (byte[])_data[diagramName + "/" + diagEntityName];
				return data == null ? null : (CachedDataSet)new BinaryFormatter().Deserialize(new MemoryStream(data));
			}
			public void Add(string diagramName, FilterConditions filter, string[] fetchedDiagEntities, CachedDataSet cachedDataSet)
			{
				MemoryStream data = new MemoryStream();
				new BinaryFormatter().Serialize(data, cachedDataSet);
				// The same bytes go under each fetched entity, so looking up any of them returns
				// the whole CachedDataSet.
				foreach (string name in fetchedDiagEntities)
					_data[diagramName + "/" + name] = data.ToArray();
			}
			public void RemoveFromCache(C1DataSet dataSet) { }
			public void LoadStateAndLock(int hashCode) { }
			public void SaveState() { }
			public void UnLockState() { }
			public void Dispose() { }
			/// <summary>
			/// Only the most recent changes are kept, and they are shared by every data set using
			/// this cache.
			/// </summary>
			public void CacheChanges(C1DataSet dataSet) { _changes = dataSet.DiagramSession.GetChanges(); }
			public DataSetChanges GetChanges(C1DataSet dataSet) { return _changes; }
		}

		/// <summary>A data set handed a cache through its virtual Cache and ChangesCache.</summary>
		public class CachedSet : C1DataSet
		{
			internal MemoryDataCache Data;
			public override IC1DataCache Cache { get { return Data; } }
			public override IC1DataChangesCache ChangesCache { get { return Data; } }

			internal CachedSet(MemoryDataCache cache)
			{
				Data = cache;
				SchemaDef = new C1SchemaDef();
				SchemaDef.SetSchema(PgSchema.Build("webc"));
				DataSetDef = "Sales";
			}
		}

		[Fact]
		public void FillTakesCachedDataAndCachedChanges()
		{
			PgSchema.CreateTables("webc");
			MemoryDataCache cache = new MemoryDataCache();
			CachedSet first = new CachedSet(cache);
			first.Fill();
			first.TableViews["Customers"].Rows[0]["Name"] = "Anna";
			cache.CacheChanges(first);
			// The database changes after the first fill, so the second data set still reading Bob
			// shows its rows came from the cache.
			PgSchema.Exec("UPDATE webc_cust SET name = 'Bobby' WHERE id = 2");

			CachedSet second = new CachedSet(cache);
			second.Fill();
			C1DataTable customers = second.TableViews["Customers"];
			Assert.Equal(new object[] { "Anna", "Bob", "Cy" }, new[] { customers.Rows[0]["Name"], customers.Rows[1]["Name"], customers.Rows[2]["Name"] });
			// Anna arrives as a pending modification replayed from the cached changes, not as a
			// stored value.
			Assert.Equal(DataRowStateEnum.Modified, customers.Rows[0].RowState);
			Assert.Equal("Bob", second.TableViews["CustOrders"].Rows[2]["CName"]);
		}
	}
}
