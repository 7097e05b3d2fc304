using System;
using System.ComponentModel;
using System.Data;
using SchemaObjects = C1.Data.SchemaObjects;

namespace App.Data
{
	using Util = C1.Util;
	/// <summary>
	/// Module - program constants.
	/// </summary>
	/// <exclude/>
	public class Consts
	{
		// List of images
		public static readonly int imgNewTable              = 0;
		/// <summary>
		/// Each value is a position in the designer's image list. The numbering must match the
		/// order of the images in that list.
		/// </summary>
		public static readonly int imgDelete                = 1;
		public static readonly int imgCompositeTable        = 2;
		public static readonly int imgCompositeTables       = 3;
		public static readonly int imgTableField            = 4;
		public static readonly int imgDbTable               = 5;
		public static readonly int imgDbTables              = 6;
		public static readonly int imgArrayTable            = 7;
		public static readonly int imgArrayTables           = 8;
		public static readonly int imgTable                 = 9;
		public static readonly int imgDataSetDef            = 10;
		public static readonly int imgNewDataSetDef         = 11;
		public static readonly int imgRelation              = 12;
		public static readonly int imgNewRelation           = 13;
		public static readonly int imgCalcField             = 14;
		public static readonly int imgArrowDown             = 15;
		public static readonly int imgArrowUp               = 16;
		public static readonly int imgArrowLeft             = 17;
		public static readonly int imgArrowRight            = 18;
		public static readonly int imgNewTableField         = 19;
		public static readonly int imgOleDbSchemaConnection = 20;
		public static readonly int imgSchemaConnection      = 21;
		public static readonly int imgJoinCondition         = 22;
		public static readonly int imgNewJoinCondition      = 23;
		public static readonly int imgTableView             = 24;
		public static readonly int imgNewSchemaConnection   = 25;
        
		public static readonly int imgDatabaseTable         = 26;
		public static readonly int imgDatabaseTableField    = 27;
		public static readonly int imgRefresh               = 28;
		public static readonly int imgPointer               = 29;
		public static readonly int imgKeyTableField         = 30;
		public static readonly int imgLockedTableField      = 31;
		public static readonly int imgTableViewField        = 32;
		public static readonly int imgKeyTableViewField     = 33;
		public static readonly int imgNewTableViewField     = 34;
		public static readonly int imgNewConstraint         = 35;
		public static readonly int imgConstraint            = 36;
		public static readonly int imgNewCalculation        = 37;
		public static readonly int imgCalculation           = 38;
		public static readonly int imgRetrieveFields        = 39;

		// List of images for verification results
		public static readonly int imgVerifying             = 0;
		public static readonly int imgError                 = 1;
		public static readonly int imgWarning               = 2;
		public static readonly int imgTableError            = 3;
		public static readonly int imgDataSetDefError       = 4;
		public static readonly int imgRelationError         = 5;
		public static readonly int imgConnectionError       = 6;
		public static readonly int imgDone                  = 7;
		public static readonly int imgTableOK               = 8;
		public static readonly int imgRelationOK            = 9;
		public static readonly int imgDiffChecking          = 10;

