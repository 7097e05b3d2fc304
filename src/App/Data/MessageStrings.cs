/*
 * Holds every message and fixed name the data library uses as static read-only fields, all filled
 * once by the static constructor before any of them is first read. Error and caption texts pass
 * through Localizer.Text, so their values depend on the language active when the type is first
 * touched and stay fixed afterwards. Provider names, prefixes, session key formats and
 * connection-string fragments are assigned as literals. Two object[,] tables pair flag values with
 * a DesignViewMode, a false column and a localized description. Because all the work happens in
 * the static constructor, an exception from Localizer.Text there makes the whole type unusable,
 * surfacing as a TypeInitializationException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using App.Util.Design;
using C1.Util.Localization;
namespace App.Data
{
	/// <summary>Static class containing all localizable strings for C1DataObjects.</summary>
	internal class MessageStrings {
		/// <summary>
		/// Runs once per application domain, on the first access to any member; the order of the
		/// assignments does not matter because no field reads another.
		/// </summary>
		static MessageStrings()
		{
			// Each user-facing message goes through Localizer.Text. The plain identifiers further down do
			// not, so they stay the same whatever language is in use.
			RowNotFoundForUpdate = Localizer.Text("Can\'t locate row for updating. It must have been changed by another user");
			RowNotFoundForRefresh = Localizer.Text("Can\'t locate row for refreshing after update");
			// A complete sentence with its own full stop, unlike the prefix and suffix entries
			// below that need text joined to them.
			ActionCanceledByEvent = Localizer.Text("Action canceled by event code.");
			// Both captions are localized, so they may differ between languages, while the literal
			// DataSetName further down stays the same everywhere.
			DataObjectsCaption = Localizer.Text("C1 DataObjects");
			DataObjectsErrorCaption = Localizer.Text("C1 DataObjects Error");
			NotSpecified = Localizer.Text("Not specified");
			Unnamed = Localizer.Text("Unnamed");
			// This is a prefix ending in ': ', and the offending name goes after it; for example,
			// InvalidVariablePrefix + "Qty" gives "Invalid variable: Qty".
			InvalidVariablePrefix = Localizer.Text("Invalid variable: ");
			InvalidParentRow = Localizer.Text("Invalid parent row");
			// Every entry from here to SquareRootTypeNotSupported is a prefix ending in ': ' that
			// needs a qualifier or type name appended, as in "Type not supported in division: " +
			// "String".
			ChildQualifierInAggregate = Localizer.Text("Child qualifier is not allowed in aggregation over all rows: ");
			AggregateTypeNotSupported = Localizer.Text("Type not supported in aggregation: ");
			AdditionTypeNotSupported = Localizer.Text("Type not supported in addition: ");
			SubtractionTypeNotSupported = Localizer.Text("Type not supported in subtraction: ");
			MultiplicationTypeNotSupported = Localizer.Text("Type not supported in multiplication: ");
			DivisionTypeNotSupported = Localizer.Text("Type not supported in division: ");
			ComparisonTypeNotSupported = Localizer.Text("Type not supported in comparison: ");
			SquareRootTypeNotSupported = Localizer.Text("Type not supported in square root: ");
			OperationNotAllowedWhenClosed = Localizer.Text("Operation is not allowed when the object is closed or cannot be activated due to incorrect property settings.");
			OperationNotAllowedInTransaction = Localizer.Text("Operation is not allowed when a transaction is in progress.");
			// Starts with a space and has no subject, so it reads correctly only when appended to
			// one, such as a property or action name.
			NotAllowedWithCurrentSettings = Localizer.Text(" is not allowed with current property settings.");
			// The action phrases carry no punctuation; joined as AddingNewRowAction + IsNotAllowed
			// + InInitializationSuffix they read "Adding a new row is not allowed in
			// initialization".
			AddingNewRowAction = Localizer.Text("Adding a new row");
			DeletingRowsAction = Localizer.Text("Deleting rows");
			ModifyingDataAction = Localizer.Text("Modifying data");
			UpdateAction = Localizer.Text("Update");
			FetchingDataAction = Localizer.Text("Fetching data (Fill)");
			// IsNotAllowed and InInitializationSuffix each begin with a space and end without one,
			// so they can be chained after any action phrase above.
			IsNotAllowed = Localizer.Text(" is not allowed");
			InInitializationSuffix = Localizer.Text(" in initialization");
			UpdateFailed = Localizer.Text("Update failed.");
			ServiceClassNotFound = Localizer.Text("Type specified in the ServiceClassName property is either not found or is not derived from RemoteDataService.");
			// Prefixes and full sentences are mixed from here on. InvalidJoinField,
			// DatabaseConnectFailedTableView, IncorrectCompositeJoins and the relation and
			// composite-diagram entries that end in ': ' expect a name appended, while entries
			// ending in '.' stand alone.
			InvalidJoinField = Localizer.Text("Invalid field in join condition: ");
			DatabaseConnectFailed = Localizer.Text("Failed to connect to the database.");
			// Repeats the sentence of DatabaseConnectFailed and adds a 'TableView: ' prefix for
			// the table view's name.
			DatabaseConnectFailedTableView = Localizer.Text("Failed to connect to the database. TableView: ");
			CircularCalculationDependencies = Localizer.Text("Circular dependencies detected in calculation expressions.");
			EmptyExpression = Localizer.Text("Empty expression.");
			TableViewFieldCompositeMismatch = Localizer.Text("TableViewField must belong to the same CompositeTableDef.");
			TableFieldTableMismatch = Localizer.Text("TableField must belong to the same Table.");
			ObjectHasNoFields = Localizer.Text("Object has no fields.");
			IncorrectCompositeJoins = Localizer.Text("Incorrect joins in composite table: ");
			TableNotFound = Localizer.Text("Table not found.");
			MultiConnectionJoinsRestricted = Localizer.Text("Joins spanning multiple database connections are allowed only for the first table of each connection.");
			FilterConditionsNotApplicable = Localizer.Text("Some filter conditions do not apply to any TableView of this C1DataSet.");
			InvalidRelationParentChild = Localizer.Text("Invalid Parent or Child in the relation: ");
			InvalidViewRelation = Localizer.Text("Invalid view relation: ");
			InvalidCompositeViewRelation = Localizer.Text("Invalid view relation in composite table: ");
			NoJoinConditionInRelation = Localizer.Text("No join condition in relation: ");
			NoTableViewsInComposite = Localizer.Text("No TableView objects in CompositeTable: ");
			CompositeDiagramHasLoops = Localizer.Text("Composite table diagram contains loops: ");
			CompositeTableMultipleParents = Localizer.Text("One of the TableView objects in a composite table diagram has multiple parents: ");
			// This is the one full-sentence rule among the composite-diagram messages; its
			// neighbours end in ': ' for the offending relation or table view name.
			CompositeTableSingleParentRequired = Localizer.Text("All TableView objects in a composite table diagram except the first one must have exactly one parent.");
			CompositeDiagramLoopsOrUnrelated = Localizer.Text("Composite table diagram contains loops or unrelated TableView objects: ");
			CompositeFieldsMustBeCompositeFields = Localizer.Text("All fields of a composite table must be CompositeTableField objects.");
			// From here to SchemaFilePathNotSpecified the messages are complete sentences ending
			// in '.'.
			FieldCannotBeNullOrEmpty = Localizer.Text("This field cannot be null or empty.");
			NoTargetRowForOperation = Localizer.Text("There is no target row for this operation.");
			DataFieldNotInTable = Localizer.Text("DataField does not belong to the same C1DataTable.");
			C1DataTableMustRepresentTable = Localizer.Text("The C1DataTable must represent a Table.");
			SchemaFilePathNotSpecified = Localizer.Text("Schema file path not specified.");
			// Most entries from here to NoFieldsForUpdateLocate end in a plain space instead of ':
			// ', so the name follows straight on; for example, DbTablePropertyEmpty + "Orders"
			// gives "DbTable property is empty in table Orders".
			TableLogicAlreadyExists = Localizer.Text("There already exists a C1TableLogic component for the table ");
			DataSetLogicAlreadyExists = Localizer.Text("There already exists a C1DataSetLogic component for the data set ");
			DbTablePropertyEmpty = Localizer.Text("DbTable property is empty in table ");
			// Unlike its neighbours, this entry ends in ': ', matching the other relation-name
			// prefixes above.
			InvalidJoinParentChildFields = Localizer.Text("Invalid parent or child fields in a join condition in the relation: ");
			TableViewNameAndAliasEmpty = Localizer.Text("Both Name and alias are empty for TableView ");
			NoFieldsForInsert = Localizer.Text("There are no fields for database INSERT in table ");
			NoFieldsForDeleteLocate = Localizer.Text("There are no fields to locate the record for database DELETE in table ");
			NoFieldsForUpdate = Localizer.Text("There are no fields for database UPDATE in table ");
			NoFieldsForUpdateLocate = Localizer.Text("There are no fields to locate the record for database UPDATE in table ");
			// Three rules on RowStateFilter: ModifiedOriginal and ModifiedCurrent exclude each
			// other, and ModifiedOriginal is refused for child views and for anything other than a
			// simple table.
			RowStateFilterModifiedConflict = Localizer.Text("RowStateFilter can\'t show ModifiedOriginal and ModifiedCurrent at the same time.");
			RowStateFilterChildModifiedOriginal = Localizer.Text("RowStateFilter can\'t show ModifiedOriginal for a child view.");
			RowStateFilterSimpleTableOnly = Localizer.Text("RowStateFilter can show ModifiedOriginal only for a SimpleTable.");
			DataViewIsDefaultRequiresName = Localizer.Text("C1DataView.IsDefault=True requires non-empty C1DataView.TableViewName.");
			// States an ordering rule: a newly added parent row must pass EndEdit before child
			// rows can be added to it.
			ChildAddNewParentNotEnded = Localizer.Text("Can\'t add children to a newly added parent row until EndEdit is called.");
			RelationSchemasMismatch = Localizer.Text("Parent and child of a relation belong to different schemas");
			CompositeMultipleConnectionsDisallowed = Localizer.Text("Composite table with AllowMultipleConnections=false has tables belonging to different connections.");
			// The virtual-mode messages from here to VirtualModeNotAllowedInChild state
			// preconditions: a single connection for composite tables, a valid primary key, valid
			// sort fields, a unique FillSort, no views, and no use on the child side of a
			// relation.
			DuplicatePrimaryKeyInComposite = Localizer.Text("Adding this row would create a duplicate primary key row in the composite table.");
			VirtualCompositeSingleConnection = Localizer.Text("Composite table in virtual access mode can include only DBTables all belonging to a single Connection.");
			VirtualPrimaryKeyUndefined = Localizer.Text("Primary key not defined or invalid in virtual access mode.");
			VirtualInvalidSortFields = Localizer.Text("Invalid sort fields in virtual access mode.");
			FillSortNotUnique = Localizer.Text("FillSort does not define a unique key. It must be unique in virtual access mode. Add primary key to the end of FillSort to ensure uniqueness.");
			ViewsNotAllowedInVirtualMode = Localizer.Text("Views cannot be used with a table view in virtual mode (DataAccessMode = Virtual or VirtualUnlimited).");
			VirtualModeNotAllowedInChild = Localizer.Text("Virtual mode cannot be used in the child part of a parent-child relation (child must have TableView.DataAccessMode = Static).");
			// RowCommitDatabaseError, CommitFailed and ErrorsOccurred end without punctuation,
			// unlike most of the full sentences here.
			RowCommitDatabaseError = Localizer.Text("Error when commiting the row to the database");
			CommitFailed = Localizer.Text("Commit failed");
			ErrorsOccurred = Localizer.Text("Errors occurred");
			// Six prefixes ending in 'relations: ' or 'TableView: ' follow; the conflicting
			// relation names or the table view name are appended after them.
			ConflictingCardinality = Localizer.Text("Conflicting cardinality in relations: ");
			ConflictingEnforceConstraints = Localizer.Text("Conflicting EnforceConstraints property value in relations: ");
			ConflictingDeleteCascadeRule = Localizer.Text("Conflicting DeleteCascadeRule property value in relations: ");
			ConflictingUpdateCascadeRule = Localizer.Text("Conflicting UpdateCascadeRule property value in relations: ");
			ConflictingUpdateCascadeServer = Localizer.Text("Conflicting UpdateCascadeServer property value in relations: ");
			PrimaryKeyFieldsMissingInView = Localizer.Text("Not all table primary key fields included in TableView: ");
			PrimaryKeyUndefinedOrInvalid = Localizer.Text("Primary key not defined or invalid. Modifiable tables and table views must have primary keys.");
			// Each of the three provider-creation messages names the assembly file that has to be
			// installed for its connection type.
			OracleProviderCreateFailed = Localizer.Text("Cannot create Oracle Data Provider connection object. Check that Oracle.DataAccess.dll is properly installed.");
			MicrosoftOracleProviderCreateFailed = Localizer.Text("Cannot create Microsoft Data Provider for Oracle connection object. Check that System.Data.OracleClient.dll is properly installed.");
			BorlandProviderCreateFailed = Localizer.Text("Cannot create Borland Data Provider connection object. Check that Borland.Data.Peovider.dll is properly installed.");
			// Spells out the pool rule in terms of PoolSize and PoolTimeout: the timeout applies
			// only when PoolTimeout is non-zero and at least PoolSize objects are all busy.
			ServerOperationTimedOut = Localizer.Text("Server operation timed out. Not less than PoolSize objects are already created, and they have all been busy for PoolTimeout seconds (PoolTimeout is non-zero)");
			MemoryResidentViewMustBeReadOnly = Localizer.Text("MemoryResident table view must be ReadOnly and can contain only ReadOnly tables.");
			// The two schema-version texts differ in outcome: the first refuses to load the
			// schema, and the second loads it and notes that saving rewrites it in the current
			// format.
			SchemaVersionNotSupported = Localizer.Text("The schema is marked as a version not supported by the current version of C1DataObjects and cannot be loaded.");
			SchemaSavedWithPreviousVersion = Localizer.Text("The schema was saved with a previous version of C1DataObjects. When saved, it will be saved in the current version format.");
			// The pause and time limits quoted in these two evaluation-mode texts are message
			// content only; nothing in this class measures or enforces them.
			EvaluationModeExceptionMessage = Localizer.Text("THIS EXCEPTION WILL NOT APPEAR IF YOU WAIT 10 SECONDS AND REFRESH THIS PAGE IN THE BROWSER. This web application was built with unlicensed version of C1DataObjects. It is functioning in evaluation mode. It requires a 10 sec pause before attempting to fill a data set after first request (also, it will only function for 30 minutes without restarting IIS).");
			EvaluationModeWarning = Localizer.Text("This web application was built with unlicensed version of C1DataObjects. It is functioning in evaluation mode. To continue using this application after 30 minutes, you must restart IIS.");
			// Two cache rules: any CacheModeEnum other than NotCached requires primary keys on
			// tables and DataAccessMode = Static on table views.
			CachedTablesNeedPrimaryKeys = Localizer.Text("Cached tables (CacheModeEnum != NotCached) must have primary keys.");
			CachedViewsMustBeStatic = Localizer.Text("Cached table views (CacheModeEnum != NotCached) must have DataAccessMode = Static.");
			// The GetRows, GetChildRows and GetParentRow entries come in pairs, one for a row
			// object of the wrong kind and one for a row from the wrong table view.
			GetRowsRowNotInView = Localizer.Text("Row added to row list in GetRows event does not belong to the table view on which C1DataView is based.");
			GetRowsInvalidRow = Localizer.Text("Invalid row object added to row list in GetRows event.");
			GetChildRowsRowNotInChildView = Localizer.Text("Row added to row list in GetChildRows event does not belong to the child table view.");
			GetChildRowsInvalidRow = Localizer.Text("Invalid row object added to row list in GetChildRows event.");
			// This is a prefix ending in ': ' for the relation name, unlike the full-sentence
			// event messages around it.
			RelationNoGetParentRow = Localizer.Text("Relation does not support GetParentRow: ");
			GetParentRowInvalidRow = Localizer.Text("Invalid row object returned from GetParentRow event.");
			GetParentRowNotInParentView = Localizer.Text("Row returned from GetParentRow event does not belong to the parent table view.");
			// Ends with 'table(s): ', so one or more table names are appended after the list of
			// constraint kinds.
			EnableConstraintsFailed = Localizer.Text("Failed to enable constraints. One or more rows contain values violating non-null, unique, or foreign-key constraints in table(s): ");
			// Two preconditions on C1TableLogic.DataAdapter: DbTable.DataMode must be SqlBased,
			// and the adapter must inherit from System.Data.Common.DbDataAdapter.
			DataAdapterRequiresSqlBased = Localizer.Text("C1TableLogic.DataAdapter property can be specified only if DbTable.DataMode = SqlBased.");
			DataAdapterMustInheritDbAdapter = Localizer.Text("C1TableLogic.DataAdapter must inherit from System.Data.Common.DbDataAdapter.");
			// These refusals point callers to whole-set operations instead: Update(),
			// C1DataSet.AcceptChanges() or C1DataSet.RejectChanges().
			UpdateOneToManyTableNotAllowed = Localizer.Text("Updating individual tables used with 1-M relation in a composite table is not allowed. Use Update() to update the whole data set.");
			UpdateCompositeTableNotAllowed = Localizer.Text("Updating individual composite tables is not allowed. Use Update() to update the whole data set.");
			AcceptChangesOneToManyNotAllowed = Localizer.Text("AcceptChanges for individual tables used with 1-M relation in a composite table is not allowed. Use C1DataSet.AcceptChanges() to accept changes in the whole data set.");
			RejectChangesOneToManyNotAllowed = Localizer.Text("RejectChanges for individual tables used with 1-M relation in a composite table is not allowed. Use C1DataSet.RejectChanges() to reject changes in the whole data set.");
			AcceptChangesSimpleTablesOnly = Localizer.Text("AcceptChanges is allowed only for data tables representing simple schema tables.");
			RejectChangesSimpleTablesOnly = Localizer.Text("RejectChanges is allowed only for data tables representing simple schema tables.");
			// Another ': ' prefix, followed by the simple table's name.
			SimpleTableNotInDataSet = Localizer.Text("Simple table not found or not used in the data set: ");
			DynamicConnectionsInvalid = Localizer.Text("Connections added to DynamicConnections must be created with Connection.Clone or new *Connection(null).");
			DataProviderDllNameMissing = Localizer.Text("Data provider DLL name (CustomProviderInfo.AssemblyName) not specified");
			// These four entries end in '=' with no space, so the missing name follows directly;
			// for example, ConnectionTypeNotFound + "MyConnection" ends in
			// "ConnectionTypeName=MyConnection".
			DataProviderDllNotFound = Localizer.Text("Data provider DLL not found. AssemblyName=");
			ConnectionTypeNotFound = Localizer.Text("Connection type not found in the data provider DLL. ConnectionTypeName=");
			CommandTypeNotFound = Localizer.Text("Command type not found in the data provider DLL. CommandTypeName=");
			ParameterTypeNotFound = Localizer.Text("Parameter type not found in the data provider DLL. ParameterTypeName=");
			StructureImportNotSupportedCustom = Localizer.Text("Database structure import is not supported for ConnectionType=Custom.");
			// The four storage-change messages cover out-of-order calls: StorageChangeBegin called
			// twice, an end without a begin, and StorageChangeEnd or StorageChanged repeated.
			StorageChangeBeginAlreadyCalled = Localizer.Text("StorageChangeBegin has already been called.");
			StorageChangeBeginNotCalled = Localizer.Text("StorageChangeBegin has not been called.");
			StorageChangeEndAlreadyCalled = Localizer.Text("StorageChangeEnd has already been called.");
			StorageChangedAlreadyCalled = Localizer.Text("StorageChanged has already been called.");
			// Both refuse table views in virtual mode, the first for GetDefaultTableViewRows and
			// the second for SetTableViewRows.
			VirtualViewsNotAllowedDefaultRows = Localizer.Text("Table views in virtual mode are not allowed in GetDefaultTableViewRows method.");
			VirtualViewsNotAllowedSetRows = Localizer.Text("Table views in virtual mode are not allowed in SetTableViewRows method.");
			// For a composite view, each element of tableRows must be an array of rows of the
			// constituent tables, and TableRowsCollectionCountMismatch covers an element whose
			// count differs from the number of main constituent tables.
			CompositeViewRowsElementFormat = Localizer.Text("For a composite table view, each element of tableRows must be an array of rows of constituent simple tables.");
			TableRowsElementInvalid = Localizer.Text("An element of tableRows is neither a C1DataRow and an ICollection.");
			TableRowsCollectionCountMismatch = Localizer.Text("The number of elements (table rows) in a collection element of tableRows is not equal to the number of main constituent simple tables in the composite table view.");
			// Another ': ' prefix, for the offending sort variable.
			InvalidSortVariable = Localizer.Text("Invalid variable in Sort: ");
			// Five rows by four columns: the flag value, its DesignViewMode, a bool that is false
			// in every row, and a localized description.
			object[,] c = (new object[5, 4]);
			c[0, 0] = ListChangedFlags.None;
			// Only None is marked Boolean_Default; the three middle rows are Boolean_Flags and the
			// last row is Boolean_Exclusive.
			c[0, 1] = DesignViewMode.Boolean_Default;
			c[0, 2] = false;
			// The description is the only localized cell in each row; the flag, mode and bool
			// cells are fixed values.
			c[0, 3] = Localizer.Text("Indicates that no flags are set (default), the method of sending notifications is optimized, but may not work with some non-C1 bound controls, because it\'s not ADO.NET-compatible.");
			c[1, 0] = ListChangedFlags.SuppressInEditMode;
			c[1, 1] = DesignViewMode.Boolean_Flags;
			c[1, 2] = false;
			c[1, 3] = Localizer.Text("Indicates that notifications are not sent while in edit mode.");
			c[2, 0] = ListChangedFlags.NotifyEndEdit;
			c[2, 1] = DesignViewMode.Boolean_Flags;
			c[2, 2] = false;
			c[2, 3] = Localizer.Text("Indicates that notifications are sent on exiting edit mode, in EndEdit.");
			c[3, 0] = ListChangedFlags.NotifyAddNewTwice;
			c[3, 1] = DesignViewMode.Boolean_Flags;
			c[3, 2] = false;
			c[3, 3] = Localizer.Text("Indicates that a second ListChangedType.ItemAdded notification is sent when an added row exits \'new\' state (on EndAddNew).");
			c[4, 0] = ListChangedFlags.AdoNet;
			// AdoNet is the only Boolean_Exclusive entry in this table.
			c[4, 1] = DesignViewMode.Boolean_Exclusive;
			c[4, 2] = false;
			c[4, 3] = Localizer.Text("Indicates that the method of sending notifications is ADO.NET-compatible.");
			// The local c is then pointed at a new array, so ListChangedFlagOptions keeps the 5×4
			// table built above.
			ListChangedFlagOptions = c;
			// Four rows in the same column layout: None and All are Boolean_Exclusive, and the two
			// single flags between them are Boolean_Flags.
			c = (new object[4, 4]);
			c[0, 0] = DataObjectsAssemblyFlags.None;
			c[0, 1] = DesignViewMode.Boolean_Exclusive;
			c[0, 2] = false;
			c[0, 3] = Localizer.Text("Indicates that no flags are set.");
			c[1, 0] = DataObjectsAssemblyFlags.DataSetNamespaces;
			c[1, 1] = DesignViewMode.Boolean_Flags;
			c[1, 2] = false;
			c[1, 3] = Localizer.Text("Indicates that each data set has its own namespace.");
			c[2, 0] = DataObjectsAssemblyFlags.StaticNameFields;
			c[2, 1] = DesignViewMode.Boolean_Flags;
			c[2, 2] = false;
			c[2, 3] = Localizer.Text("Indicates that static fields for field, table, table view and relation names are to be generated.");
			c[3, 0] = DataObjectsAssemblyFlags.All;
			c[3, 1] = DesignViewMode.Boolean_Exclusive;
			c[3, 2] = false;
			c[3, 3] = Localizer.Text("Indicates that all flags are set.");
			AssemblyFlagOptions = c;
			// TablePrefix and DataSetPrefix end in '_' so a name can follow; for example, "table_"
			// + "Orders" gives "table_Orders".
			SchemaDefName = "C1SchemaDef";
			TablePrefix = "table_";
			DataSetPrefix = "dataset_";
			DataSchemaName = "C1DataSchema";
			// Stored in upper case, including the leading dot.
			DllExtension = ".DLL";
			BlankText = "";
			OleDbProviderName = "OLE DB";
			SqlServerProviderName = "SqlServer";
			OracleProviderName = "Oracle";
			MsOracleProviderName = "MSOracle";
			BorlandProviderName = "BorlandDataProvider";
			CustomProviderName = "Custom";
			SimpleRefName = "SimpleRef";
			ComplexRefName = "ComplexRef";
			ComplexDefRefName = "ComplexDefRef";
			BaseRefName = "BaseRef";
			DataSetName = "C1DataSet";
			// Holds two placeholders for string.Format; for example, the arguments "a" and "b"
			// give "_C1Data_a:b:_SchemaKeyInSession".
			SchemaSessionKeyFormat = "_C1Data_{0}:{1}:_SchemaKeyInSession";
			PoolSessionKeyFormat = "_C1Data_{0}:{1}:_PoolKeyInSession";
			// Each fragment holds only the Provider= part and ends in ';', so further
			// keyword=value pairs can be appended.
			JetOleDbConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;";
			SqlOleDbConnectionString = "Provider=SQLOLEDB.1;";
			OraOleDbConnectionString = "Provider=OraOLEDB.Oracle.1;";
		}
		
		
		/// <summary>
		/// These fields have no initializers and get their values only in the static constructor;
		/// readonly blocks reassignment anywhere else.
		/// </summary>
		internal static readonly string RowNotFoundForUpdate;
		internal static readonly string RowNotFoundForRefresh;
		internal static readonly string ActionCanceledByEvent;
		internal static readonly string DataObjectsCaption;
		internal static readonly string DataObjectsErrorCaption;
		internal static readonly string NotSpecified;
		internal static readonly string Unnamed;
		internal static readonly string InvalidVariablePrefix;
		internal static readonly string InvalidParentRow;
		internal static readonly string ChildQualifierInAggregate;
		internal static readonly string AggregateTypeNotSupported;
		internal static readonly string AdditionTypeNotSupported;
		internal static readonly string SubtractionTypeNotSupported;
		internal static readonly string MultiplicationTypeNotSupported;
		internal static readonly string DivisionTypeNotSupported;
		internal static readonly string ComparisonTypeNotSupported;
		internal static readonly string SquareRootTypeNotSupported;
		internal static readonly string OperationNotAllowedWhenClosed;
		internal static readonly string OperationNotAllowedInTransaction;
		internal static readonly string NotAllowedWithCurrentSettings;
		internal static readonly string AddingNewRowAction;
		internal static readonly string DeletingRowsAction;
		internal static readonly string ModifyingDataAction;
		internal static readonly string UpdateAction;
		internal static readonly string FetchingDataAction;
		internal static readonly string IsNotAllowed;
		internal static readonly string InInitializationSuffix;
		internal static readonly string UpdateFailed;
		internal static readonly string ServiceClassNotFound;
		internal static readonly string InvalidJoinField;
		internal static readonly string DatabaseConnectFailed;
		internal static readonly string DatabaseConnectFailedTableView;
		internal static readonly string CircularCalculationDependencies;
		internal static readonly string EmptyExpression;
		internal static readonly string TableViewFieldCompositeMismatch;
		internal static readonly string TableFieldTableMismatch;
		internal static readonly string ObjectHasNoFields;
		internal static readonly string IncorrectCompositeJoins;
		internal static readonly string TableNotFound;
		internal static readonly string MultiConnectionJoinsRestricted;
		internal static readonly string FilterConditionsNotApplicable;
		internal static readonly string InvalidRelationParentChild;
		internal static readonly string InvalidViewRelation;
		internal static readonly string InvalidCompositeViewRelation;
		internal static readonly string NoJoinConditionInRelation;
		internal static readonly string NoTableViewsInComposite;
		internal static readonly string CompositeDiagramHasLoops;
		internal static readonly string CompositeTableMultipleParents;
		internal static readonly string CompositeTableSingleParentRequired;
		internal static readonly string CompositeDiagramLoopsOrUnrelated;
		internal static readonly string CompositeFieldsMustBeCompositeFields;
		internal static readonly string FieldCannotBeNullOrEmpty;
		internal static readonly string NoTargetRowForOperation;
		internal static readonly string DataFieldNotInTable;
		internal static readonly string C1DataTableMustRepresentTable;
		internal static readonly string SchemaFilePathNotSpecified;
		internal static readonly string TableLogicAlreadyExists;
		internal static readonly string DataSetLogicAlreadyExists;
		internal static readonly string DbTablePropertyEmpty;
		internal static readonly string InvalidJoinParentChildFields;
		internal static readonly string TableViewNameAndAliasEmpty;
		internal static readonly string NoFieldsForInsert;
		internal static readonly string NoFieldsForDeleteLocate;
		internal static readonly string NoFieldsForUpdate;
		internal static readonly string NoFieldsForUpdateLocate;
		internal static readonly string RowStateFilterModifiedConflict;
		internal static readonly string RowStateFilterChildModifiedOriginal;
		internal static readonly string RowStateFilterSimpleTableOnly;
		internal static readonly string DataViewIsDefaultRequiresName;
		internal static readonly string ChildAddNewParentNotEnded;
		internal static readonly string RelationSchemasMismatch;
		internal static readonly string CompositeMultipleConnectionsDisallowed;
		internal static readonly string DuplicatePrimaryKeyInComposite;
		internal static readonly string VirtualCompositeSingleConnection;
		internal static readonly string VirtualPrimaryKeyUndefined;
		internal static readonly string VirtualInvalidSortFields;
		internal static readonly string FillSortNotUnique;
		internal static readonly string ViewsNotAllowedInVirtualMode;
		internal static readonly string VirtualModeNotAllowedInChild;
		internal static readonly string RowCommitDatabaseError;
		internal static readonly string CommitFailed;
		internal static readonly string ErrorsOccurred;
		internal static readonly string ConflictingCardinality;
		internal static readonly string ConflictingEnforceConstraints;
		internal static readonly string ConflictingDeleteCascadeRule;
		internal static readonly string ConflictingUpdateCascadeRule;
		internal static readonly string ConflictingUpdateCascadeServer;
		internal static readonly string PrimaryKeyFieldsMissingInView;
		internal static readonly string PrimaryKeyUndefinedOrInvalid;
		internal static readonly string OracleProviderCreateFailed;
		internal static readonly string MicrosoftOracleProviderCreateFailed;
		internal static readonly string BorlandProviderCreateFailed;
		internal static readonly string ServerOperationTimedOut;
		internal static readonly string MemoryResidentViewMustBeReadOnly;
		internal static readonly string SchemaVersionNotSupported;
		internal static readonly string SchemaSavedWithPreviousVersion;
		internal static readonly string EvaluationModeExceptionMessage;
		internal static readonly string EvaluationModeWarning;
		internal static readonly string CachedTablesNeedPrimaryKeys;
		internal static readonly string CachedViewsMustBeStatic;
		internal static readonly string GetRowsRowNotInView;
		internal static readonly string GetRowsInvalidRow;
		internal static readonly string GetChildRowsRowNotInChildView;
		internal static readonly string GetChildRowsInvalidRow;
		internal static readonly string RelationNoGetParentRow;
		internal static readonly string GetParentRowInvalidRow;
		internal static readonly string GetParentRowNotInParentView;
		internal static readonly string EnableConstraintsFailed;
		internal static readonly string DataAdapterRequiresSqlBased;
		internal static readonly string DataAdapterMustInheritDbAdapter;
		internal static readonly string UpdateOneToManyTableNotAllowed;
		internal static readonly string UpdateCompositeTableNotAllowed;
		internal static readonly string AcceptChangesOneToManyNotAllowed;
		internal static readonly string RejectChangesOneToManyNotAllowed;
		internal static readonly string AcceptChangesSimpleTablesOnly;
		internal static readonly string RejectChangesSimpleTablesOnly;
		internal static readonly string SimpleTableNotInDataSet;
		internal static readonly string DynamicConnectionsInvalid;
		internal static readonly string DataProviderDllNameMissing;
		internal static readonly string DataProviderDllNotFound;
		internal static readonly string ConnectionTypeNotFound;
		internal static readonly string CommandTypeNotFound;
		internal static readonly string ParameterTypeNotFound;
		internal static readonly string StructureImportNotSupportedCustom;
		internal static readonly string StorageChangeBeginAlreadyCalled;
		internal static readonly string StorageChangeBeginNotCalled;
		internal static readonly string StorageChangeEndAlreadyCalled;
		internal static readonly string StorageChangedAlreadyCalled;
		internal static readonly string VirtualViewsNotAllowedDefaultRows;
		internal static readonly string VirtualViewsNotAllowedSetRows;
		internal static readonly string CompositeViewRowsElementFormat;
		internal static readonly string TableRowsElementInvalid;
		internal static readonly string TableRowsCollectionCountMismatch;
		internal static readonly string InvalidSortVariable;
		/// <summary>
		/// readonly fixes only the array references; the cells of these tables can still be changed
		/// by any code that can reach them.
		/// </summary>
		internal static readonly object[,] ListChangedFlagOptions;
		internal static readonly object[,] AssemblyFlagOptions;
		internal static readonly string SchemaDefName;
		internal static readonly string TablePrefix;
		internal static readonly string DataSetPrefix;
		internal static readonly string DataSchemaName;
		internal static readonly string DllExtension;
		internal static readonly string BlankText;
		/// <summary>OleDB string identifier (must not localize this string).</summary>
		internal static readonly string OleDbProviderName;
		/// <summary>SqlServer string identifier (must not localize this string).</summary>
		internal static readonly string SqlServerProviderName;
		/// <summary>Oracle string identifier (must not localize this string).</summary>
		internal static readonly string OracleProviderName;
		/// <summary>MSOracle string identifier (must not localize this string).</summary>
		internal static readonly string MsOracleProviderName;
		/// <summary>BorlandDataProvider string identifier (must not localize this string).</summary>
		internal static readonly string BorlandProviderName;
		/// <summary>Custom string identifier (must not localize this string).</summary>
		internal static readonly string CustomProviderName;
		/// <summary>SimpleRef string identifier (must not localize this string).</summary>
		internal static readonly string SimpleRefName;
		/// <summary>ComplexRef string identifier (must not localize this string).</summary>
		internal static readonly string ComplexRefName;
		/// <summary>ComplexDefRef string identifier (must not localize this string).</summary>
		internal static readonly string ComplexDefRefName;
		/// <summary>BaseRef string identifier (must not localize this string).</summary>
		internal static readonly string BaseRefName;
		/// <summary>C1DataSet string identifier (must not localize this string).</summary>
		internal static readonly string DataSetName;
		/// <summary>
		/// Callers must supply two format arguments, or string.Format throws a FormatException.
		/// </summary>
		internal static readonly string SchemaSessionKeyFormat;
		/// <summary>
		/// Uses the same two-placeholder layout as SchemaSessionKeyFormat but a different final
		/// segment, so the pool key and the schema key for the same arguments never coincide.
		/// </summary>
		internal static readonly string PoolSessionKeyFormat;
		/// <summary>String defining ConnectionString for the Microsoft OLE DB provider for Microsoft Jet 4.0 (Access 2000 format database). This string doesn&apos;t need to be localized.</summary>
		public static readonly string JetOleDbConnectionString;
		/// <summary>String defining ConnectionString for the Microsoft OLE DB provider for SQL Server. This string doesn&apos;t need to be localized.</summary>
		public static readonly string SqlOleDbConnectionString;
		/// <summary>String defining ConnectionString for the Microsoft OLE DB provider for Oracle. This string doesn&apos;t need to be localized.</summary>
		public static readonly string OraOleDbConnectionString;
	}
}
