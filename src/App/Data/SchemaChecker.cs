/*
 * Walks a schema's tables, data set definitions, relations and connections and records each
 * problem as a message. A message is a code, an optional context value and the object it concerns.
 * The three parallel lists and the two counters are filled only through AddMessage, and
 * ValidateSchema resets them at the start of each run, so callers read Codes, Contexts, Targets,
 * ErrorCount and WarningCount after calling it. Before each table's, definition's, relation's or
 * connection's first problem, one information header message is added, guarded by a flag for that
 * object. For table groups, CheckViewHierarchy and TakeRootView test whether the group's views
 * form one connected, cycle-free tree.
 */
using System;
using System.Collections;
using SchemaObjects = C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// One instance stays bound to one schema, and ValidateSchema may run again at any time to
	/// reflect the schema's current state.
	/// </summary>
	public class SchemaChecker
	{
		SchemaObjects.Schema schema;
		/// <summary>
		/// Tells whether the table now being checked already has its ErrorCode100 header.
		/// ValidateSchema resets it for each table. It is a field rather than a local because
		/// AddTableMessage reads it and CheckViewHierarchy sets it through a ref parameter.
		/// </summary>
		bool isMessageForTableGroupAdded;

		/// <summary>
		/// The three lists always grow together in AddMessage, so the same index in each describes
		/// one message: its code, its context value and its target object.
		/// </summary>
		ArrayList arrlstValues = new ArrayList();
		ArrayList arrlstMessages = new ArrayList();
		ArrayList arrlstObjects = new ArrayList();

		/// <summary>
		/// These count only codes that are not information codes; AddMessage decides which counter
		/// a code raises.
		/// </summary>
		int errorCount = 0;
		int warningCount = 0;

		public SchemaChecker(SchemaObjects.Schema schema)
		{
			this.schema = schema;
		}

		/// <summary>
		/// Returns the live list rather than a copy, so its contents change when ValidateSchema
		/// runs again. Entries line up by index with Codes and Targets.
		/// </summary>
		internal ArrayList Contexts
		{
			get
			{
				return arrlstMessages;
			}
		}
		/// <summary>
		/// The same live list that AddMessage appends codes to, indexed in step with Contexts and
		/// Targets.
		/// </summary>
		internal ArrayList Codes
		{
			get
			{
				return arrlstValues;
			}
		}
		/// <summary>
		/// Each entry is the schema object a message concerns; it is null for the opening and
		/// closing run messages.
		/// </summary>
		internal ArrayList Targets
		{
			get
			{
				return arrlstObjects;
			}
		}

		/// <summary>
		/// A message with no context value, so a null goes into Contexts at the matching index.
		/// </summary>
		void AddMessage(int msgVal, object item)
		{
			AddMessage(msgVal, item, null);
		}
		public int ErrorCount 
		{ 
			get 
			{
				return errorCount;
			}
		}
		public int WarningCount
		{ 
			get 
			{
				return warningCount;
			}
		}

		/// <summary>
		/// Appends to all three lists before counting, so information codes are listed but not
		/// counted. A non-information code below SchemaConstants.ErrorCode500 raises errorCount,
		/// and every other non-information code raises warningCount.
		/// </summary>
		void AddMessage(int msgVal, object item, object val)
		{
			arrlstValues.Add(msgVal);
			arrlstMessages.Add(val);
			arrlstObjects.Add(item);

			if (!IsInformationCode(msgVal))
			{
				if (msgVal < C1.Data.SchemaObjects.SchemaConstants.ErrorCode500)
				{
					errorCount++;
				}
				else
				{
					warningCount++;
				}
			}
		}

		/// <summary>
		/// The first time the current table reports anything, adds its ErrorCode100 header, with
		/// the table as both target and context. It then adds the message itself. When no context
		/// value is given, the table also serves as the context.
		/// </summary>
		void AddTableMessage(SchemaObjects.Table tbl, int msgVal, object val)
		{
			if (!isMessageForTableGroupAdded)
			{
				AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tbl, tbl);
				isMessageForTableGroupAdded = true;
			}
			AddMessage(msgVal, tbl, val != null ? val : tbl);
		}
		
		void AddTableMessage(SchemaObjects.Table tbl, int msgVal)
		{
			AddTableMessage(tbl, msgVal, null);
		}

		/// <summary>
		/// The four group header codes, VerifyingCode and ErrorCode1000 are treated as information,
		/// so AddMessage lists them but changes neither counter.
		/// </summary>
		internal bool IsInformationCode(int msgVal)
		{
			if (msgVal == C1.Data.SchemaObjects.SchemaConstants.ErrorCode100 ||
				msgVal == C1.Data.SchemaObjects.SchemaConstants.ErrorCode200 ||
				msgVal == C1.Data.SchemaObjects.SchemaConstants.ErrorCode300 ||
				msgVal == C1.Data.SchemaObjects.SchemaConstants.ErrorCode400)
			{
				return true;
			}
			if (msgVal == C1.Data.SchemaObjects.SchemaConstants.VerifyingCode ||
				msgVal == C1.Data.SchemaObjects.SchemaConstants.ErrorCode1000)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds every list and count from scratch, so calling it again never piles up old
		/// results. The first entry is always VerifyingCode and the last is always ErrorCode1000,
		/// which carries the final error and warning counts.
		/// </summary>
		internal void ValidateSchema()
		{
			// The counters and lists are reset before VerifyingCode is added; clearing afterwards
			// would drop that opening entry.
			errorCount = 0;
			warningCount = 0;

			arrlstObjects.Clear();
			arrlstMessages.Clear();
			arrlstValues.Clear();
			AddMessage(C1.Data.SchemaObjects.SchemaConstants.VerifyingCode, null);

			#region Tables

			// Tables are checked in schema order. Each table's messages sit together in the lists,
			// headed by a single ErrorCode100 entry when it has any problem.
			for(int iTblFirst = 0; iTblFirst < schema.Tables.Count; iTblFirst++)
			{
				SchemaObjects.Table tblFirst = schema.Tables[iTblFirst];

				// Resetting the flag for each table gives every table with problems its own
				// header.
				isMessageForTableGroupAdded = false;

				#region Empty name
				// Trimming means a name made only of spaces counts as empty.
				if (tblFirst.Name.Trim() == "")
				{
					AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode101);
				}
				#endregion Empty name

				#region Duplicated name

				// Compares only with later tables, ignoring case, and stops at the first match, so
				// a table gets at most one ErrorCode117. For names Orders, ORDERS, orders, the
				// first two tables are flagged and the last is not, because no table follows it.
				for(int iTblLast = iTblFirst + 1; iTblLast < schema.Tables.Count; iTblLast++)
				{
					if (String.Compare(schema.Tables[iTblLast].Name, tblFirst.Name, true) == 0)
					{
						AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode117);
						break;
					}
				}

				#endregion Duplicated name

				#region DataMode

				// Only DbTable instances have a data mode, source name and select command to
				// check.
				if (schema.Tables[iTblFirst] is C1.Data.SchemaObjects.DbTable)
				{
					C1.Data.SchemaObjects.DbTable tblSub = schema.Tables[iTblFirst] as C1.Data.SchemaObjects.DbTable;
					string strSource = tblSub.DbTableName.Trim();

					// Each mode fixes which of source name and connection must be set. Bound needs
					// both, SqlBased needs a connection and no source name, and Unbound needs
					// neither; any other mode is not checked.
					switch(tblSub.DataMode)
					{
						case SchemaObjects.DataModeEnum.Bound:
							if (strSource == "" || tblSub.Connection == null)
							{
								AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode102);
							}
							break;
						case SchemaObjects.DataModeEnum.SqlBased:
							if (strSource != "" || tblSub.Connection == null)
							{
								AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode103);
							}
							break;
						case SchemaObjects.DataModeEnum.Unbound:
							if (strSource != "" || tblSub.Connection != null)
							{
								AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode104);
							}
							break;
						default: 
							break;
					}

					// Only SQL based tables may have a select command.
					if (tblSub.SelectCommandText != "" && tblSub.SelectCommandText != null &&
						tblSub.DataMode != SchemaObjects.DataModeEnum.SqlBased)
					{
						AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode122);
					}
				}
				#endregion DataMode

				#region Missing primary key
				// A read-only table may lack a primary key; only an editable table with an empty
				// PrimaryKey gets ErrorCode118.
				if (tblFirst.PrimaryKey == "" && !tblFirst.ReadOnly)
				{
					AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode118);
				}
				#endregion Missing primary key

				#region Empty constraint and calculation expressions
				// Every blank expression shares ErrorCode121. The context string names the
				// collection it came from, such as a field name followed by .Calculations, so
				// several hits in one table differ only in that string.
				foreach(ConstraintInfo ci in tblFirst.ConstraintsFieldLevel)
				{
					if (ci.Expression.Trim().Length == 0)
					{
						AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode121, "ConstraintsFieldLevel");
					}
				}
				foreach(ConstraintInfo ci in tblFirst.ConstraintsRecordLevel)
				{
					if (ci.Expression.Trim().Length == 0)
					{
						AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode121, "ConstraintsRecordLevel");
					}
				}
				foreach(SchemaObjects.TableField tf in tblFirst.Fields)
				{
					foreach(FieldCalculationInfo ci in tf.Calculations)
					{
						if (ci.Expression.Trim().Length == 0)
						{
							AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode121, tf.Name + ".Calculations");
						}
					}
					foreach(ConstraintInfo ci in tf.Constraints)
					{
						if (ci.Expression.Trim().Length == 0)
						{
							AddTableMessage(tblFirst, C1.Data.SchemaObjects.SchemaConstants.ErrorCode121, tf.Name + ".Constraints");
						}
					}
				}
				#endregion Empty constraint and calculation expressions

				#region Table Groups

				// Table group checks call AddMessage directly, with the group as target and the
				// offending view, relation or member table as context, but they share the table's
				// header flag.
				if (tblFirst is C1.Data.SchemaObjects.CompositeTable)
				{
					C1.Data.SchemaObjects.CompositeTable tblGroup = (C1.Data.SchemaObjects.CompositeTable)tblFirst;

					for(int iViewFirst = 0; iViewFirst < tblGroup.CompositeTableDef.TableViews.Count; iViewFirst++)
					{
						string strViewName = tblGroup.CompositeTableDef.TableViews[iViewFirst].Name;

						#region Check Empty name

						// Both empty and null names are caught here, but the name is not trimmed,
						// so a name of spaces passes this check.
						if(strViewName == "" || strViewName== null)
						{
							if (!isMessageForTableGroupAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, schema.Tables[iTblFirst], schema.Tables[iTblFirst]);
								isMessageForTableGroupAdded = true;
							}// first message
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode113, tblGroup, tblGroup.CompositeTableDef.TableViews[iViewFirst]);
						}
						#endregion Check Empty name
						#region Duplicated name

						// As with tables, only later views are compared and the loop stops at the
						// first match. The context is the later, duplicating view.
						for(int iViewLast = iViewFirst + 1; iViewLast < tblGroup.CompositeTableDef.TableViews.Count; iViewLast++)
						{
							if (String.Compare(strViewName, tblGroup.CompositeTableDef.TableViews[iViewLast].Name, true) == 0)
							{
								if (!isMessageForTableGroupAdded)
								{
									AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, schema.Tables[iTblFirst], schema.Tables[iTblFirst]);
									isMessageForTableGroupAdded = true;
								}// first message
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode114, tblGroup, tblGroup.CompositeTableDef.TableViews[iViewLast]);
								break;
							}
						}
						#endregion Duplicated name
					}

					#region Missing table

					// A view whose Table is null gets ErrorCode111, with that view as context.
					for(int iViewFirst = 0; iViewFirst<tblGroup.CompositeTableDef.TableViews.Count; iViewFirst++)
					{
						if(tblGroup.CompositeTableDef.TableViews[iViewFirst].Table ==null) 
						{
							if (!isMessageForTableGroupAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, schema.Tables[iTblFirst], schema.Tables[iTblFirst]);
								isMessageForTableGroupAdded = true;
							}// first message
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode111, tblGroup, tblGroup.CompositeTableDef.TableViews[iViewFirst]);
						}
					}

					#endregion Missing table
					#region Missing relation

					// Missing relations name the CompositeTableDef as target rather than the
					// group, unlike the group's other messages.
					for(int iRelFirst = 0; iRelFirst < tblGroup.CompositeTableDef.ViewRelations.Count; iRelFirst++)
					{
						if(tblGroup.CompositeTableDef.ViewRelations[iRelFirst].Relation == null) 
						{
							// first message
							if (!isMessageForTableGroupAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup, tblGroup);
								isMessageForTableGroupAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode112, tblGroup.CompositeTableDef, tblGroup.CompositeTableDef.ViewRelations[iRelFirst]);
						}
					}

					#endregion Missing relation
					#region Table Group: checking member tables

					for(int iViewFirst = 0; iViewFirst < tblGroup.CompositeTableDef.TableViews.Count; iViewFirst++)
					{
						// The as-cast gives null both for a missing table and for a member that is
						// not a DbTable, so both are skipped here; missing tables were reported
						// above.
						C1.Data.SchemaObjects.DbTable tblSub = tblGroup.CompositeTableDef.TableViews[iViewFirst].Table as C1.Data.SchemaObjects.DbTable;

						if (tblSub != null)
						{
							// Member tables must be Bound and have a primary key, and each failure
							// names the member table as context.
							if (tblSub.DataMode != SchemaObjects.DataModeEnum.Bound)
							{
								if (!isMessageForTableGroupAdded)
								{
									AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup, tblGroup);
									isMessageForTableGroupAdded = true;
								}// first message
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode119, tblGroup, tblSub);
							}
					
							if (tblSub.PrimaryKey == "")
							{
								if (!isMessageForTableGroupAdded)
								{
									AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup, tblGroup);
									isMessageForTableGroupAdded = true;
								}// first message
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode120, tblGroup, tblSub);
							}
						}
					}
					#endregion Table Group: checking member tables
					#region Check Hierarchy

					// The hierarchy check runs only when this table has produced no message so
					// far, so any earlier problem, in the group or in the table, skips it. The
					// field is passed by ref so that a header added inside stays set for the
					// no-field check below.
					if(!isMessageForTableGroupAdded) CheckViewHierarchy(tblGroup.CompositeTableDef, ref isMessageForTableGroupAdded);
					#endregion Check Hierarchy
				}
				#endregion Table Groups

				#region Table has no field
				// Uses the two-argument AddMessage, so ErrorCode501 carries no context value. It
				// still follows the header, which keeps it with this table's other messages.
				if (schema.Tables[iTblFirst].Fields.Count == 0)
				{
					// first message
					if (!isMessageForTableGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, schema.Tables[iTblFirst], schema.Tables[iTblFirst]);
						isMessageForTableGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode501, schema.Tables[iTblFirst]);
				}
				#endregion Table has no field
			}

			#endregion Tables

			#region Dataset Definitions
			
			// Data set definitions follow the same pattern with ErrorCode200 headers, but use a
			// local flag because AddTableMessage is tied to the table flag.
			for(int iDbdFirst = 0; iDbdFirst < schema.DataSetDefs.Count; iDbdFirst++)
			{
				C1.Data.SchemaObjects.DataSetDef dd = schema.DataSetDefs[iDbdFirst];
				bool isMessageForDBDAdded = false;
				#region empty names
				if(dd.Name.Trim() == "")
				{
					if (!isMessageForDBDAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
						isMessageForDBDAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode201, dd);
				}
				#endregion
				#region duplicated names
				// Stops at the first later match, so a definition gets at most one ErrorCode208,
				// with itself as context.
				for(int iDbdLast = iDbdFirst + 1; iDbdLast < schema.DataSetDefs.Count; iDbdLast++)
				{
					if (String.Compare(schema.DataSetDefs[iDbdLast].Name, schema.DataSetDefs[iDbdFirst].Name, true) == 0)
					{
						if (!isMessageForDBDAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, schema.DataSetDefs[iDbdFirst], schema.DataSetDefs[iDbdFirst]);
							isMessageForDBDAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode208, schema.DataSetDefs[iDbdFirst], schema.DataSetDefs[iDbdFirst]);
						break;
					}
				}

				#endregion
				#region Check table views
				// Each view is checked for a name, a unique name within this definition, a mapped
				// table and non-blank expressions.
				for(int iViewFirst = 0; iViewFirst < dd.TableViews.Count; iViewFirst++)
				{
					C1.Data.SchemaObjects.TableView tv = dd.TableViews[iViewFirst];
					//check the name of TableView
					if(tv.Name == "" || tv.Name== null)
					{
						// first message
						if (!isMessageForDBDAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
							isMessageForDBDAdded = true;
						}// first message
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode204, dd);
					}
					// This loop does not stop at a match, so every later view with the same name
					// adds its own ErrorCode205. Three views named Orders give two messages from
					// the first view and one from the second, three in all.
					for(int iViewLast = iViewFirst + 1; iViewLast < dd.TableViews.Count; iViewLast++)
					{
						if (String.Compare(tv.Name, dd.TableViews[iViewLast].Name, true) == 0)
						{
							if (!isMessageForDBDAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
								isMessageForDBDAdded = true;
							}// first message
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode205, dd, dd.TableViews[iViewLast]);
						}
					}
					// A view with no mapped table gets ErrorCode202, with the view as context.
					if(dd.TableViews[iViewFirst].Table == null) // check whether the mapping Table exists
					{
						// first message
						if (!isMessageForDBDAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
							isMessageForDBDAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode202, dd, tv);
					}

					#region Empty constraint and calculation expressions
					// Blank expressions get ErrorCode209 with a path as context: the view name,
					// then the field name for field-level entries. A view Orders whose field Total
					// has a blank calculation gives Orders.Total.Calculations.
					foreach(ConstraintInfo ci in tv.ConstraintsFieldLevel)
					{
						if (ci.Expression.Trim().Length == 0)
						{
							if (!isMessageForDBDAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
								isMessageForDBDAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode209, dd, tv.Name + ".ConstraintsFieldLevel");
						}
					}
					foreach(ConstraintInfo ci in tv.ConstraintsRecordLevel)
					{
						if (ci.Expression.Trim().Length == 0)
						{
							if (!isMessageForDBDAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
								isMessageForDBDAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode209, dd, tv.Name + ".ConstraintsRecordLevel");
						}
					}
					foreach(SchemaObjects.TableViewField vf in tv.Fields)
					{
						foreach(FieldCalculationInfo ci in vf.Calculations)
						{
							if (ci.Expression.Trim().Length == 0)
							{
								if (!isMessageForDBDAdded)
								{
									AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
									isMessageForDBDAdded = true;
								}
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode209, dd, tv.Name + "." + vf.Name + ".Calculations");
							}
						}
						foreach(ConstraintInfo ci in vf.Constraints)
						{
							if (ci.Expression.Trim().Length == 0)
							{
								if (!isMessageForDBDAdded)
								{
									AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
									isMessageForDBDAdded = true;
								}
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode209, dd, tv.Name + "." + vf.Name + ".Constraints");
							}
						}
					}
					#endregion Empty constraint and calculation expressions
				}
				#endregion
				#region Check Database Definition
				// A definition with no views gets ErrorCode601 with no context value.
				if(schema.DataSetDefs[iDbdFirst].TableViews.Count == 0)
				{
					// first message
					if (!isMessageForDBDAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
						isMessageForDBDAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode601, dd);
				}
				#endregion
				#region Check view relations
				
				// These are the definition's own view relations. Duplicate names report every
				// later match, each with the later relation as context.
				for(int iRelFirst = 0; iRelFirst < dd.ViewRelations.Count; iRelFirst++)
				{
					C1.Data.SchemaObjects.ViewRelation vr = (C1.Data.SchemaObjects.ViewRelation)dd.ViewRelations[iRelFirst] ;
					if (vr.Name == "" || vr.Name == null) // check the name of the relation
					{
						// first message
						if (!isMessageForDBDAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
							isMessageForDBDAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode206, dd);
					}

					for(int iRelLast = iRelFirst + 1; iRelLast < dd.ViewRelations.Count; iRelLast++)
					{
						if (String.Compare(vr.Name, dd.ViewRelations[iRelLast].Name, true) == 0)
						{
							if (!isMessageForDBDAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
								isMessageForDBDAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode207, dd, dd.ViewRelations[iRelLast]);
						}
					}
					// A missing Relation is accepted when GetRowsEvent is set; otherwise it gets
					// ErrorCode203.
					if(vr.Relation == null && ! vr.GetRowsEvent) // check the reference relation exists
					{
						// first message
						if (!isMessageForDBDAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode200, dd, dd);
							isMessageForDBDAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode203, dd, dd.ViewRelations[iRelFirst]);
					}
				}
				#endregion
			}
			#endregion
			#region Check Relations

			// Schema relations use ErrorCode300 headers and a flag local to each relation.
			for(int iRelFirst = 0; iRelFirst < schema.Relations.Count; iRelFirst++)
			{
				bool isMessageForRelationGroupAdded = false;

				#region check if the relation has empty name
				if (schema.Relations[iRelFirst].Name.Trim() == "")
				{

					// first message
					if (!isMessageForRelationGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
						isMessageForRelationGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode301, schema.Relations[iRelFirst]);
				
				}
				#endregion

				#region check the duplicated name of relation
				// Every later relation with the same name adds an ErrorCode308. The context is the
				// earlier relation each time, so one relation can collect several such entries.
				for(int iRelLast = iRelFirst + 1; iRelLast < schema.Relations.Count; iRelLast++)
				{
					if (String.Compare(schema.Relations[iRelFirst].Name, schema.Relations[iRelLast].Name, true) == 0)
					{
						// first message
						if (!isMessageForRelationGroupAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
							isMessageForRelationGroupAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode308, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
					}
				}
				#endregion 							
				#region Check Relation Parent

				// Parent and child are checked independently, so a relation missing both gets
				// ErrorCode302 and ErrorCode303.
				if(schema.Relations[iRelFirst].Parent == null)
				{
					// first message
					if (!isMessageForRelationGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
						isMessageForRelationGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode302, schema.Relations[iRelFirst]);
				}
				#endregion

				#region Check Relation Child
				if(schema.Relations[iRelFirst].Child == null)
				{
					// first message
					if (!isMessageForRelationGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
						isMessageForRelationGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode303, schema.Relations[iRelFirst]);
				}
				#endregion

				#region relation for table groups
				// table group checking
				if(schema.Relations[iRelFirst] is C1.Data.SchemaObjects.CompositeRelation)
				{
					// A composite relation whose parent or child is a table group must also name
					// the view on that side. When that side is not a CompositeTable, a null view
					// is accepted.
					if(((C1.Data.SchemaObjects.CompositeRelation)schema.Relations[iRelFirst]).ParentTableView == null && 
						schema.Relations[iRelFirst].Parent is C1.Data.SchemaObjects.CompositeTable) 
					{
						// first message
						if (!isMessageForRelationGroupAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
							isMessageForRelationGroupAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode304, schema.Relations[iRelFirst]);
					}
					if(((C1.Data.SchemaObjects.CompositeRelation)schema.Relations[iRelFirst]).ChildTableView == null && 
						schema.Relations[iRelFirst].Child is C1.Data.SchemaObjects.CompositeTable)
					{
						// first message
						if (!isMessageForRelationGroupAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
							isMessageForRelationGroupAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode305, schema.Relations[iRelFirst]);
					}				
				}
				#endregion relation for table groups
				#region check joins of simple relation
				// A simple relation needs at least one join, and each join needs both fields. A
				// join missing both fields gets ErrorCode306 and ErrorCode307, with the join as
				// context.
				if(schema.Relations[iRelFirst] is C1.Data.SchemaObjects.SimpleRelation)
				{
					C1.Data.SchemaObjects.SimpleRelation sr = (C1.Data.SchemaObjects.SimpleRelation)schema.Relations[iRelFirst];
					if(sr.Joins.Count == 0)
					{
						// first message
						if (!isMessageForRelationGroupAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
							isMessageForRelationGroupAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode701, schema.Relations[iRelFirst]);
					}
					for(int iJoin = 0; iJoin < sr.Joins.Count; iJoin ++)
					{	
						if(sr.Joins[iJoin].ParentField == null)
						{
							// first message
							if (!isMessageForRelationGroupAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
								isMessageForRelationGroupAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode306, schema.Relations[iRelFirst], sr.Joins[iJoin]);
						}
						if(sr.Joins[iJoin].ChildField == null)
						{
							// first message
							if (!isMessageForRelationGroupAdded)
							{
								AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode300, schema.Relations[iRelFirst], schema.Relations[iRelFirst]);
								isMessageForRelationGroupAdded = true;
							}
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode307, schema.Relations[iRelFirst], sr.Joins[iJoin]);
						}
					}
				}
				#endregion
			}
			#endregion

			#region Connection

			// Connections use ErrorCode400 headers, and duplicates report each later match without
			// stopping, as relations do.
			for (int iConnFirst = 0; iConnFirst < schema.Connections.Count; iConnFirst++)
			{
				bool isMessageForConnGroupAdded = false;

				#region check the empty name of connection
				if (schema.Connections[iConnFirst].Name.Trim() == "")
				{
					// first message
					if (!isMessageForConnGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode400, schema.Connections[iConnFirst], schema.Connections[iConnFirst]);
						isMessageForConnGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode401, schema.Connections[iConnFirst]);
				}
				#endregion

				#region check the duplicated name of connection
				
				for(int iConnLast = iConnFirst + 1; iConnLast < schema.Connections.Count; iConnLast++)
				{
					if (String.Compare(schema.Connections[iConnFirst].Name, schema.Connections[iConnLast].Name, true) == 0)
					{
						// first message
						if (!isMessageForConnGroupAdded)
						{
							AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode400, schema.Connections[iConnFirst], schema.Connections[iConnFirst]);
							isMessageForConnGroupAdded = true;
						}
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode402, schema.Connections[iConnFirst]);
					}
				}
				#endregion 
				#region check the empty connection String of connection
				// A connection string made only of spaces counts as empty and gets ErrorCode801.
				if (schema.Connections[iConnFirst].ConnectionString.Trim() == "")
				{
					// first message
					if (!isMessageForConnGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode400, schema.Connections[iConnFirst], schema.Connections[iConnFirst]);
						isMessageForConnGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode801, schema.Connections[iConnFirst]);
				}
				#endregion 
			}
			#endregion
			// The array captures the counts as they are now. ErrorCode1000 is an information code,
			// so adding it leaves them unchanged and the two numbers match ErrorCount and
			// WarningCount.
			AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode1000, null, new object[] {errorCount, warningCount});
		}

		#region CheckViewHierarchy
		/// <summary>
		/// Returns the first view in arrTV that is not the child of a relation whose parent and
		/// child both remain in arrTV, and removes it from the list. Returns null when no such view
		/// exists or the list is empty. With relations A to B and B to C, repeated calls return A,
		/// then B once A is gone, then C. Removal changes the caller's list itself.
		/// </summary>
		internal C1.Data.SchemaObjects.TableView TakeRootView(SchemaObjects.Diagram dg, ref ArrayList arrTV)
		{

			for(int iTVFirst = 0; iTVFirst < arrTV.Count; iTVFirst++)
			{
				C1.Data.SchemaObjects.TableView tvFirst = ((C1.Data.SchemaObjects.TableView)arrTV[iTVFirst]);
				// Stays true unless some relation within the remaining set points at this view as
				// its child.
				bool hasNodefined = true;
				for(int iRelFirst = 0; iRelFirst < dg.ViewRelations.Count; iRelFirst ++)
				{
					// A relation whose parent was already removed no longer counts, which is what
					// lets a child become a root on a later call.
					if(arrTV.IndexOf(dg.ViewRelations[iRelFirst].Parent) > -1 && 
						arrTV.IndexOf(dg.ViewRelations[iRelFirst].Child) >-1 &&
						dg.ViewRelations[iRelFirst].Child == tvFirst)
					{
						hasNodefined = false;
						break;
					}
				}
				if(hasNodefined) 
				{
					arrTV.Remove(tvFirst);
					return tvFirst;
				}
			}
			return null;
		}
		/// <summary>
		/// Tests a table group's views in stages: whether all views connect through relations,
		/// whether any cycle exists, and then whether a tree can be walked from one root. If
		/// connection or cycle fails, both results are reported before returning, and the tree walk
		/// runs only when both pass. The flag is written through ref, so the caller's table flag
		/// follows any header added here.
		/// </summary>
		internal void CheckViewHierarchy(SchemaObjects.Diagram schema, ref bool isMessageForTableGroupAdded)
		{		
			// Returns without any message when the diagram is not a CompositeTableDef or has fewer
			// than two views.
			bool foundCompositeTable = schema is C1.Data.SchemaObjects.CompositeTableDef;
			if(!foundCompositeTable) return;

			if(schema.TableViews.Count < 2) return;

			C1.Data.SchemaObjects.CompositeTableDef tblGroup = (C1.Data.SchemaObjects.CompositeTableDef)schema;

			#region Check Island Error
			bool isIslandErr = false;

			// get the first join range
			ArrayList arrAddedTableViews = new ArrayList();
			// Grows a set from the first view, ignoring relation direction, and adds one view per
			// pass over the relations until a pass adds nothing. With views A, B, C and a single
			// relation A to B, the set ends as A and B.
			arrAddedTableViews.Add(schema.TableViews[0]);
			bool goOn = true;
			ArrayList arrAddedRel = new ArrayList();
			while(goOn)
			{
				goOn = false;
				for(int iRel = 0; iRel < schema.ViewRelations.Count; iRel ++)
				{
					C1.Data.SchemaObjects.TableView tvParent = schema.ViewRelations[iRel].Parent;
					C1.Data.SchemaObjects.TableView tvChild = schema.ViewRelations[iRel].Child;
					bool isFirst1 = arrAddedTableViews.IndexOf(tvParent) >= 0 && arrAddedTableViews.IndexOf(tvChild) < 0;
					bool isFirst2 = arrAddedTableViews.IndexOf(tvParent) < 0 && arrAddedTableViews.IndexOf(tvChild) >= 0;

					if(isFirst1 || isFirst2)
					{
						arrAddedRel.Add(schema.ViewRelations[iRel]);
						arrAddedTableViews.Add(isFirst1? tvChild: tvParent);
						goOn = true;
						break;
					}
				}
			}

			// check existing of TableView
			for(int iTV = 0; iTV < schema.TableViews.Count; iTV ++)
			{
				// Any view outside that set, such as C in that example, gives one ErrorCode107 for
				// the group; the loop stops at the first such view.
				if(arrAddedTableViews.IndexOf(schema.TableViews[iTV]) < 0)
				{
					// first message
					if (!isMessageForTableGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup.CompositeTable, tblGroup.CompositeTable);
						isMessageForTableGroupAdded = true;
					}// first message
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode107, tblGroup.CompositeTable);
					isIslandErr = true;
					break;
				}
			}
				
			// check whether relation is using in first join
			ArrayList arrLeftTableViews = new ArrayList();
			// Works on a copy so TakeRootView can remove views without changing the diagram.
			for(int i = 0; i < schema.TableViews.Count; i ++)
			{
				arrLeftTableViews.Add(schema.TableViews[i]);
			}

			// Pulls roots until none is left. Each view that remains is a child of a relation
			// among the remaining views, as with B to C together with C to B, and leads to
			// ErrorCode108.
			C1.Data.SchemaObjects.TableView tvLeft = TakeRootView(schema, ref arrLeftTableViews);

			while(tvLeft != null)
			{
				tvLeft = TakeRootView(schema, ref arrLeftTableViews);

			}
			if(arrLeftTableViews.Count > 0)
			{
				// first message
				if (!isMessageForTableGroupAdded)
				{
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup.CompositeTable, tblGroup.CompositeTable);
					isMessageForTableGroupAdded = true;
				}// first message
				AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode108, tblGroup.CompositeTable);
				isIslandErr = true;
			}
			// The tree walk assumes a connected, acyclic set, so it is skipped after either error.
			if(isIslandErr) return;
			#endregion Check Island Error

			#region check hierarchy
			
			ArrayList relAdded = new ArrayList();
			ArrayList tvAdded = new ArrayList();
			int rootCnt = 0;

			// first level
			for(int iTV = 0; iTV < schema.TableViews.Count; iTV ++)
			{
				// The walk starts at the first view that is no relation's child. After the cycle
				// check has passed, such a view exists.
				C1.Data.SchemaObjects.TableView tv = schema.TableViews[iTV];
				bool isRoot = true;
				for(int iRel = 0; iRel < schema.ViewRelations.Count; iRel ++)
				{
					if(schema.ViewRelations[iRel].Child == tv)
					{
						isRoot = false;
					}
				}
				if(isRoot) 
				{
					tvAdded.Add(tv);
					break;
				}
			}

			// Each round first absorbs every many-to-one child of views already added. It then
			// counts unused one-to-many relations leaving the added set: more than one gives
			// ErrorCode110, exactly one adds its child and the loop repeats, and none ends the
			// loop. Relations of any other cardinality are never followed.
			do
			{
				// add relative
				goOn = true;
				while(goOn)
				{
					goOn = false;
					for(int iRel = 0; iRel < schema.ViewRelations.Count; iRel ++)
					{
						C1.Data.SchemaObjects.ViewRelation rel = schema.ViewRelations[iRel];
						bool isRelative = tvAdded.IndexOf(rel.Parent) >= 0 && tvAdded.IndexOf(rel.Child) < 0 && rel.Cardinality == SchemaObjects.RelationCardinalityEnum.ManyToOne;
						if(isRelative)
						{
							tvAdded.Add(rel.Child);
							relAdded.Add(rel);
							goOn = true;
							break;
						}
					}
				}
				// remove non-relative
				rootCnt = 0;
				C1.Data.SchemaObjects.ViewRelation relSafe = null;
				ArrayList noRoots = new ArrayList();

				for(int iRel = 0; iRel < schema.ViewRelations.Count; iRel ++)
				{
					C1.Data.SchemaObjects.ViewRelation rel = schema.ViewRelations[iRel];

					// rootCnt counts relations, not distinct children, so two one-to-many
					// relations to the same child also count as two.
					bool isRoot = relAdded.IndexOf(rel) == -1 && 
						tvAdded.IndexOf(rel.Parent) >= 0 &&
						tvAdded.IndexOf(rel.Child) == -1 &&
						rel.Cardinality == SchemaObjects.RelationCardinalityEnum.OneToMany;

					if(isRoot)
					{
						rootCnt ++;
						noRoots.Add(rel.Child);
						relSafe = rel;
					}
				}
				// Root A with one-to-many relations to B and to C gives rootCnt 2. The message's
				// context then holds B and C, in relation order.
				if(rootCnt > 1)
				{
					// first message
					if (!isMessageForTableGroupAdded)
					{
						AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup.CompositeTable, tblGroup.CompositeTable);
						isMessageForTableGroupAdded = true;
					}
					AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode110,tblGroup.CompositeTable,
						new object[] {noRoots[0], noRoots[1]});
					return;
				}
				// With rootCnt 1, relSafe is that one relation; with 0 it is null and nothing is
				// added.
				if(relSafe != null)
				{
					tvAdded.Add(relSafe.Child);
					relAdded.Add(relSafe);
				}
				// exit if all nodes are added
				bool isNotFinish = false;
				for(int iTV = 0; iTV < schema.TableViews.Count; iTV ++)
				{
					if(tvAdded.IndexOf(schema.TableViews[iTV]) == -1)
					{
						isNotFinish = true;
						break;
					}
				}
				// Once every view is reached, the hierarchy is accepted and no message is added.
				if(!isNotFinish) return;
			}
			while(rootCnt != 0);
			#endregion Check 
			// first message
			if (!isMessageForTableGroupAdded)
			{
				AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode100, tblGroup.CompositeTable, tblGroup.CompositeTable);
				isMessageForTableGroupAdded = true;
			}
			// Reached only when a round finds no one-to-many relation to follow while views remain
			// outside the tree, for example a view joined only through a relation whose
			// cardinality is neither ManyToOne nor OneToMany.
			AddMessage(C1.Data.SchemaObjects.SchemaConstants.ErrorCode107, tblGroup.CompositeTable);
		}
		#endregion CheckViewHierarchy
	}
}