		// Strings
		public static readonly string strProductName = Util.Localization.T.NH("VelteNor DataObjects Schema Designer");
		public static readonly string strC1DataProductName = Util.Localization.T.NH("VelteNor DataObjects for .NET");
		public static readonly string strSchemaDesigner = Util.Localization.T.NH("Schema Designer");
		public static readonly string strError = Util.Localization.T.NH("Error");
		public static readonly string strUntitled = Util.Localization.T.NH("Untitled");
		public static readonly string strTables = Util.Localization.T.NH("Tables");
		public static readonly string strTable = Util.Localization.T.NH("Table");
		public static readonly string strRelations = Util.Localization.T.NH("Relations");
		public static readonly string strRelation = Util.Localization.T.NH("Relation");
		public static readonly string strDatabaseTables = Util.Localization.T.NH("DB Tables");
		public static readonly string strDatabaseTable = Util.Localization.T.NH("DB Table");
		public static readonly string strDataSetDefs = Util.Localization.T.NH("DataSets");
		public static readonly string strDataSetDef = Util.Localization.T.NH("DataSet");
		public static readonly string strCompositeTables = Util.Localization.T.NH("Composite Tables");
		public static readonly string strCompositeTable = Util.Localization.T.NH("Composite Table");
		public static readonly string strCompositeTable2 = Util.Localization.T.NH("CompositeTable");
		public static readonly string strDbTables = Util.Localization.T.NH("Simple Tables");
		public static readonly string strDbTable = Util.Localization.T.NH("Table");
		public static readonly string strField = Util.Localization.T.NH("Field");
		public static readonly string strTableField = Util.Localization.T.NH("TableField");
		public static readonly string strCompositeTableField = Util.Localization.T.NH("CompositeTableField");
		public static readonly string strDatabaseField = Util.Localization.T.NH("Field");
		public static readonly string strConnections = Util.Localization.T.NH("Connections");
		public static readonly string strConnection = Util.Localization.T.NH("Connection");
		public static readonly string strView = Util.Localization.T.NH("View");
		public static readonly string strViews = Util.Localization.T.NH("Views");
		public static readonly string strAlias = Util.Localization.T.NH("Alias");
		public static readonly string strAliases = Util.Localization.T.NH("Aliases");
		public static readonly string strSchema = Util.Localization.T.NH("Schema");
		public static readonly string strViewRelation = Util.Localization.T.NH("ViewRelation");
		public static readonly string strCompositeDefRelation = Util.Localization.T.NH("CompositeDefRelation");
		public static readonly string strViewRelations = Util.Localization.T.NH("View relations");
		public static readonly string strConstraints = Util.Localization.T.NH("Constraints");
		public static readonly string strCalculations = Util.Localization.T.NH("Calculations");
		public static readonly string strJoinConditions = Util.Localization.T.NH("Join Conditions");
		public static readonly string strCollection = Util.Localization.T.NH("Collection");
		public static readonly string strTableView = Util.Localization.T.NH("Table view");
		public static readonly string strCompositeDefView = Util.Localization.T.NH("CompositeDefView");
		public static readonly string strTableViewField = Util.Localization.T.NH("Table view field");
		public static readonly string strTableViewFieldsWillBeDeleted = Util.Localization.T.NH("Existing TableView fields will be deleted. Continue?");
		public static readonly string strTableFieldsWillBeDeleted = Util.Localization.T.NH("Existing Table fields will be deleted. Continue?");
		public static readonly string strCouldNotRenameSchemaObject = Util.Localization.T.NH("Could not rename {0} {1}. Make sure the new name is unique.");
		public static readonly string strCouldNotRenameTableField = Util.Localization.T.NH("Could not rename table field {0}. Make sure the new name is unique.");
		public static readonly string strCouldNotRetrieveFields_NoConnection = Util.Localization.T.NH("Could not retrieve fields. Connection property not specified.");
		public static readonly string strCouldNotRetrieveFields_NoSelectCommandText = Util.Localization.T.NH("Could not retrieve fields. SelectCommandText property not specified.");
		public static readonly string strCouldNotRetrieveFields_NoDbTable = Util.Localization.T.NH("Could not retrieve fields. DbTableName property not specified.");
		public static readonly string strCouldNotRetrieveFields = Util.Localization.T.NH("Could not retrieve fields. Check Connection, DbTableName and SelectCommandText properties.");
		public static readonly string strTableDefPropNotSpecified = Util.Localization.T.NH("Table property is not specified.");
		public static readonly string strErrorLoadingSchema = Util.Localization.T.NH("Error loading schema from file. Additional information: {0}");
		public static readonly string strErrorSavingSchema = Util.Localization.T.NH("Error saving schema to file. Additional information: {0}");
		public static readonly string strSchemaModified = Util.Localization.T.NH("Do you want to save changes to {0}?");
		public static readonly string strSpecifyConnString = Util.Localization.T.NH("Connection string is not specified");
		public static readonly string strDbConnectionError = Util.Localization.T.NH("Database connection error. Check connection string, user name and password.");
		public static readonly string strDbConnectionEmpty = Util.Localization.T.NH("Database contains no tables for this user.");
		public static readonly string strTableInUse = Util.Localization.T.NH("Table {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the table?");
		public static readonly string strFieldInUse = Util.Localization.T.NH("Field {0} is used in one or more relations. Some properties will be set to null and some objects will be removed. Do you want to delete the field?");
		public static readonly string strRelationInUse = Util.Localization.T.NH("Relation {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the relation?");
		public static readonly string strConnectionInUse = Util.Localization.T.NH("Connection {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the connection?");
		public static readonly string strTableFieldsInUse = Util.Localization.T.NH("One or more existing table fields are used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to proceed?");
		public static readonly string strConfirmDeleteOperation = Util.Localization.T.NH("Do you want to delete {0} {1}?");
		public static readonly string strConfirmDeleteRangeOperation = Util.Localization.T.NH("Do you want to delete {0} objects(s)?");
		public static readonly string strConfirmRetrieveDbFields = Util.Localization.T.NH("Do you want to retrieve fields? All existing fields will be deleted.");
		/// <summary>
		/// Appended to a caption, hence the leading space. For example, "R1" becomes "R1
		/// (inverted)".
		/// </summary>
		public static readonly string strInversionRequired = Util.Localization.T.NH(" (inverted)");
		public static readonly string strConfirmClearBeforeImporting = Util.Localization.T.NH("Clear schema before import?");
		public static readonly string strVerificationFailed = Util.Localization.T.NH("Schema verification failed. Using this schema may cause errors. Save anyway?");
		public static readonly string strNoSelectedTables = Util.Localization.T.NH("No selected tables to import. Please select tables you want to import to schema.");
		public static readonly string strDataLinksDialogAlreadyRunning = Util.Localization.T.NH("Connection String Builder (Data Link Properties dialog) already open.");
		public static readonly string strCouldNotLoadHelpFile = Util.Localization.T.NH("Cannot find the help file. C1DataObjects may not be correctly installed.");
		public static readonly string strCouldNotFindHelpFileInfo = Util.Localization.T.NH("Could not find information about help file in registry. Check that C1DataObjects is correctly installed.");
		/// <summary>
		/// Path fragment with a leading backslash, meant to be appended to an install folder. It is
		/// not localized, since it names a file.
		/// </summary>
		public static readonly string strHelpFileName = "\\Help\\C1DataObjectsNet.chm";
		public static readonly string strWarningNoCategoriesToImport = Util.Localization.T.NH("You need to check at least one category of objects for import to proceed.");
		public static readonly string strAddAbsentFieldsPressNextOrCancel = Util.Localization.T.NH("Press Next if you have selected all necessary tables and fields. Press Cancel to exit.");
		public static readonly string strAddAbsentFieldsPressFinishOrCancel = Util.Localization.T.NH("Press Finish to add selected tables and fields to the schema. Press Cancel to exit.");
		public static readonly string strSpecifyConnecion = Util.Localization.T.NH("Please select connection object.");
		public static readonly string strReportTitle = Util.Localization.T.NH("VelteNor Data(tm) Schema Designer report");
		public static readonly string strOperationAborted = Util.Localization.T.NH("Operation aborted.");
		public static readonly string strCantConnectForCustomProvider = Util.Localization.T.NH("Connecting to database is not supported for ConnectionType=Custom.");
		public static readonly string strCantImportDatabaseStructureForCustomProvider = Util.Localization.T.NH("Database structure import is not supported for ConnectionType=Custom.");
		public static readonly string strCantBuildConnStringForCustomProvider = Util.Localization.T.NH("Data Link dialog is not supported for ConnectionType=Custom. Type ConnectionString manually.");
		public static readonly string strExceptionNotLicensed = Util.Localization.T.NH("VelteNor DataObjects for .NET is not licensed for design-time use on this computer.");

