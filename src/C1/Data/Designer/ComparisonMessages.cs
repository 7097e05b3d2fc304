/*
 * Holds the localized message templates for comparing a database connection with the schema:
 * progress notes, per-table and per-relation headings, and error and warning lines. Each template
 * is a composite-format string whose numbered placeholders the caller fills. Each one goes through
 * Localizer.Text only once, when the class is first initialized, so every later use reads that
 * same translated text.
 */
using System;
using C1.Util.Localization;

namespace C1.Data.Designer
{
	internal class ComparisonMessages
	{
		/// <summary>
		/// {0} is what could not be connected to and {1} is the error text from the failed attempt.
		/// </summary>
		static internal readonly string ConnectionErrorMessage =
			Localizer.Text("Connection error: Could not connect to {0}. Error message: {1}");
		static internal readonly string ErrorMessage =
			Localizer.Text("Error: {0}");
		static internal readonly string RetrieveFieldsErrorMessage =
			Localizer.Text("Error: Could not retrieve fields for SQL-based table {0}. Error message: {1}");
		static internal readonly string ComparingObjectsMessage =
			Localizer.Text("Comparing objects from {0}...");
		/// <summary>
		/// {0} takes the error count and {1} the warning count; for example, arguments 2 and 5 give
		/// "Total 2 error(s), 5 warning(s)."
		/// </summary>
		static internal readonly string ComparisonFinishedMessage =
			Localizer.Text("Comparison finished. Total {0} error(s), {1} warning(s).");
		/// <summary>
		/// The table templates take the table name as {0} and the schema table name as {1}, so this
		/// heading and TableOkMessage can be formatted with the same two arguments in the same
		/// order.
		/// </summary>
		static internal readonly string TableErrorsWarningsMessage =
			Localizer.Text("Table {0} (Schema table name: {1}) errors/warnings");
		static internal readonly string TableOkMessage =
			Localizer.Text("Table {0} (Schema table name: {1}): OK.");
		static internal readonly string TableNotInSchemaWarning =
			Localizer.Text("Warning: Table {0} does not exist in the schema.");
		static internal readonly string BoundTableNoDatabaseTableError =
			Localizer.Text("Error: Bound schema table {0} has no corresponding database table '{1}'.");
		static internal readonly string SelectCommandEmptyWarning =
			Localizer.Text("Warning: SelectCommandText property is empty.");
		static internal readonly string FieldMissingWarning =
			Localizer.Text("Warning: Field {0}.{1} does not exist in the schema table.");
		static internal readonly string BoundFieldDbNameError =
			Localizer.Text("Error: Bound schema field {0} has incorrect DbFieldName property (does not exist in the database).");
		static internal readonly string SqlFieldDbNameError =
			Localizer.Text("Error: SQL-based schema field {0} has incorrect DbFieldName property.");
		/// <summary>
		/// Takes three arguments in order: the schema field, the name of the property that differs,
		/// and the recommended value.
		/// </summary>
		static internal readonly string FieldPropertyInconsistentWarning =
			Localizer.Text("Warning: Schema field {0} has {1} property value inconsistent with the database field property value. Recommended value: {2}");

		/// <summary>
		/// The placeholders are out of order here: argument {0} is the schema relation name and {1}
		/// is the relation shown first. Passing (a, b) gives "Relation b (Schema relation name:
		/// a)". RelationOkMessage below uses the opposite order, so the two templates cannot share
		/// one argument list.
		/// </summary>
		static internal readonly string RelationErrorsWarningsMessage =
			Localizer.Text("Relation {1} (Schema relation name: {0}) errors/warnings");
		static internal readonly string RelationOkMessage  =
			Localizer.Text("Relation {0} (Schema relation name: {1}): OK.");
		static internal readonly string DatabaseRelationNoSchemaWarning =
			Localizer.Text("Warning: Database relationship {0} has no corresponding schema relation. Relationship condition(s):");
		/// <summary>
		/// Also numbered out of order: {1} is the condition and {0} is the schema relation it is
		/// missing from.
		/// </summary>
		static internal readonly string RelationConditionMissingWarning =
			Localizer.Text("Warning: Database relationship condition {1} does not exist in the schema relation {0}.");
		static internal readonly string SchemaRelationNoDatabaseWarning =
			Localizer.Text("Warning: Schema relation {0} has no corresponding database relationship.");
		static internal readonly string JoinConditionMissingWarning =
			Localizer.Text("Warning: Schema join condition {0} does not exist in the database relationship.");
		/// <summary>
		/// Has no placeholders, so it can be shown without formatting.
		/// </summary>
		static internal readonly string CardinalityInconsistentError =
			Localizer.Text("Error: Schema relation Cardinality is inconsistent with database relationship cardinality (set to RelationCardinalityEnum.OneToMany).");
		/// <summary>
		/// {0} and {1} are the two tables, and {2}, which appears first in the text, is the
		/// database relationship.
		/// </summary>
		static internal readonly string RelationBetweenTablesMissingWarning =
			Localizer.Text("Warning: Database relationship {2} has no corresponding schema relation between tables {0} and {1}. Relationship condition(s):");
		static internal readonly string DifferentConnectionsWarning =
			Localizer.Text("Warning: Could not process schema relation {0}. Its parent and child tables use different connections.");
		static internal readonly string ParentChildNotSpecifiedWarning =
			Localizer.Text("Warning: Could not process schema relation {0}. Parent or child table not specified.");


		/// <summary>
		/// The three progress notes below take no arguments.
		/// </summary>
		static internal readonly string ConnectingMessage =
			Localizer.Text("Connecting to the database...");
		static internal readonly string ComparingRelationsMessage =
			Localizer.Text("Comparing relations...");
		static internal readonly string ComparingTablesMessage =
			Localizer.Text("Comparing tables...");
	}
}
