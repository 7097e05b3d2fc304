/*
 * Defines a designer-hosted component that owns a data schema, loads it from serialized XML, and
 * routes data-layer callbacks to the table and data set logic components added to it. The Schema
 * getter builds the schema object lazily from _serializedSchemaXML, and the Schema setter writes
 * the object back as XML. The dirty flag keeps the object and the string in step. When
 * GetSchemaFromResources has been given an ASP.NET page, the schema and the session pools are
 * shared through that page's application state, under keys built from the page type and schema
 * name. The application state is locked while they are read or created. Logic components enter
 * through Add or EndInit and are bound to schema tables, data set views and session rowsets by the
 * binding methods, while the On, Raise and Notify methods look them up by name and forward each
 * callback.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Resources;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Reflection;

using System.Windows.Forms.Design;
using App.Data.Design;
using System.CodeDom;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

using System.Web;
using System.Web.UI;
using System.Runtime.Remoting.Messaging;
using C1.Data.Design;
using C1.Data.SchemaObjects;


namespace App.Data
{
	using Internal = C1.Data.Internal;
	/// <summary>
	/// The <see cref="C1SchemaDef"/> component defines the data schema for use in .NET applications.
	/// <para/>
	/// The schema holds tables and dataset definitions; table and dataset logic components can be attached to it.
	/// <para/>
	/// When the component is used on an ASP.NET page, the schema and the session pools are cached in the application state.
	/// </summary>
	[DesignerSerializer("App.Data.Design.SchemaDefCodeDomSerializer, C1.Data.Design", typeof(CodeDomSerializer))]
	[DesignerAttribute("App.Data.Design.SchemaDefDesigner, C1.Data.Design")]
	[LicenseProvider(typeof(C1.Win.ProviderInfo))]
	[ToolboxBitmap(typeof(C1SchemaDef))]
	public class C1SchemaDef : SchemaBase, ISupportInitialize, C1.Win.ICallingAssemblyProvider, C1.Win.IRuntimeInfoProvider
	{
		/// <summary>
		/// License returned by LicenseManager.Validate in Init and released in Dispose.
		/// </summary>
		private License _license;
		/// <summary>
		/// Text returned by GetRuntimeSupportInfo; it stays "none" unless a protected constructor
		/// taking info supplies another value.
		/// </summary>
		private string _info = "none";
		/// <summary>
		/// Set through DirtySchemaXML when the schema object has changed. The SerializedSchemaXML
		/// getter then re-serializes the object before returning the string, and clears the flag
		/// either way.
		/// </summary>
		private bool _dirtySchemaXML = false;
		/// <summary>
		/// XML form of the schema. The Schema getter parses it when no object is loaded; an empty
		/// string yields a new empty Schema instead.
		/// </summary>
		private string _serializedSchemaXML = "";
		/// <summary>
		/// Loaded schema object. Null means the next Schema read rebuilds it, from application
		/// state or from _serializedSchemaXML.
		/// </summary>
		private C1.Data.SchemaObjects.Schema _schemaObject = null;
		private Bitmap _dummyImage = new Bitmap(1, 1);
		/// <summary>
		/// Set only by GetSchemaFromResources. When non-null, Schema and ObjectPool use its
		/// application state, and RunsAt reports WebForms.
		/// </summary>
		private System.Web.UI.Page _currentPage = null;
		private string _schemaDefName = "";
		/// <summary>
		/// True once the schema is known to be in application state, either found there by
		/// GetSchemaFromResources or stored there by the Schema getter. It makes the getter look
		/// for the cached copy first.
		/// </summary>
		private bool _schemaRetrieved = false;
		private SessionCacheProperties _sessionCacheProps = new SessionCacheProperties();
		/// <summary>
		/// Pool used when no application state is available; it is created on the first read of
		/// ObjectPool or replaced by its setter.
		/// </summary>
		private Internal.DiagramSessionPools _localOpPool = null;
		/// <summary>
		/// Pool shared through application state; once obtained, ObjectPool returns it ahead of
		/// anything else.
		/// </summary>
		private Internal.DiagramSessionPools _globalOpPool = null;
		private Internal.IC1DataCache _customDataCache = null;
		private Internal.IC1DataChangesCache _customChangesCache = null;
		/// <summary>
		/// Held as object, so Dispose disposes it only when it implements IDisposable.
		/// </summary>
		private object _customSessionCache = null;
		private bool _eventsSuppressed = false;
		private DataObjectsAssemblyFlags _dataObjectsAssemblyFlags = DataObjectsAssemblyFlags.None;
		/// <summary>
		/// Obtained in Init; it decides whether a new DataObjectsAssemblyFlags value is stored.
		/// </summary>
		private Util.Design.IValueComparer _dataObjectsAssemblyFlagsValidator;
		/// <summary>
		/// Returned by RunsAt when no page is set; changed through RunsAtOverride.
		/// </summary>
		private RunsAtEnum _runsAt = RunsAtEnum.DirectClient;
		private bool _runtimeOverDesignTime = false;
		/// <summary>
		/// Backing delegate of CreateSchema, changed only inside the synchronized accessors.
		/// </summary>
		private EventHandler _createSchemaEvent = null;
		/// <summary>
		/// Field initializers run inside the constructor, so this records the assembly that called
		/// the constructor; GetCallingAssembly returns it later.
		/// </summary>
		private Assembly _assembly = Assembly.GetCallingAssembly();

		public C1SchemaDef()
		{
			Init();
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public C1SchemaDef(IComponent owner) : base(owner)
		{
			Init();
		}

		/// <summary>
		/// Shared by every constructor. LicenseManager.Validate throws a LicenseException when no
		/// valid license is granted, so construction fails before the validator is obtained.
		/// </summary>
		void Init()
		{
			_license = LicenseManager.Validate(typeof(C1SchemaDef), this);
			_dataObjectsAssemblyFlagsValidator = Util.Design.FlagsConverter.GetUpdateValidator(this, "DataObjectsAssemblyFlags");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected C1SchemaDef(string info)
		{
			_info = info;
			Init();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected C1SchemaDef(string info, IComponent owner) : base(owner)
		{
			_info = info;
			Init();
		}
		
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetRuntimeSupportInfo()
		{
			return _info;
		}

		
		/// <summary>
		/// Managed members are released only on explicit disposal; on the finalizer path only the
		/// base runs. Setting each field to null makes a second Dispose call skip it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_customDataCache != null)
				{
					_customDataCache.Dispose();
					_customDataCache = null;
				}
				if (_customChangesCache != null)
				{
					_customChangesCache.Dispose();
					_customChangesCache = null;
				}
				if (_customSessionCache != null)
				{
					if (_customSessionCache is IDisposable)
						((IDisposable)_customSessionCache).Dispose();
					_customSessionCache = null;
				}
				if (_license != null)
				{
					_license.Dispose();
				}
				_license = null;
                if (_dataObjectsAssemblyFlagsValidator != null)
                {
                    _dataObjectsAssemblyFlagsValidator.Reset();
                }
                _dataObjectsAssemblyFlagsValidator = null;
			}
			base.Dispose(disposing);
		}
		
		public void BeginInit()
		{
		}

		/// <summary>
		/// The assembly calling EndInit is scanned for DataClassAttribute. Each data class it names
		/// is created through its public parameterless constructor. Every public field whose
		/// declared type is exactly C1SchemaRef has its value passed to Add; a field of a derived
		/// type does not match the comparison. Their logic components thereby join this definition.
		/// </summary>
		public void EndInit()
		{
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			object[] customAttributes =
				callingAssembly.GetCustomAttributes(typeof (DataClassAttribute), false);
			foreach (DataClassAttribute attr in customAttributes)
			{
				object obj = Activator.CreateInstance(attr.DataClass);
				FieldInfo[] schemaRefs = attr.DataClass.GetFields();
				foreach (FieldInfo fieldInfo in schemaRefs)
				{
					if (fieldInfo.FieldType == typeof(C1SchemaRef))
					{
						// Add throws when a logic for the same table or data set is already
						// present, so two schema refs carrying logic for one table make this call
						// fail.
						Add((C1SchemaRef)fieldInfo.GetValue(obj));
					}
				}
				
			}
		}
        /// <summary>
        /// Returns the assembly captured at construction, not the one calling this method.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual System.Reflection.Assembly GetCallingAssembly() 
		{
			return _assembly;
		}

		#region public methods

		/// <summary>
		/// Must run before Schema or ObjectPool is read on a page, since it sets the page and name
		/// their application-state keys use. On a page outside design mode, with a schema already
		/// cached in application state, it returns an empty string and marks the schema as
		/// retrieved, so the Schema getter takes the cached object instead of parsing XML.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetSchemaFromResources(System.Resources.ResourceManager resources, string schemaDefName, object container)
		{
			_currentPage = container as System.Web.UI.Page;
			_schemaDefName = schemaDefName;
			if (_currentPage != null
				&& _currentPage.Application != null 
				&& !this.IsDesignMode)
			{
				C1.Data.SchemaObjects.Schema schema = 
					_currentPage.Application[GetSchemaKey()] as 
					C1.Data.SchemaObjects.Schema;
				if (schema != null)
				{
					_schemaRetrieved = true;
					return "";
				}
			}
			// Otherwise the resource is named from the definition: for schemaDefName "Def1" the
			// key is "Def1.SerializedSchemaXML". GetObject returns null for a missing resource,
			// and the cast passes the null through.
			return (string)resources.GetObject(schemaDefName +
				".SerializedSchemaXML");
		}

		/// <summary>
		/// Needs _currentPage to be set. The key combines the page's type name with the schema
		/// definition name, so all instances of one page class share one cached schema per
		/// definition.
		/// </summary>
		private string GetSchemaKey()
		{
			return string.Format(MessageStrings.SchemaSessionKeyFormat,
				_currentPage.GetType().FullName, _schemaDefName); 
		}

		/// <summary>
		/// Built like GetSchemaKey, from the page type and schema name but with the pool format
		/// string; it also needs _currentPage to be set.
		/// </summary>
		private string GetSessionPoolKey() 
		{
			return string.Format(MessageStrings.PoolSessionKeyFormat,
				_currentPage.GetType().FullName, _schemaDefName); 
		}
		
	/// <summary>
	/// Adds a <see cref="C1SchemaRef"/> component to this schema definition.
	/// <para/>The table and dataset logic components held by the C1SchemaRef object are added to this schema definition.
	/// </summary>
		 [C1.Util.Localization.C1Description("C1SchemaDef.Add", "Adds an element to the list of C1SchemaRef components associated with the C1SchemaDef component.")]
		public void Add(C1SchemaRef schemaRef)
		{
            // Duplicates are checked per component as the loop runs. A table logic whose table
            // already has one, or a data set logic whose data set already has one, throws
            // InvalidDataOperationException. Components added earlier in the same call stay added,
            // and components of other types are added with no check.
            foreach(System.ComponentModel.Component comp in schemaRef.Components)
			{
                C1TableLogic l = comp as C1TableLogic;
                if (l != null && FindTableLogic(l.Table) != null)
                    throw new InvalidDataOperationException(MessageStrings.TableLogicAlreadyExists);
                C1DataSetLogic logic = comp as C1DataSetLogic;
                if (logic != null && FindDataSetLogic(logic.DataSetDef) != null)
                    throw new InvalidDataOperationException(MessageStrings.DataSetLogicAlreadyExists);
                AddComponent(comp);
			}
		}

		/// <summary>
		/// Unlike the Schema setter, this does not update _serializedSchemaXML; the string changes
		/// only when the dirty flag makes SerializedSchemaXML re-serialize.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void SetSchema(C1.Data.SchemaObjects.Schema schema)
		{
			_schemaObject = schema;
		}

		#endregion

		/// <summary>
		/// Drops the loaded object and reads Schema at once, so the getter rebuilds it from
		/// application state or the XML and fires CreateSchema again; the ToString result is
		/// discarded. Clearing the dirty flag keeps SerializedSchemaXML from re-serializing the
		/// freshly built object.
		/// </summary>
		internal void ResetSchema()
		{
			_schemaObject = null;
			Schema.ToString();
			_dirtySchemaXML = false;
		}

		internal void ClearStaleTableBindings()
		{
			// The cached schema may carry logic bindings from other components. Every logic row
			// is dropped before rebinding to this definition's components; a row prototype given
			// to the table's constructor stays. _schemaObject must already be loaded here.
			foreach (C1.Data.SchemaObjects.Table table in _schemaObject.Tables)
			{
				if (table.UserDataRow is LogicRow)
				{
					table.UserDataRow = null;
				}

			}
			foreach (C1.Data.SchemaObjects.Diagram diagram in _schemaObject.DataSetDefs)
			{
				foreach (C1.Data.SchemaObjects.TableView view in diagram.TableViews)
				{
					if (view.UserDataRow is LogicRow)
					{
						view.UserDataRow = null;
					}
				}
			}

			// A table logic gets a TableLogicRow on its schema table, and a data set logic gets a
			// DataSetLogicRow on every table view of its data set. A logic whose table or data set
			// is not in the schema is skipped.
			foreach(Component comp in this.Components)
			{
				C1TableLogic logic = comp as C1TableLogic;
				if (logic != null && _schemaObject.Tables.IndexOf(logic.Table) != -1)
				{
					C1.Data.SchemaObjects.Table table = _schemaObject.Tables[logic.Table];
					table.UserDataRow = new TableLogicRow(logic);
				}
				else
				{
					C1DataSetLogic datasetLogic = comp as C1DataSetLogic;
					if (datasetLogic != null && _schemaObject.DataSetDefs.IndexOf(datasetLogic.DataSetDef) != -1)
					{
						C1.Data.SchemaObjects.Diagram diagram = _schemaObject.DataSetDefs[datasetLogic.DataSetDef];
						foreach (C1.Data.SchemaObjects.TableView view in diagram.TableViews)
						{
							view.UserDataRow = new DataSetLogicRow(datasetLogic);

						}
					}
				}
			}

			// Runs after the rows are set, so the adapter checks cover the same components.
			ApplyAdapterMappings();
		}

		/// <summary>
		/// Reads the Schema property, which can load the schema, whereas the other binding methods
		/// use _schemaObject directly. A table logic with a DataAdapter needs a DbTable in SqlBased
		/// mode.
		/// </summary>
		internal void ApplyAdapterMappings()
		{
			C1.Data.SchemaObjects.Schema schema = Schema;

			foreach (Component comp in this.Components)
			{
				C1TableLogic logic = comp as C1TableLogic;
				if (logic != null && schema.Tables.IndexOf(logic.Table) != -1)
				{
					C1.Data.SchemaObjects.Table table = schema.Tables[logic.Table];
					if (logic.DataAdapter != null)
					{
						C1.Data.SchemaObjects.DbTable dbTable = 
							table as C1.Data.SchemaObjects.DbTable;
						if (dbTable == null || dbTable.DataMode != 
							C1.Data.SchemaObjects.DataModeEnum.SqlBased)
						{
							// At design time a mismatched adapter is skipped silently; at run time
							// it throws a SchemaException naming the table and its type.
							if (!IsDesignMode)
							{
								throw new SchemaException(MessageStrings.DataAdapterRequiresSqlBased,
									table.Name, table.GetType());
							}
						}
						else
						{
							IDbDataAdapter dataAdapter = logic.DataAdapter;
							// Only adapters deriving from DbDataAdapter get their table mappings
							// updated and, at run time, get attached to the DbTable. Other
							// IDbDataAdapter implementations are left untouched.
							if (dataAdapter is DbDataAdapter)
							{
								DesignTimeHelper.UpdateAdapterTableMappings(
									logic.DataAdapter, dbTable);
								if (!IsDesignMode)
									dbTable.DataAdapter = logic.DataAdapter;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires _schemaObject to be loaded. Logic is first cleared on every rowset table of the
		/// session, so a table whose logic is gone keeps none. Then each table logic is set on its
		/// table's rowset, and each data set logic on the rowsets of all its table views. Rowsets
		/// the session lookup does not find are skipped.
		/// </summary>
		internal void BindDiagramSessionRows(C1.Data.Internal.DiagramSession session)
		{

			foreach (BaseRowset rowset in session.RowsetSession.Tables)
			{
				rowset.Table.Logic = null;
			}

			foreach (Component comp in this.Components)
			{
				C1TableLogic logic = comp as C1TableLogic;
				if (logic != null && _schemaObject.Tables.IndexOf(logic.Table) != -1)
				{
					C1.Data.SchemaObjects.SimpleTable table = _schemaObject.Tables[logic.Table] as C1.Data.SchemaObjects.SimpleTable;

					BaseRowset di = session.FindTableRowset(table);
					if (di != null)
					{
						di.Table.Logic = logic;
					}
				}
				else
				{
					C1DataSetLogic datasetLogic = comp as C1DataSetLogic;
					if (datasetLogic != null && _schemaObject.DataSetDefs.IndexOf(datasetLogic.DataSetDef) != -1)
					{
						C1.Data.SchemaObjects.Diagram diagram = _schemaObject.DataSetDefs[datasetLogic.DataSetDef];
						foreach (C1.Data.SchemaObjects.TableView view in diagram.TableViews)
						{

							BaseRowset di = session.FindTableViewRowset(view);
							if (di != null)
							{
								di.Table.Logic = datasetLogic;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Dispatches by data set name to its data set logic; when there is none, the update
		/// continues.
		/// </summary>
		protected internal virtual DataSetEventStatusEnum OnBeforeUpdate(string diagramName,
			C1.Data.Internal.DiagramSession diagramSession)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				return logic.OnBeforeUpdate(diagramSession);
			}
			return DataSetEventStatusEnum.Continue;
		}

		/// <summary>
		/// With no data set logic, the incoming status is returned unchanged.
		/// </summary>
		protected internal virtual DataSetEventStatusEnum OnAfterUpdate(string diagramName,
			C1.Data.Internal.DiagramSession diagramSession, DataSetEventStatusEnum status, Exception errors)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				return logic.OnAfterUpdate(diagramSession, status, errors);
			}
			return status;
		}

		/// <summary>
		/// The data set name is taken from the view's diagram. Command and sql are passed by
		/// reference so the logic can replace them.
		/// </summary>
		protected internal virtual DataSetEventStatusEnum OnBeforeGenerateSql(
			C1.Data.SchemaObjects.TableView diagEntity, FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagEntity.Diagram.Name);
			if (logic != null)
			{
				return logic.OnBeforeGenerateSql(diagEntity, filter, status,
					ref command, ref sql);
			}
			return status;
		}

		/// <summary>
		/// The clause strings are passed for reading only; just command and sql come back by
		/// reference. With no data set logic the result is Continue.
		/// </summary>
		protected internal virtual DataSetEventStatusEnum OnAfterGenerateSql(
			C1.Data.SchemaObjects.TableView diagEntity,
			FilterConditions filter, DataSetEventStatusEnum status, ref object command, ref string sql,
			string clauseFields, string clauseFrom, string clauseWhere, string clauseOrderBy)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagEntity.Diagram.Name);
			if (logic != null)
			{
				return logic.OnAfterGenerateSql(diagEntity, filter, status,
					ref command, ref sql, clauseFields, clauseFrom, clauseWhere, clauseOrderBy);
			}
			return  DataSetEventStatusEnum.Continue;

		}

		/// <summary>
		/// Data set logic runs first, then table logic for the row's schema table, and both may
		/// replace the commands by reference. The table logic does not receive the first status:
		/// when both exist, the table logic's return value is the one the caller sees, whatever the
		/// data set logic returned.
		/// </summary>
		protected internal virtual RowEventStatusEnum OnBeforeUpdateRow(
			C1.Data.Internal.DiagramSession diagramSession,
			string diagramName, C1DataRow row, ref object insertCommand, ref object deleteCommand,
			ref object updateCommand, ref object selectCommand)
		{
			RowEventStatusEnum status = RowEventStatusEnum.Continue;

			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				status = logic.OnBeforeUpdateRow(diagramSession, row, 
					ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
			}
			C1TableLogic tableLogic = FindTableLogic(row.DataTable.SchemaTable.Name);
			if (tableLogic != null)
			{
				status = tableLogic.OnBeforeUpdateRow(diagramSession, row,
					ref insertCommand, ref deleteCommand, ref updateCommand, ref selectCommand);
			}
			return status;
		}

		/// <summary>
		/// Same order as OnBeforeUpdateRow, but here each handler receives the status so far and
		/// returns the next one. Errors and sqlStatus flow through both handlers by reference.
		/// </summary>
		protected internal virtual RowEventStatusEnum OnAfterUpdateRow(
			C1.Data.Internal.DiagramSession diagramSession, 
			string diagramName, C1DataRow row, RowEventStatusEnum status, 
			ref Exception errors, ref SqlResultStatusEnum sqlStatus,
			object insertCommand, object deleteCommand, object updateCommand, object selectCommand)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				status = logic.OnAfterUpdateRow(diagramSession, row, status, ref errors,
					ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
			}
			C1TableLogic tableLogic = FindTableLogic(row.DataTable.SchemaTable.Name);
			if (tableLogic != null)
			{
				status = tableLogic.OnAfterUpdateRow(diagramSession, row, status, ref errors,
					ref sqlStatus, insertCommand, deleteCommand, updateCommand, selectCommand);
			}
			return status;
		}

		/// <summary>
		/// Forwarded to the data set logic's OnBeforeFetch; reader is passed by reference so the
		/// logic can supply its own. Without a logic the result is Continue, whatever status came
		/// in.
		/// </summary>
		internal  DataSetEventStatusEnum RaiseBeforeExecuteReader(Internal.DiagramSession diagramSession,
			string diagramName, C1.Data.SchemaObjects.TableView diagEntity, 
			FilterConditions filter,
			DataSetEventStatusEnum status, object cmd, string sql,
			ref IDataReader reader)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				return logic.OnBeforeFetch(diagramSession, diagEntity, filter, 
					status, cmd, sql, ref reader);
			}
			return  DataSetEventStatusEnum.Continue;

		}

		/// <summary>
		/// Forwarded to OnAfterFetch with the reader that was produced; without a logic the result
		/// is Continue.
		/// </summary>
		internal  DataSetEventStatusEnum RaiseAfterExecuteReader(Internal.DiagramSession diagramSession,
			string diagramName, C1.Data.SchemaObjects.TableView diagEntity, 
			FilterConditions filter,
			DataSetEventStatusEnum status, object cmd,
			string sql, IDataReader reader)
		{
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				return logic.OnAfterFetch(diagramSession, diagEntity, filter, 
					status, cmd, sql, reader);
			}
			return  DataSetEventStatusEnum.Continue;

		}

        /// <summary>
        /// Table logic is notified only for tables whose rowset is a SimpleRowset, and before the
        /// data set logic. The data set logic is notified for any table, null included.
        /// </summary>
        internal void NotifyDataTableAttached(Internal.DiagramSession diagramSession, string diagramName,
            C1DataTable table)
        {
            if (table != null && table.Rowset is SimpleRowset)
            {
                C1TableLogic tableLogic = FindTableLogic(table.SchemaTable.Name);
                if (tableLogic != null)
                {
                    tableLogic.OnDataTableAttached(diagramSession, table);
                }
            }
            C1DataSetLogic logic = FindDataSetLogic(diagramName);
            if (logic != null)
            {
                logic.OnDataTableAttached(diagramSession, table);
            }
        }

		/// <summary>
		/// Same order and conditions as NotifyDataTableAttached.
		/// </summary>
		internal void NotifyDataTableDetached(Internal.DiagramSession diagramSession, string diagramName,
			C1DataTable table)
		{
			if (table != null && table.Rowset is SimpleRowset)
			{
				C1TableLogic tableLogic = FindTableLogic(table.SchemaTable.Name);
				if (tableLogic != null)
				{
					tableLogic.OnDataTableDetached(diagramSession, table);
				}
			}
			C1DataSetLogic logic = FindDataSetLogic(diagramName);
			if (logic != null)
			{
				logic.OnDataTableDetached(diagramSession, table);
			}
		}

		// The logic components have no events for accepted or rejected changes (a null table stands
		// for all the tables of the data set): nothing is done.
		internal void OnTableChangesAccepted(Internal.DiagramSession diagramSession, string diagramName,
			C1DataTable table)
		{
		}

		internal void OnTableChangesRejected(Internal.DiagramSession diagramSession, string diagramName,
			C1DataTable table)
		{
		}

		#region events

		[C1.Util.Localization.C1Category("Schema")]
		[C1.Util.Localization.C1Description("C1SchemaDef.CreateSchema", "Fired after the Schema object has been created at startup.")]
		public event System.EventHandler CreateSchema
		{
			// Synchronized instance accessors lock on the instance, so concurrent subscribe and
			// unsubscribe calls cannot lose updates to the delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_createSchemaEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_createSchemaEvent -= value;
			}
		}

		/// <summary>
		/// Fires only when a handler is attached and EventsSuppressed is false. The Schema getter
		/// calls it each time it builds a new object, not when it takes one from application state.
		/// </summary>
		private void OnCreateSchema()
		{
			if (_createSchemaEvent != null && !_eventsSuppressed)
			{
				_createSchemaEvent(this, new EventArgs());
			}
		}

		#endregion

		#region public properties

		/// <summary>
		/// Reading goes through SerializedSchemaXML, so a dirty schema is re-serialized first.
		/// Writing sets the string only and leaves an already loaded Schema object as it is.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string SchemaXML
		{
			get
			{
				return SerializedSchemaXML;
			}
			set
			{
				_serializedSchemaXML = value;
			}
		}

		[SchemaDefProperty]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string SerializedSchemaXML
		{
			// Reading may rewrite the string: with the dirty flag set and an object loaded, the
			// Schema setter serializes the object into _serializedSchemaXML. The flag is cleared
			// even when no object is loaded.
			get
			{
				if ((_dirtySchemaXML) && (_schemaObject != null))
				{
					this.Schema = _schemaObject;
				}
				_dirtySchemaXML = false;
				return _serializedSchemaXML;
			}
			set
			{
				_serializedSchemaXML = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Bitmap DummyImage
		{
			get
			{
				return _dummyImage;
			}
			// Assignments are ignored; the getter always returns the 1x1 bitmap made at
			// construction.
			set
			{
				// do nothing
			}
		}

		[C1.Util.Localization.C1Description("C1SchemaDef.Schema", "Returns or sets the Schema object.")]
		[C1.Util.Localization.C1Category("Schema")]
		public override C1.Data.SchemaObjects.Schema Schema
		{
			// Lookup order is the loaded object first. Then, with the page's application state
			// locked, the cached copy when _schemaRetrieved is set. Otherwise a new object is
			// built from the XML, or an empty one. Holding the lock across building and storing
			// keeps concurrent requests from each storing their own copy.
			get
			{
				if (_schemaObject != null)
				{
					return _schemaObject;
				}
				System.Web.HttpApplicationState appState = _currentPage == null ? 
					null : _currentPage.Application;
				if (appState != null) appState.Lock();
				try
				{
					if (_schemaRetrieved)
					{
						if (appState != null)
						{
							_schemaObject = appState[GetSchemaKey()] as C1.Data.SchemaObjects.Schema;
							if (_schemaObject != null)
							{
								return _schemaObject;
							}
						}
					}
					if (_serializedSchemaXML == "")
					{
						_schemaObject = new C1.Data.SchemaObjects.Schema();
					}
					else
					{
						// The XML text is written through a StreamWriter, which encodes UTF-8 by
						// default. It is read back through a new stream over memStream1's buffer,
						// positioned at zero for Load.
						System.IO.MemoryStream memStream1 = new System.IO.MemoryStream();
						StreamWriter writer = new StreamWriter(memStream1);
						writer.Write(_serializedSchemaXML);
						writer.Close();
						System.IO.MemoryStream memStream2 = new System.IO.MemoryStream(memStream1.GetBuffer());
						memStream1.Close();
						_schemaObject= C1.Data.SchemaObjects.Schema.Load(memStream2);
						memStream2.Close();
					}
					// Fired while the application lock is held, and before the new schema is
					// stored in application state, so handlers see and can change the object that
					// will be shared.
					OnCreateSchema();
					// Outside design mode, the first build for this page type and name is stored
					// and _schemaRetrieved is set, so later instances take the cached object.
					if (!_schemaRetrieved && appState != null && !this.IsDesignMode)
					{
						appState[GetSchemaKey()] = _schemaObject;
						_schemaRetrieved = true;
					}
				}
				finally
				{
					if (appState != null) appState.UnLock();
				}
				return _schemaObject;
			}
			// Saving and then reading back keeps _serializedSchemaXML in step with the object.
			// GetBuffer exposes the stream's whole buffer, whose unused tail is zero bytes, so
			// trailing null characters are trimmed from the text. A null value throws when Save is
			// called.
			set
			{
				_schemaObject = value;
				MemoryStream memoryStream = new MemoryStream();
				_schemaObject.Save(memoryStream);
				MemoryStream memStream = new MemoryStream(memoryStream.GetBuffer());
				memoryStream.Close();
				StreamReader reader = new StreamReader(memStream);
				_serializedSchemaXML = reader.ReadToEnd().TrimEnd("\0".ToCharArray());
				reader.Close();
				memStream.Close();
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual C1.Data.Internal.DiagramSessionPools ObjectPool
		{
			// Lookup order is the cached global pool first. With no page application state, a
			// local pool is created on first use. Otherwise, under the application lock, the pool
			// stored under the pool key is used, and it is created and stored if absent. Once
			// found, the global pool stays in _globalOpPool and the application state is not read
			// again.
			get
			{
				if (_globalOpPool != null) 
					return _globalOpPool;
				System.Web.HttpApplicationState appState = 
					_currentPage == null ? null : _currentPage.Application;
				if (appState == null)
				{
					if (_localOpPool == null)
					{
						_localOpPool = new C1.Data.Internal.DiagramSessionPools();
					}
					return _localOpPool;
				}
				appState.Lock();
				try
				{
					_globalOpPool = appState[GetSessionPoolKey()]
						as C1.Data.Internal.DiagramSessionPools;
					if (_globalOpPool != null) 
						return _globalOpPool;
					_globalOpPool = new C1.Data.Internal.DiagramSessionPools();
					appState[GetSessionPoolKey()] = _globalOpPool;
				}
				finally
				{
					appState.UnLock();
				}
				return _globalOpPool;
			}
			// Only the local pool is replaced, so the value is returned only while no global pool
			// is in use.
			set
			{
				_localOpPool = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public C1.Data.Internal.IC1DataCache Cache
		{
			get
			{
				return _customDataCache;
			}
			set
			{
				_customDataCache = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public C1.Data.Internal.IC1DataChangesCache ChangesCache
		{
			get
			{
				return _customChangesCache;
			}
			set
			{
				_customChangesCache = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public object SessionCache
		{
			get
			{
				return _customSessionCache;
			}
			set
			{
				_customSessionCache = value;
			}
		}
	
		/// <summary>
		/// Content serialization makes the designer write the inner properties of this object
		/// rather than assign a new instance.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[C1.Util.Localization.C1Description("C1SchemaDef.SessionCacheProperties", "Gets the SessionCacheProperties object containing default session cache settings.")]
		public SessionCacheProperties SessionCacheProperties
		{
			get
			{
				return _sessionCacheProps;
			}
			set
			{
				_sessionCacheProps = value;
			}
		}

		/// <summary>
		/// When true, OnCreateSchema raises no CreateSchema event, including the one fired while
		/// the schema is built.
		/// </summary>
		internal bool EventsSuppressed
		{
			get
			{
				return _eventsSuppressed;
			}
			set
			{
				_eventsSuppressed = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DirtySchemaXML
		{
			get
			{
				return _dirtySchemaXML;
			}
			set
			{
				_dirtySchemaXML = value;
			}
		}

		[C1.Util.Localization.C1Description("C1SchemaDef.DataObjectsAssemblyFlags", "Flags affecting generated classes in the data objects assembly (*.DataObjects.dll).")]
		[DefaultValue(DataObjectsAssemblyFlags.None)]
		[C1.Util.Localization.C1Category("Misc")]
		public DataObjectsAssemblyFlags DataObjectsAssemblyFlags
		{
			get
			{
				return _dataObjectsAssemblyFlags;
			}
			set
			{
                // A value is stored only when the validator accepts it as a change; any other
                // value is ignored without an error.
                if (_dataObjectsAssemblyFlagsValidator.IsChange(_dataObjectsAssemblyFlags, value))
					_dataObjectsAssemblyFlags = value;
			}
		}

		/// <summary>
		/// Sets the value RunsAt reports when no page is set.
		/// </summary>
		internal RunsAtEnum RunsAtOverride
		{
			get
			{
				return _runsAt;
			}
			set
			{
				_runsAt = value;
			}
		}

		/// <summary>
		/// Set when the component is loaded at run time for a data set that is in design mode.
		/// </summary>
		internal bool RuntimeOverDesignTime
		{
			get
			{
				return _runtimeOverDesignTime;
			}
			set
			{
				_runtimeOverDesignTime = value;
			}
		}

		[C1.Util.Localization.C1Description("C1SchemaDef.RunsAt", "Returns a value indicating where the instance of the data library is running.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[C1.Util.Localization.C1Category("Misc")]
		public RunsAtEnum RunsAt
		{
			// A page set by GetSchemaFromResources takes precedence over RunsAtOverride.
			get
			{
				if (_currentPage != null)
					return RunsAtEnum.WebForms;
				return _runsAt;
			}
		}

		#endregion
	}

	/// <summary>
	/// The SessionCacheProperties class stores the properties that define settings for session cache methods.
	/// </summary>
	[TypeConverter(typeof(GenericExpandableConverter))]
	public class SessionCacheProperties
	{
		/// <summary>
		/// Default value for the DefaultStorage property.
		/// </summary>
		private const CacheStorageEnum DefaultDefaultStorage =
			CacheStorageEnum.Memory;

		/// <summary>
		/// Default value for the Compressed property.
		/// </summary>
		private const bool DefaultCompressed =
			false;

		/// <summary>
		/// Default value for the StoragePath property.
		/// </summary>
		private const string DefaultStoragePath = "";

		/// <summary>
		/// Each field starts from the same constant its DefaultValue attribute names, so a new
		/// instance has no property the designer treats as changed.
		/// </summary>
		private CacheStorageEnum _defaultStorage =
			DefaultDefaultStorage;

		private bool _compressed = DefaultCompressed;

		private string _storagePath = DefaultStoragePath;

		public SessionCacheProperties()
		{
		}

		/// <summary>
		/// The DefaultStorage property specifies the cache storage that session cache methods use by default.
		/// </summary>
		[DefaultValue(DefaultDefaultStorage)]
		[C1.Util.Localization.C1Description("SessionCacheProperties.DefaultStorage", "Gets or sets the cache storage used by default in session cache methods.")]
		public CacheStorageEnum DefaultStorage
		{
			get
			{
				return _defaultStorage;
			}
			set
			{
				_defaultStorage = value;
			}
		}

		/// <summary>
		/// The Compressed property specifies whether the cached data is compressed.
		/// </summary>
		[DefaultValue(DefaultCompressed)]
		[C1.Util.Localization.C1Description("SessionCacheProperties.Compressed", "Gets or sets a value indicating whether the data in cache should be compressed.")]
		public bool Compressed
		{
			get
			{
				return _compressed;
			}
			set
			{
				_compressed = value;
			}
		}

		/// <summary>
		/// The StoragePath property specifies where temporary cache files are kept.
		/// </summary>
		[DefaultValue(DefaultStoragePath)]
		[C1.Util.Localization.C1Description("SessionCacheProperties.StoragePath", "Gets or sets the path to cache temporary files.")]
        public string StoragePath
		{
			get
			{
				return _storagePath;
			}
			set
			{
				_storagePath = value;
			}
		}
	}
}
