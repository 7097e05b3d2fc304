/*
 * Holds the strings and a few integer values that the design-time code reads, as static read-only
 * fields of one internal class. The localized texts are resolved once, when the class is first
 * used, by passing the English text to Localizer.Text. Whatever Localizer.Text returns at that
 * moment is kept for the rest of the process, so a later change of language does not change these
 * fields. Fields that are not passed through Localizer.Text keep their literal values exactly.
 */
namespace C1.Data.Design
{
	// strings used by the design-time code
	internal class DesignResources
	{
		/// <summary>
		/// Texts passed through Localizer.Text can be localized; names, suffixes and extensions below are
		/// left as plain literals because code matches them.
		/// </summary>
		internal static readonly string DataObjectsTitle = C1.Util.Localization.Localizer.Text("C1 DataObjects");
		internal static readonly string AdapterExistsPrompt = C1.Util.Localization.Localizer.Text("DataAdapter for this table already exists. Do you want to create a new one?");
		/// <summary>
		/// Starts with a space, a dash and a space, so it can be appended directly after a name to
		/// form a title.
		/// </summary>
		internal static readonly string BusinessLogicEventsSuffix = C1.Util.Localization.Localizer.Text(" - Business Logic Events");
		internal static readonly string BusinessLogicEventsTitle = C1.Util.Localization.Localizer.Text("Business Logic Events");
		/// <summary>
		/// A registry key path written with escaped backslashes; each doubled backslash in the
		/// literal is one separator in the path.
		/// </summary>
		internal static readonly string AssemblyFoldersKeyPath = "SOFTWARE\\Microsoft\\.NETFramework\\AssemblyFolders\\C1Studio";
		internal static readonly string SchemaDesignerTitle = C1.Util.Localization.Localizer.Text("Schema Designer");
		internal static readonly string CreateBusinessLogicMenu = C1.Util.Localization.Localizer.Text("Create Business Logic Components");
		internal static readonly string CreateDataAdapterMenu = C1.Util.Localization.Localizer.Text("Create DataAdapter");
		internal static readonly string SchemaDesignerRunningMessage = C1.Util.Localization.Localizer.Text("Schema Designer is already running");
		internal static readonly string DesignerExecutableName = "C1.Data.Designer.exe";
		/// <summary>
		/// Ends with a carriage return and a line feed, so error text appended after it starts on
		/// its own line.
		/// </summary>
		internal static readonly string DesignerStartErrorMessage = C1.Util.Localization.Localizer.Text("Could not start Schema Designer. Error: \r\n");
		/// <summary>
		/// Ends with a space, so a connection type name appended after it reads as part of the same
		/// sentence.
		/// </summary>
		internal static readonly string AdapterTypeNotFoundMessage = C1.Util.Localization.Localizer.Text("Data adapter type not found for connection type ");
		internal static readonly string PropertyLockedMessage = C1.Util.Localization.Localizer.Text("This property cannot be changed while Schema Designer is open.");
		internal static readonly string TableLogicAdapterHint = C1.Util.Localization.Localizer.Text("C1TableLogic.DataAdapter property can be specified only if DbTable.DataMode = SqlBased.");
		internal static readonly string ExpressTableAdapterHint = C1.Util.Localization.Localizer.Text("C1ExpressTable.DataAdapter property can be specified only if C1ExpressTable.SelectCommandText is not empty.");
		internal static readonly string EditRelationsMenu = C1.Util.Localization.Localizer.Text("Edit Relations...");
		internal static readonly string SaveSchemaMenu = C1.Util.Localization.Localizer.Text("Save schema...");
		internal static readonly string ProductName = C1.Util.Localization.Localizer.Text("VelteNor DataExpress");
		/// <summary>
		/// Holds a {0} placeholder, which a composite-format call such as string.Format fills with
		/// the relation name; without that call the braces appear literally.
		/// </summary>
		internal static readonly string MissingParentChildTablesMessage = C1.Util.Localization.Localizer.Text("Please specify Parent and Child tables for relation {0}.");
		internal static readonly string MissingUsingFieldsMessage = C1.Util.Localization.Localizer.Text("Please specify \"using fields of\" for composite table in relation {0}.");
		internal static readonly string MissingJoinsMessage = C1.Util.Localization.Localizer.Text("Please specify joins for relation {0}.");
		internal static readonly string CompositeTableEditorMenu = C1.Util.Localization.Localizer.Text("Composite Table Editor...");
		internal static readonly string EditFieldsMenu = C1.Util.Localization.Localizer.Text("Edit Fields...");
		internal static readonly string RetrieveFieldsButton = C1.Util.Localization.Localizer.Text("Retrieve Fields");
		/// <summary>
		/// This text is identical to the texts of RetrieveFieldsWarning and EditFieldsWarning, but
		/// each field is a separate value, so rewording one leaves the other two unchanged.
		/// </summary>
		internal static readonly string DeleteFieldsWarning = C1.Util.Localization.Localizer.Text("Warning: All existing fields will be deleted. Proceed?");
		internal static readonly string InvalidTableNameMessage = C1.Util.Localization.Localizer.Text("Invalid database table name");
		/// <summary>
		/// Like the other table messages with {0}, this placeholder expects the table name as the
		/// first format argument.
		/// </summary>
		internal static readonly string MissingTableNameMessage = C1.Util.Localization.Localizer.Text("Database table name is not specified for table {0}.");
		internal static readonly string InternalRelationErrorMessage = C1.Util.Localization.Localizer.Text("Internal error (normally, you should not see this message): No underlying relation for one or more view relations.");
		internal static readonly string MissingParentJoinMessage = C1.Util.Localization.Localizer.Text("Table {0} does not have joins connecting it to its parent.");
		internal static readonly string InvalidJoinMessage = C1.Util.Localization.Localizer.Text("Invalid join condition for table {0}.");
		internal static readonly string AddJoinFailedMessage = C1.Util.Localization.Localizer.Text("Could not add join. Check that table names are specified for this node and its parent.");
		internal static readonly string EditJoinTitle = C1.Util.Localization.Localizer.Text("Edit join");
		internal static readonly string SelectTableMessage = C1.Util.Localization.Localizer.Text("Please select a table from the list.");
		internal static readonly string RetrieveFieldsWarning = C1.Util.Localization.Localizer.Text("Warning: All existing fields will be deleted. Proceed?");
		internal static readonly string EditFieldsWarning = C1.Util.Localization.Localizer.Text("Warning: All existing fields will be deleted. Proceed?");
		internal static readonly string RetrieveFieldsFailedMessage = C1.Util.Localization.Localizer.Text("Could not retrieve fields. Make sure that ConnectionString or ConnectionComponent is specified.");
		internal static readonly string SqlFieldsTitle = C1.Util.Localization.Localizer.Text("SQL fields");
		internal static readonly string DataObjectsExtension = ".DataObjects";
		internal static readonly string AssemblyManagerName = "C1DataObjectsAssemblyManager";
		internal static readonly string DllExtension = ".DLL";
		/// <summary>
		/// Lowercase suffixes kept exactly as written, since they are appended to or matched
		/// against names.
		/// </summary>
		internal static readonly string TableSuffix = "_table";
		internal static readonly string TableViewSuffix = "_tableView";
		internal static readonly string CompositeTableTag = "C1_DATAEXPRESS_COMPOSITE";
		/// <summary>
		/// The angle brackets and the ellipsis are part of the label text itself.
		/// </summary>
		internal static readonly string CompositeNodeLabel = "<Composite...>";
		internal static readonly string ConnectionStringProperty = "ConnectionString";
		internal static readonly string NewRelationName = "NewRelation";
		internal static readonly string NewViewRelationName = "NewViewRelation";
		internal static readonly string ExpressFieldName = "ExpressField";
		/// <summary>
		/// These values are static readonly rather than const, so they are read at run time and
		/// cannot appear in switch case labels or attribute arguments. They are declared out of
		/// numeric order, so read them by name and not by position.
		/// </summary>
		internal static readonly int ModeOne = 1;
		internal static readonly int ModeZero = 0;
		internal static readonly int ModeThree = 3;
		internal static readonly int ModeTwo = 2;
	}
}