		// Labels
		public static readonly string strRetrieveFields      = Util.Localization.T.NH("Retrieve fields");
		public static readonly string strRetrieveAllFields   = Util.Localization.T.NH("Retrieve all fields");
		public static readonly string strRetrieveNewFields   = Util.Localization.T.NH("Add absent fields");
		public static readonly string strFields              = Util.Localization.T.NH("Fields...");
		public static readonly string strFields2             = Util.Localization.T.NH("Fields");
		public static readonly string strRemove              = Util.Localization.T.NH("Remove");
		public static readonly string strModified            = Util.Localization.T.NH("Modified");
		public static readonly string strNext                = Util.Localization.T.NH("Next >");
		public static readonly string strFinish              = Util.Localization.T.NH("Finish");
		public static readonly string strNewConnection       = Util.Localization.T.NH("Use new connection string");
		public static readonly string strEmpty               = Util.Localization.T.NH("Empty");
		public static readonly string strOutput              = Util.Localization.T.NH("Output");
		public static readonly string strNone                = Util.Localization.T.NH("(None)");
		/// <summary>
		/// Suffix appended to a caption, with a leading space.
		/// </summary>
		public static readonly string strSqlBasedMark        = Util.Localization.T.NH(" (SQL)");

		// Status bar
		public static readonly string strFile_Exit                  = Util.Localization.T.NH("Exit schema designer");
		public static readonly string strFile_Save                  = Util.Localization.T.NH("Save the current schema");
		public static readonly string strFile_Open                  = Util.Localization.T.NH("Read schema from a file");
		public static readonly string strFile_SaveAs                = Util.Localization.T.NH("Save the schema with a new name");
		public static readonly string strFile_Reopen                = Util.Localization.T.NH("Open recently edited schema");
		public static readonly string strEdit_Cut                   = Util.Localization.T.NH("Cuts the selection and moves it to the clipboard");
		public static readonly string strEdit_Copy                  = Util.Localization.T.NH("Copies the selection to the clipboard");
		public static readonly string strEdit_Delete                = Util.Localization.T.NH("Deletes the selected items");
		public static readonly string strEdit_Paste                 = Util.Localization.T.NH("Inserts the clipboard contents");
		public static readonly string strView_Tables                = Util.Localization.T.NH("Shows or hides the Tables window");
		public static readonly string strView_DataSetDefs           = Util.Localization.T.NH("Shows or hides the DataSets window");
		public static readonly string strView_Relations             = Util.Localization.T.NH("Shows or hides the Relations window");
		public static readonly string strView_Connections           = Util.Localization.T.NH("Shows or hides the Connections window");
		public static readonly string strView_DatabaseTables        = Util.Localization.T.NH("Shows or hides the Database Tables window");
		public static readonly string strSchema_Verify              = Util.Localization.T.NH("Verifies the schema");
		public static readonly string strSchema_ConnectToDb         = Util.Localization.T.NH("Connects to a database");
		public static readonly string strSchema_Clear               = Util.Localization.T.NH("Removes all schema objects");
		public static readonly string strSchema_Import              = Util.Localization.T.NH("Imports database structure");
		public static readonly string strSchema_Options             = Util.Localization.T.NH("Shows the Options dialog");
		public static readonly string strSchema_AddAbsentObjects    = Util.Localization.T.NH("Imports database objects (tables, fields, relations) existing in the database and absent in the schema.");
		public static readonly string strSchema_DiffTool            = Util.Localization.T.NH("Finds differences between schema and database structure that can result from changing the database and other reasons.");
		public static readonly string strWindow_Close               = Util.Localization.T.NH("Close active window");
		public static readonly string strWindow_CloseAll            = Util.Localization.T.NH("Close all windows");
		public static readonly string strHelp_Contents              = Util.Localization.T.NH("Help topics");
		public static readonly string strHelp_About                 = Util.Localization.T.NH("About VelteNor DataObjects");

