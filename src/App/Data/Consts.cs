/*
 * Holds the designer's shared constants: integer indices for two separate image groups, display
 * texts and a table of verification messages. The texts are each passed through Localizer.Text
 * once when the class initializes. The helper methods turn schema objects into type labels and
 * names, and turn a SchemaChecker's results into message text and image indices.
 * FormatCheckMessage reads a code and a context at one position of the checker, and GetMessageText
 * finds that code in SchemaConstants.ErrorCodes. It returns the message at the same position, so
 * the messages table must stay aligned with ErrorCodes entry for entry.
 */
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
		/// This group numbers its names with consecutive integers from 0 through 39, one value per
		/// name. Because the fields are static readonly rather than const, they are read at run
		/// time and cannot be used as switch case labels or attribute arguments.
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
        
		/// <summary>
		/// Numbering carries on from 25 without a hole, so this group ends at 39 and the next free
		/// value is 40.
		/// </summary>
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
		/// <summary>
		/// These indices start again at 0 and overlap the values above, so they form a numbering of
		/// their own; for example imgError and imgDelete are both 1. GetErrorImageIndex returns
		/// values from this group only.
		/// </summary>
		public static readonly int imgError                 = 1;
		public static readonly int imgWarning               = 2;
		public static readonly int imgTableError            = 3;
		public static readonly int imgDataSetDefError       = 4;
		public static readonly int imgRelationError         = 5;
		public static readonly int imgConnectionError       = 6;
		public static readonly int imgDone                  = 7;
		/// <summary>
		/// imgTableOK, imgRelationOK and imgDiffChecking are not among the values
		/// GetErrorImageIndex returns.
		/// </summary>
		public static readonly int imgTableOK               = 8;
		public static readonly int imgRelationOK            = 9;
		public static readonly int imgDiffChecking          = 10;

		// Strings
		public static readonly string strProductName = Util.Localization.Localizer.Text("VelteNor DataObjects Schema Designer");
		/// <summary>
		/// Each text is computed once by Localizer.Text while Consts is statically initialized and
		/// is then kept in the field. Anything Localizer.Text would return differently later does
		/// not reach these fields.
		/// </summary>
		public static readonly string strC1DataProductName = Util.Localization.Localizer.Text("VelteNor DataObjects for .NET");
		public static readonly string strSchemaDesigner = Util.Localization.Localizer.Text("Schema Designer");
		public static readonly string strError = Util.Localization.Localizer.Text("Error");
		public static readonly string strUntitled = Util.Localization.Localizer.Text("Untitled");
		public static readonly string strTables = Util.Localization.Localizer.Text("Tables");
		/// <summary>
		/// strTable and strDbTable are built from the same source text, as are strField and
		/// strDatabaseField, yet they are separate fields; GetObjectTypeName returns strDbTable for
		/// tables and strField for table fields.
		/// </summary>
		public static readonly string strTable = Util.Localization.Localizer.Text("Table");
		public static readonly string strRelations = Util.Localization.Localizer.Text("Relations");
		public static readonly string strRelation = Util.Localization.Localizer.Text("Relation");
		public static readonly string strDatabaseTables = Util.Localization.Localizer.Text("DB Tables");
		public static readonly string strDatabaseTable = Util.Localization.Localizer.Text("DB Table");
		public static readonly string strDataSetDefs = Util.Localization.Localizer.Text("DataSets");
		public static readonly string strDataSetDef = Util.Localization.Localizer.Text("DataSet");
		public static readonly string strCompositeTables = Util.Localization.Localizer.Text("Composite Tables");
		public static readonly string strCompositeTable = Util.Localization.Localizer.Text("Composite Table");
		public static readonly string strCompositeTable2 = Util.Localization.Localizer.Text("CompositeTable");
		public static readonly string strDbTables = Util.Localization.Localizer.Text("Simple Tables");
		public static readonly string strDbTable = Util.Localization.Localizer.Text("Table");
		public static readonly string strField = Util.Localization.Localizer.Text("Field");
		public static readonly string strTableField = Util.Localization.Localizer.Text("TableField");
		public static readonly string strCompositeTableField = Util.Localization.Localizer.Text("CompositeTableField");
		public static readonly string strDatabaseField = Util.Localization.Localizer.Text("Field");
		public static readonly string strConnections = Util.Localization.Localizer.Text("Connections");
		public static readonly string strConnection = Util.Localization.Localizer.Text("Connection");
		public static readonly string strView = Util.Localization.Localizer.Text("View");
		public static readonly string strViews = Util.Localization.Localizer.Text("Views");
		public static readonly string strAlias = Util.Localization.Localizer.Text("Alias");
		public static readonly string strAliases = Util.Localization.Localizer.Text("Aliases");
		public static readonly string strSchema = Util.Localization.Localizer.Text("Schema");
		public static readonly string strViewRelation = Util.Localization.Localizer.Text("ViewRelation");
		public static readonly string strCompositeDefRelation = Util.Localization.Localizer.Text("CompositeDefRelation");
		public static readonly string strViewRelations = Util.Localization.Localizer.Text("View relations");
		public static readonly string strConstraints = Util.Localization.Localizer.Text("Constraints");
		public static readonly string strCalculations = Util.Localization.Localizer.Text("Calculations");
		public static readonly string strJoinConditions = Util.Localization.Localizer.Text("Join Conditions");
		public static readonly string strCollection = Util.Localization.Localizer.Text("Collection");
		public static readonly string strTableView = Util.Localization.Localizer.Text("Table view");
		public static readonly string strCompositeDefView = Util.Localization.Localizer.Text("CompositeDefView");
		public static readonly string strTableViewField = Util.Localization.Localizer.Text("Table view field");
		public static readonly string strTableViewFieldsWillBeDeleted = Util.Localization.Localizer.Text("Existing TableView fields will be deleted. Continue?");
		public static readonly string strTableFieldsWillBeDeleted = Util.Localization.Localizer.Text("Existing Table fields will be deleted. Continue?");
		/// <summary>
		/// This text has two placeholders, {0} and {1}; passed to String.Format with fewer than two
		/// arguments it would throw FormatException.
		/// </summary>
		public static readonly string strCouldNotRenameSchemaObject = Util.Localization.Localizer.Text("Could not rename {0} {1}. Make sure the new name is unique.");
		public static readonly string strCouldNotRenameTableField = Util.Localization.Localizer.Text("Could not rename table field {0}. Make sure the new name is unique.");
		/// <summary>
		/// Each of these three texts names one missing property, while strCouldNotRetrieveFields
		/// below names all three at once.
		/// </summary>
		public static readonly string strCouldNotRetrieveFields_NoConnection = Util.Localization.Localizer.Text("Could not retrieve fields. Connection property not specified.");
		public static readonly string strCouldNotRetrieveFields_NoSelectCommandText = Util.Localization.Localizer.Text("Could not retrieve fields. SelectCommandText property not specified.");
		public static readonly string strCouldNotRetrieveFields_NoDbTable = Util.Localization.Localizer.Text("Could not retrieve fields. DbTableName property not specified.");
		public static readonly string strCouldNotRetrieveFields = Util.Localization.Localizer.Text("Could not retrieve fields. Check Connection, DbTableName and SelectCommandText properties.");
		public static readonly string strTableDefPropNotSpecified = Util.Localization.Localizer.Text("Table property is not specified.");
		/// <summary>
		/// This text, strErrorSavingSchema, strSchemaModified and the in-use texts for a table,
		/// field, relation and connection each take one value for {0}. strTableFieldsInUse takes
		/// none.
		/// </summary>
		public static readonly string strErrorLoadingSchema = Util.Localization.Localizer.Text("Error loading schema from file. Additional information: {0}");
		public static readonly string strErrorSavingSchema = Util.Localization.Localizer.Text("Error saving schema to file. Additional information: {0}");
		public static readonly string strSchemaModified = Util.Localization.Localizer.Text("Do you want to save changes to {0}?");
		public static readonly string strSpecifyConnString = Util.Localization.Localizer.Text("Connection string is not specified");
		public static readonly string strDbConnectionError = Util.Localization.Localizer.Text("Database connection error. Check connection string, user name and password.");
		public static readonly string strDbConnectionEmpty = Util.Localization.Localizer.Text("Database contains no tables for this user.");
		public static readonly string strTableInUse = Util.Localization.Localizer.Text("Table {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the table?");
		public static readonly string strFieldInUse = Util.Localization.Localizer.Text("Field {0} is used in one or more relations. Some properties will be set to null and some objects will be removed. Do you want to delete the field?");
		public static readonly string strRelationInUse = Util.Localization.Localizer.Text("Relation {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the relation?");
		public static readonly string strConnectionInUse = Util.Localization.Localizer.Text("Connection {0} is used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to delete the connection?");
		public static readonly string strTableFieldsInUse = Util.Localization.Localizer.Text("One or more existing table fields are used in other schema objects. Some properties will be set to null and some objects will be removed. Do you want to proceed?");
		/// <summary>
		/// strConfirmDeleteOperation needs two values, {0} and {1}, while
		/// strConfirmDeleteRangeOperation needs only {0}.
		/// </summary>
		public static readonly string strConfirmDeleteOperation = Util.Localization.Localizer.Text("Do you want to delete {0} {1}?");
		public static readonly string strConfirmDeleteRangeOperation = Util.Localization.Localizer.Text("Do you want to delete {0} objects(s)?");
		public static readonly string strConfirmRetrieveDbFields = Util.Localization.Localizer.Text("Do you want to retrieve fields? All existing fields will be deleted.");
		/// <summary>
		/// The text starts with a space, so it reads correctly when joined directly after other
		/// text.
		/// </summary>
		public static readonly string strInversionRequired = Util.Localization.Localizer.Text(" (inverted)");
		public static readonly string strConfirmClearBeforeImporting = Util.Localization.Localizer.Text("Clear schema before import?");
		public static readonly string strVerificationFailed = Util.Localization.Localizer.Text("Schema verification failed. Using this schema may cause errors. Save anyway?");
		public static readonly string strNoSelectedTables = Util.Localization.Localizer.Text("No selected tables to import. Please select tables you want to import to schema.");
		public static readonly string strDataLinksDialogAlreadyRunning = Util.Localization.Localizer.Text("Connection String Builder (Data Link Properties dialog) already open.");
		public static readonly string strCouldNotLoadHelpFile = Util.Localization.Localizer.Text("Cannot find the help file. C1DataObjects may not be correctly installed.");
		public static readonly string strCouldNotFindHelpFileInfo = Util.Localization.Localizer.Text("Could not find information about help file in registry. Check that C1DataObjects is correctly installed.");
		/// <summary>
		/// Unlike its neighbours, this path is not passed through Localizer.Text and starts with a
		/// backslash, so it is meant to be joined after a directory path.
		/// </summary>
		public static readonly string strHelpFileName = "\\Help\\C1DataObjectsNet.chm";
		public static readonly string strWarningNoCategoriesToImport = Util.Localization.Localizer.Text("You need to check at least one category of objects for import to proceed.");
		public static readonly string strAddAbsentFieldsPressNextOrCancel = Util.Localization.Localizer.Text("Press Next if you have selected all necessary tables and fields. Press Cancel to exit.");
		public static readonly string strAddAbsentFieldsPressFinishOrCancel = Util.Localization.Localizer.Text("Press Finish to add selected tables and fields to the schema. Press Cancel to exit.");
		public static readonly string strSpecifyConnecion = Util.Localization.Localizer.Text("Please select connection object.");
		public static readonly string strReportTitle = Util.Localization.Localizer.Text("VelteNor Data(tm) Schema Designer report");
		public static readonly string strOperationAborted = Util.Localization.Localizer.Text("Operation aborted.");
		public static readonly string strCantConnectForCustomProvider = Util.Localization.Localizer.Text("Connecting to database is not supported for ConnectionType=Custom.");
		public static readonly string strCantImportDatabaseStructureForCustomProvider = Util.Localization.Localizer.Text("Database structure import is not supported for ConnectionType=Custom.");
		public static readonly string strCantBuildConnStringForCustomProvider = Util.Localization.Localizer.Text("Data Link dialog is not supported for ConnectionType=Custom. Type ConnectionString manually.");
		public static readonly string strExceptionNotLicensed = Util.Localization.Localizer.Text("VelteNor DataObjects for .NET is not licensed for design-time use on this computer.");

		// Labels
		public static readonly string strRetrieveFields      = Util.Localization.Localizer.Text("Retrieve fields");
		public static readonly string strRetrieveAllFields   = Util.Localization.Localizer.Text("Retrieve all fields");
		public static readonly string strRetrieveNewFields   = Util.Localization.Localizer.Text("Add absent fields");
		/// <summary>
		/// strFields ends with an ellipsis and strFields2 is the same word without it, so the two
		/// are not interchangeable.
		/// </summary>
		public static readonly string strFields              = Util.Localization.Localizer.Text("Fields...");
		public static readonly string strFields2             = Util.Localization.Localizer.Text("Fields");
		public static readonly string strRemove              = Util.Localization.Localizer.Text("Remove");
		public static readonly string strModified            = Util.Localization.Localizer.Text("Modified");
		public static readonly string strNext                = Util.Localization.Localizer.Text("Next >");
		public static readonly string strFinish              = Util.Localization.Localizer.Text("Finish");
		public static readonly string strNewConnection       = Util.Localization.Localizer.Text("Use new connection string");
		public static readonly string strEmpty               = Util.Localization.Localizer.Text("Empty");
		public static readonly string strOutput              = Util.Localization.Localizer.Text("Output");
		public static readonly string strNone                = Util.Localization.Localizer.Text("(None)");
		/// <summary>
		/// Like strInversionRequired, this mark starts with a space so it can be appended after a
		/// name.
		/// </summary>
		public static readonly string strSqlBasedMark        = Util.Localization.Localizer.Text(" (SQL)");

		// Status bar
		public static readonly string strFile_Exit                  = Util.Localization.Localizer.Text("Exit schema designer");
		/// <summary>
		/// Each field name pairs a menu with a command, as in strFile_Save; none of these texts has
		/// a placeholder.
		/// </summary>
		public static readonly string strFile_Save                  = Util.Localization.Localizer.Text("Save the current schema");
		public static readonly string strFile_Open                  = Util.Localization.Localizer.Text("Read schema from a file");
		public static readonly string strFile_SaveAs                = Util.Localization.Localizer.Text("Save the schema with a new name");
		public static readonly string strFile_Reopen                = Util.Localization.Localizer.Text("Open recently edited schema");
		public static readonly string strEdit_Cut                   = Util.Localization.Localizer.Text("Cuts the selection and moves it to the clipboard");
		public static readonly string strEdit_Copy                  = Util.Localization.Localizer.Text("Copies the selection to the clipboard");
		public static readonly string strEdit_Delete                = Util.Localization.Localizer.Text("Deletes the selected items");
		public static readonly string strEdit_Paste                 = Util.Localization.Localizer.Text("Inserts the clipboard contents");
		public static readonly string strView_Tables                = Util.Localization.Localizer.Text("Shows or hides the Tables window");
		public static readonly string strView_DataSetDefs           = Util.Localization.Localizer.Text("Shows or hides the DataSets window");
		public static readonly string strView_Relations             = Util.Localization.Localizer.Text("Shows or hides the Relations window");
		public static readonly string strView_Connections           = Util.Localization.Localizer.Text("Shows or hides the Connections window");
		public static readonly string strView_DatabaseTables        = Util.Localization.Localizer.Text("Shows or hides the Database Tables window");
		public static readonly string strSchema_Verify              = Util.Localization.Localizer.Text("Verifies the schema");
		public static readonly string strSchema_ConnectToDb         = Util.Localization.Localizer.Text("Connects to a database");
		public static readonly string strSchema_Clear               = Util.Localization.Localizer.Text("Removes all schema objects");
		public static readonly string strSchema_Import              = Util.Localization.Localizer.Text("Imports database structure");
		public static readonly string strSchema_Options             = Util.Localization.Localizer.Text("Shows the Options dialog");
		public static readonly string strSchema_AddAbsentObjects    = Util.Localization.Localizer.Text("Imports database objects (tables, fields, relations) existing in the database and absent in the schema.");
		public static readonly string strSchema_DiffTool            = Util.Localization.Localizer.Text("Finds differences between schema and database structure that can result from changing the database and other reasons.");
		public static readonly string strWindow_Close               = Util.Localization.Localizer.Text("Close active window");
		public static readonly string strWindow_CloseAll            = Util.Localization.Localizer.Text("Close all windows");
		public static readonly string strHelp_Contents              = Util.Localization.Localizer.Text("Help topics");
		public static readonly string strHelp_About                 = Util.Localization.Localizer.Text("About VelteNor DataObjects");

		// Tooltips
		public static readonly string strParentTable				= Util.Localization.Localizer.Text("Parent table: {0}");
		/// <summary>
		/// Each tooltip text with {0} takes one value; strChooseRelationFromMenu and strSelected
		/// take none.
		/// </summary>
		public static readonly string strChildTable					= Util.Localization.Localizer.Text("Child table: {0}");
		public static readonly string strCardinality				= Util.Localization.Localizer.Text("Cardinality: {0}");
		public static readonly string strTotalViewRelations			= Util.Localization.Localizer.Text("Total view relations: {0}");
		public static readonly string strTotalRelations				= Util.Localization.Localizer.Text("Total relations: {0}");
		public static readonly string strChooseRelationFromMenu		= Util.Localization.Localizer.Text("To get additional information about a relation, select it in the context menu");
		public static readonly string strParentTableView			= Util.Localization.Localizer.Text("Parent table view: {0}");
		public static readonly string strChildTableView				= Util.Localization.Localizer.Text("Child table view: {0}");
		public static readonly string strSelected					= Util.Localization.Localizer.Text("Selected:");

		// Array of verification messages

		private static string[] messageTexts = new string[] {
			Util.Localization.Localizer.Text("Verifying..."),                                                                                                        // = 0
			Util.Localization.Localizer.Text("Table: {0}:"),                                                                                                         // = 1
			Util.Localization.Localizer.Text("Table name not specified"),                                                                                            // = 2
			Util.Localization.Localizer.Text("Bound table must have non-empty Connection and DbTableName"),                                                          // = 3
			Util.Localization.Localizer.Text("SQL-based table must have non-empty Connection and empty DbTableName"),                                                // = 4
			Util.Localization.Localizer.Text("Unbound table must have empty Connection and empty DbTableName"),                                                      // = 5
			Util.Localization.Localizer.Text("Invalid Constraint condition"),                                                                                        // = 6
			Util.Localization.Localizer.Text("Invalid Constraint expression"),                                                                                       // = 7
			Util.Localization.Localizer.Text("Not all CompositeDefView objects in the composite table are properly connected by relations (connectivity conditions are not satisfied)"), // = 8
			Util.Localization.Localizer.Text("There are loops in the composite table diagram"),                                                                      // = 9
			Util.Localization.Localizer.Text("Some CompositeDefView objects have more than one parent"),                                                             // = 10
			Util.Localization.Localizer.Text("CompositeDefView objects {0} and {1} with incoming 1-M relations are mutually unrelated"),                             // = 11
			Util.Localization.Localizer.Text("Table property not specified for the following CompositeDefView: {0}"),                                                // = 12
			Util.Localization.Localizer.Text("Relation property not specified for the following CompositeDefRelation: {0}"),                                         // = 13
			Util.Localization.Localizer.Text("Name property is not specified for one or more TableViews in this DataSet"),                                           // = 14
			Util.Localization.Localizer.Text("Name property is not unique for CompositeDef {0}"),                                                                    // = 15
			Util.Localization.Localizer.Text("Name property is not specified for one or more CompositeDefRelation objects"),                                         // = 16
			Util.Localization.Localizer.Text("Name property is not unique for CompositeDefRelation {0}"),                                                            // = 17
			Util.Localization.Localizer.Text("Table name {0} is not unique"),                                                                                        // = 18
			Util.Localization.Localizer.Text("Table with empty PrimaryKey must be read-only"),                                                                       // = 19
			Util.Localization.Localizer.Text("CompositeDefView {0} is based on an unbound or SQL-based table. It must have DataMode=Bound to be used in a composite table."), // = 20
			Util.Localization.Localizer.Text("CompositeDefView {0} is based on a table with empty PrimaryKey. It cannot be used in a composite table"),               // = 21
			Util.Localization.Localizer.Text("Empty expression: {0}"),                                                                                               // = 22
			Util.Localization.Localizer.Text("SelectCommandText property can be used only with DataMode=SqlBased."),                                                 // = 23
			"",                                                                                                                                            // = 24
			Util.Localization.Localizer.Text("DataSet: {0}"),                                                                                                        // = 25
			Util.Localization.Localizer.Text("DataSet name is not specified"),                                                                                       // = 26
			Util.Localization.Localizer.Text("TableDef property not specified for the following TableView: {0}"),                                                    // = 27
			Util.Localization.Localizer.Text("RelationDef property not specified for the following ViewRelation: {0}"),                                              // = 28
			Util.Localization.Localizer.Text("Name property is not specified for one or more TableView objects in this DataSet"),                                    // = 29
			Util.Localization.Localizer.Text("Name property is not unique for TableView {0}"),                                                                       // = 30
			Util.Localization.Localizer.Text("Name property is not specified for one or more ViewRelation objects in this DataSet"),                                 // = 31
			Util.Localization.Localizer.Text("Name property is not unique for ViewRelation {0}"),                                                                    // = 32
			Util.Localization.Localizer.Text("DataSet name is not unique"),                                                                                          // = 33
			Util.Localization.Localizer.Text("Empty expression: {0}"),                                                                                               // = 34
			"",                                                                                                                                            // = 35
			Util.Localization.Localizer.Text("Relation: {0}"),                                                                                                       // = 36
			Util.Localization.Localizer.Text("Relation name not specified"),                                                                                         // = 37
			Util.Localization.Localizer.Text("Parent property value not specified"),                                                                                 // = 38
			Util.Localization.Localizer.Text("Child property value not specified"),                                                                                  // = 39
			Util.Localization.Localizer.Text("ParentTableView property value not specified"),                                                                        // = 40
			Util.Localization.Localizer.Text("ChildTableView property value not specified"),                                                                         // = 41
			Util.Localization.Localizer.Text("ParentField property not specified for join {0}"),                                                                     // = 42
			Util.Localization.Localizer.Text("ChildField property not specified for join {0}"),                                                                      // = 43
			Util.Localization.Localizer.Text("Relation name is not unique"),                                                                                         // = 44
			"",                                                                                                                                            // = 45
			Util.Localization.Localizer.Text("Connection: {0}"),                                                                                                     // = 46
			Util.Localization.Localizer.Text("Name not specified"),                                                                                                  // = 47
			Util.Localization.Localizer.Text("Connection name is not unique"),                                                                                       // = 48
			"",                                                                                                                                            // = 49
			Util.Localization.Localizer.Text("Warning(s) in table: {0}"),                                                                                            // = 50
			Util.Localization.Localizer.Text("No fields"),                                                                                                           // = 51
			"",                                                                                                                                            // = 52
			Util.Localization.Localizer.Text("Warning(s) in DataSet: {0}"),                                                                                          // = 53
			Util.Localization.Localizer.Text("No TableViews specified"),                                                                                             // = 54
			"",                                                                                                                                            // = 55
			Util.Localization.Localizer.Text("Warning(s) in relation: {0}"),                                                                                         // = 56
			Util.Localization.Localizer.Text("No join conditions specified"),                                                                                        // = 57
			"",                                                                                                                                            // = 58
			Util.Localization.Localizer.Text("Warning(s) in connection: {0}"),                                                                                       // = 59
			Util.Localization.Localizer.Text("No connection string specified"),                                                                                      // = 60
			"",                                                                                                                                            // = 61
			Util.Localization.Localizer.Text("Total {0} error(s), {1} warning(s)")                                                                                   // = 62
		};

		/// <summary>
		/// Returns the messageTexts array itself, not a copy, so all callers share one instance.
		/// GetMessageText pairs its entries with SchemaConstants.ErrorCodes by position, so
		/// inserting or removing an entry moves every later message onto a different code. Entries
		/// holding an empty string sit between the groups for tables, DataSets, relations,
		/// connections and the warnings. The last entry, at position 62, takes an error count and a
		/// warning count.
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
			// The tests run top to bottom and the first match decides. If one of these types
			// derives from another listed later, it gets the earlier label. A null argument
			// matches no is test and falls through to the Unknown text.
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
				// A TableField is labelled with strField.
				return strField;
			}
			else if (c is SchemaObjects.Relation)
			{
				return strRelation;
			}
			else if (c is SchemaObjects.Diagram)
			{
				// A Diagram gets the DataSet label, strDataSetDef.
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
				// The fallback text is passed through Localizer.Text on each call, unlike the
				// labels above, which were fixed during initialization.
				return Util.Localization.Localizer.Text("Unknown");
			}
		}

		// Return schema object NAME
		internal static string GetObjectName(object c)
		{
			// A null argument returns a fixed text before any reflection starts; without this
			// check c.GetType() would throw NullReferenceException.
			if (c == null)
			{
				return Util.Localization.Localizer.Text("No object specified");
			}

			// A Schema is labelled with strDbTables whether or not it has a Name property; the
			// check has to precede the reflection lookup for that to hold.
			if (c is SchemaObjects.Schema)
			{
				return strDbTables;
			}

			// Reflection uses the runtime type of c, so a Name property declared on a derived type
			// is found even though the parameter is typed as object.
			Type t = c.GetType();

			// Use the Name property
			System.Reflection.PropertyInfo pinfo = t.GetProperty("Name");

			// GetProperty(string) searches public properties only, so a type with no public Name
			// yields the Untitled text.
			if (pinfo != null)
			{
				// The empty index-argument array reads Name as an ordinary, non-indexed property.
				object o = pinfo.GetValue(c, new object[] {});

				// A Name property that exists but holds null gives an empty string, which differs
				// from the Untitled text returned when there is no Name property at all.
				if (o != null)
				{
					// A Name of a non-string type is shown through its ToString result.
					return o.ToString();
				}
				else
				{
					return "";
				}
			}
			else
			{
				return Util.Localization.Localizer.Text("Untitled");
			}
		}

		// helper - get verification message
		private static string GetMessageText(int c)
		{
			// The search runs linearly over ErrorCodes and stops at the first position whose code
			// equals c, so a code listed twice always gets the first position's message. That
			// position then indexes Messages, which holds 63 entries; a match at position 63 or
			// beyond would throw IndexOutOfRangeException. For example, if c equals ErrorCodes[2],
			// the result is Messages[2], the Table name not specified text.
			for (int i = 0; i < SchemaObjects.SchemaConstants.ErrorCodes.Length; ++i)
			{
				if (SchemaObjects.SchemaConstants.ErrorCodes[i] == c)
				{
					return Messages[i];
				}
			}

			// An unmatched code gives an empty message, which FormatCheckMessage then formats to
			// an empty string.
			return ""; // mismatch, should not happen
		}
		
		// helper - get verification error image index
		internal static int GetErrorImageIndex(int c)
		{
			// The exact-code checks come before the range test at the end, so each of these codes
			// gets its own image even if its value lies at or above ErrorCode500. ErrorCode1000
			// maps to imgDone this way whatever its value.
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
			// Any remaining code at or above ErrorCode500 is shown as a warning and any code below
			// it as an error. For example, a code equal to ErrorCode500 returns imgWarning, which
			// is 2.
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
		/// Codes and Contexts are read at the same index, so the checker must store each code and
		/// its context in step, and index must be valid in both. The value taken from Codes is a
		/// code that GetMessageText looks up, not a position in Messages.
		/// </summary>
		internal static string FormatCheckMessage(SchemaChecker schemaChecker, int index)
		{
			// Index of verification message id
			int messageIndex = (int)schemaChecker.Codes[index];

			// Message string with formatting marks - if any
			string message = GetMessageText(messageIndex);

			// The context supplies the values for the message's placeholders.
			object param = schemaChecker.Contexts[index];

			// A null context skips the type test and goes straight to String.Format, where the
			// null argument becomes an empty string in place of {0}.
			if (param != null)
			{
				Type paramType = param.GetType();

				// An array context is cast to object[], which a string[] also passes through array
				// covariance; an int[] would throw InvalidCastException. Only the first two
				// elements are used, filling {0} and {1}, and an array with fewer than two throws
				// IndexOutOfRangeException. For example, a context of "A" and "B" with the text
				// CompositeDefView objects {0} and {1} with incoming 1-M relations are mutually
				// unrelated yields CompositeDefView objects A and B with incoming 1-M relations
				// are mutually unrelated.
				if (paramType.IsArray)
				{
					object[] a = (object[])param;
					object o0 = a[0];
					object o1 = a[1];
					// Elements after the second are ignored.
					return String.Format(message, o0, o1);
				}
				else
				{
					// Any other context is a single argument for {0}; a message that also uses {1}
					// would throw FormatException here.
					return String.Format(message, param);
				}
			}
			else
			{
				return String.Format(message, param);
			}
		}
	}
}