		// Tooltips
		public static readonly string strParentTable				= Util.Localization.T.NH("Parent table: {0}");
		public static readonly string strChildTable					= Util.Localization.T.NH("Child table: {0}");
		public static readonly string strCardinality				= Util.Localization.T.NH("Cardinality: {0}");
		public static readonly string strTotalViewRelations			= Util.Localization.T.NH("Total view relations: {0}");
		public static readonly string strTotalRelations				= Util.Localization.T.NH("Total relations: {0}");
		public static readonly string strChooseRelationFromMenu		= Util.Localization.T.NH("To get additional information about a relation, select it in the context menu");
		public static readonly string strParentTableView			= Util.Localization.T.NH("Parent table view: {0}");
		public static readonly string strChildTableView				= Util.Localization.T.NH("Child table view: {0}");
		public static readonly string strSelected					= Util.Localization.T.NH("Selected:");

		// Array of verification messages

		private static string[] messageTexts = new string[] {
			Util.Localization.T.NH("Verifying..."),                                                                                                        // = 0
			Util.Localization.T.NH("Table: {0}:"),                                                                                                         // = 1
			Util.Localization.T.NH("Table name not specified"),                                                                                            // = 2
			Util.Localization.T.NH("Bound table must have non-empty Connection and DbTableName"),                                                          // = 3
			Util.Localization.T.NH("SQL-based table must have non-empty Connection and empty DbTableName"),                                                // = 4
			Util.Localization.T.NH("Unbound table must have empty Connection and empty DbTableName"),                                                      // = 5
			Util.Localization.T.NH("Invalid Constraint condition"),                                                                                        // = 6
			Util.Localization.T.NH("Invalid Constraint expression"),                                                                                       // = 7
			Util.Localization.T.NH("Not all CompositeDefView objects in the composite table are properly connected by relations (connectivity conditions are not satisfied)"), // = 8
			Util.Localization.T.NH("There are loops in the composite table diagram"),                                                                      // = 9
			Util.Localization.T.NH("Some CompositeDefView objects have more than one parent"),                                                             // = 10
			Util.Localization.T.NH("CompositeDefView objects {0} and {1} with incoming 1-M relations are mutually unrelated"),                             // = 11
			Util.Localization.T.NH("Table property not specified for the following CompositeDefView: {0}"),                                                // = 12
			Util.Localization.T.NH("Relation property not specified for the following CompositeDefRelation: {0}"),                                         // = 13
			Util.Localization.T.NH("Name property is not specified for one or more TableViews in this DataSet"),                                           // = 14
			Util.Localization.T.NH("Name property is not unique for CompositeDef {0}"),                                                                    // = 15
			Util.Localization.T.NH("Name property is not specified for one or more CompositeDefRelation objects"),                                         // = 16
			Util.Localization.T.NH("Name property is not unique for CompositeDefRelation {0}"),                                                            // = 17
			Util.Localization.T.NH("Table name {0} is not unique"),                                                                                        // = 18
			Util.Localization.T.NH("Table with empty PrimaryKey must be read-only"),                                                                       // = 19
			Util.Localization.T.NH("CompositeDefView {0} is based on an unbound or SQL-based table. It must have DataMode=Bound to be used in a composite table."), // = 20
			Util.Localization.T.NH("CompositeDefView {0} is based on a table with empty PrimaryKey. It cannot be used in a composite table"),               // = 21
			Util.Localization.T.NH("Empty expression: {0}"),                                                                                               // = 22
			Util.Localization.T.NH("SelectCommandText property can be used only with DataMode=SqlBased."),                                                 // = 23
			"",                                                                                                                                            // = 24
			Util.Localization.T.NH("DataSet: {0}"),                                                                                                        // = 25
			Util.Localization.T.NH("DataSet name is not specified"),                                                                                       // = 26
			Util.Localization.T.NH("TableDef property not specified for the following TableView: {0}"),                                                    // = 27
			Util.Localization.T.NH("RelationDef property not specified for the following ViewRelation: {0}"),                                              // = 28
			Util.Localization.T.NH("Name property is not specified for one or more TableView objects in this DataSet"),                                    // = 29
			Util.Localization.T.NH("Name property is not unique for TableView {0}"),                                                                       // = 30
			Util.Localization.T.NH("Name property is not specified for one or more ViewRelation objects in this DataSet"),                                 // = 31
			Util.Localization.T.NH("Name property is not unique for ViewRelation {0}"),                                                                    // = 32
			Util.Localization.T.NH("DataSet name is not unique"),                                                                                          // = 33
			Util.Localization.T.NH("Empty expression: {0}"),                                                                                               // = 34
			"",                                                                                                                                            // = 35
			Util.Localization.T.NH("Relation: {0}"),                                                                                                       // = 36
			Util.Localization.T.NH("Relation name not specified"),                                                                                         // = 37
			Util.Localization.T.NH("Parent property value not specified"),                                                                                 // = 38
			Util.Localization.T.NH("Child property value not specified"),                                                                                  // = 39
			Util.Localization.T.NH("ParentTableView property value not specified"),                                                                        // = 40
			Util.Localization.T.NH("ChildTableView property value not specified"),                                                                         // = 41
			Util.Localization.T.NH("ParentField property not specified for join {0}"),                                                                     // = 42
			Util.Localization.T.NH("ChildField property not specified for join {0}"),                                                                      // = 43
			Util.Localization.T.NH("Relation name is not unique"),                                                                                         // = 44
			"",                                                                                                                                            // = 45
			Util.Localization.T.NH("Connection: {0}"),                                                                                                     // = 46
			Util.Localization.T.NH("Name not specified"),                                                                                                  // = 47
			Util.Localization.T.NH("Connection name is not unique"),                                                                                       // = 48
			"",                                                                                                                                            // = 49
			Util.Localization.T.NH("Warning(s) in table: {0}"),                                                                                            // = 50
			Util.Localization.T.NH("No fields"),                                                                                                           // = 51
			"",                                                                                                                                            // = 52
			Util.Localization.T.NH("Warning(s) in DataSet: {0}"),                                                                                          // = 53
			Util.Localization.T.NH("No TableViews specified"),                                                                                             // = 54
			"",                                                                                                                                            // = 55
			Util.Localization.T.NH("Warning(s) in relation: {0}"),                                                                                         // = 56
			Util.Localization.T.NH("No join conditions specified"),                                                                                        // = 57
			"",                                                                                                                                            // = 58
			Util.Localization.T.NH("Warning(s) in connection: {0}"),                                                                                       // = 59
			Util.Localization.T.NH("No connection string specified"),                                                                                      // = 60
			"",                                                                                                                                            // = 61
			Util.Localization.T.NH("Total {0} error(s), {1} warning(s)")                                                                                   // = 62
		};

		/// <summary>
		/// Indexed in parallel with SchemaConstants.ErrorCodes, so entry i is the text for
		/// ErrorCodes[i]. Adding, removing or reordering a message without the matching change to
		/// ErrorCodes shifts every later text onto the wrong code. The empty entries keep that
		/// alignment and must stay.
		/// </summary>
		internal static string[] Messages
		{
			get
			{
				return messageTexts;
			}
		}

		// ------------------------------------------------------------------
		// Helper functions
		// ------------------------------------------------------------------

		// Convert object to string representation to be used in tree view
		// (in particular in schema objects browser form)
		internal static string GetObjectTypeName(object c)
		{
			// The order of the checks matters when one schema type derives from another: the first
			// matching test wins. A new subtype must be tested before its base type.
			if (c is SchemaObjects.DbTable)
			{
				return strDbTable;
			}
			else if (c is SchemaObjects.CompositeTable)
			{
				return strCompositeTable;
			}
			else if (c is SchemaObjects.TableField)
			{
				return strField;
			}
			else if (c is SchemaObjects.Relation)
			{
				return strRelation;
			}
			else if (c is SchemaObjects.Diagram)
			{
				return strDataSetDef;
			}
			else if (c is SchemaObjects.Connection)
			{
				return strConnection;
			}
			else if (c is SchemaObjects.Schema)
			{
				return strSchema;
			}
			else if (c is SchemaObjects.TableView)
			{
				return strTableView;
			}
			else if (c is SchemaObjects.CompositeDefView)
			{
				return strCompositeDefView;
			}
			else if (c is SchemaObjects.TableViewField)
			{
				return strTableViewField;
			}
			else if (c is SchemaObjects.ViewRelation)
			{
				return strViewRelation;
			}
			else if (c is SchemaObjects.CompositeDefRelation)
			{
				return strCompositeDefRelation;
			}
			else
			{
				// Reached for null and for any object that is not one of the schema types listed
				// above.
				return Util.Localization.T.NH("Unknown");
			}
		}

		// Return schema object NAME
		internal static string GetObjectName(object c)
		{
			if (c == null)
			{
				return Util.Localization.T.NH("No object specified");
			}

			// The schema root is shown under the simple-tables caption instead of its own Name.
			if (c is SchemaObjects.Schema)
			{
				return strDbTables;
			}

			// Reflection lets any object with a public Name property be named without a common
			// base type. The lookup throws if more than one matching Name property exists.
			Type t = c.GetType();

			// Use the Name property
			System.Reflection.PropertyInfo pinfo = t.GetProperty("Name");

			if (pinfo != null)
			{
				// Name must be readable and non-indexed; the empty argument array means no index
				// parameters.
				object o = pinfo.GetValue(c, new object[] {});

				if (o != null)
				{
					return o.ToString();
				}
				else
				{
					// A Name property holding null gives an empty string, while a type with no
					// Name property gives "Untitled".
					return "";
				}
			}
			else
			{
				return Util.Localization.T.NH("Untitled");
			}
		}

		// helper - get verification message
		private static string GetMessageText(int c)
		{
			// Linear search for the position of code c in ErrorCodes. That position is then used
			// to index Messages, so both arrays must have the same order and Messages must be at
			// least as long.
			for (int i = 0; i < SchemaObjects.SchemaConstants.ErrorCodes.Length; ++i)
			{
				if (SchemaObjects.SchemaConstants.ErrorCodes[i] == c)
				{
					return Messages[i];
				}
			}

			// An unknown code yields an empty format string, so FormatCheckMessage produces an
			// empty line rather than throwing.
			return ""; // mismatch, should not happen
		}
		
		// helper - get verification error image index
		internal static int GetErrorImageIndex(int c)
		{
			// Exact matches for the special codes are tested before the range checks.
			// ErrorCode1000 in particular would otherwise fall into the ">= ErrorCode500" warning
			// branch.
			if (c == SchemaObjects.SchemaConstants.VerifyingCode)
			{
				return Consts.imgVerifying;
			}
			if (c == SchemaObjects.SchemaConstants.ErrorCode1000)
			{
				return Consts.imgDone;
			}
			if (c == SchemaObjects.SchemaConstants.ErrorCode100)
			{
				return Consts.imgTableError;
			}
			if (c == SchemaObjects.SchemaConstants.ErrorCode200)
			{
				return Consts.imgDataSetDefError;
			}
			if (c == SchemaObjects.SchemaConstants.ErrorCode300)
			{
				return Consts.imgRelationError;
			}
			if (c == SchemaObjects.SchemaConstants.ErrorCode400)
			{
				return Consts.imgConnectionError;
			}
			// Any code at or above ErrorCode500 that was not matched above counts as a warning.
			// Everything below it that is not a section header counts as an error.
			if (c >= SchemaObjects.SchemaConstants.ErrorCode500)
			{
				return Consts.imgWarning;
			}
			else
			{
				return Consts.imgError;
			}
		}

		/// <summary>
		/// Builds the display text for the check result at position index. Codes and Contexts are
		/// read with the same index, so they must be filled in step. The context supplies the
		/// {0}/{1} arguments.
		/// </summary>
		internal static string FormatCheckMessage(SchemaChecker schemaChecker, int index)
		{
			// Index of verification message id
			int messageIndex = (int)schemaChecker.Codes[index];

			// Message string with formatting marks - if any
			string message = GetMessageText(messageIndex);

			// The context may be null, a single value, or an array carrying two format arguments.
			object param = schemaChecker.Contexts[index];

			if (param != null)
			{
				Type paramType = param.GetType();

				if (paramType.IsArray)
				{
					// The cast assumes an object[] with at least two elements; other array types
					// or shorter arrays throw. Message 11 is one text with two placeholders, {0}
					// and {1}.
					object[] a = (object[])param;
					object o0 = a[0];
					object o1 = a[1];
					// String.Format ignores surplus arguments, so a one-placeholder text also
					// accepts the two-element array.
					return String.Format(message, o0, o1);
				}
				else
				{
					return String.Format(message, param);
				}
			}
			else
			{
				// A null context is passed as a single null argument. String.Format renders it as
				// empty for {0}, and texts without placeholders come back unchanged.
				return String.Format(message, param);
			}
		}
	}
}
