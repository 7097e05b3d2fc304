/*
 * Compares a schema against the tables, columns and relations that one database connection
 * reports, and posts the results as DiffNode entries into a TreeView. Execute drives the run: Open
 * builds a SchemaImporter for the connection; the table pass matches database tables to schema
 * DbTables and then looks at schema tables left unmatched; the relation pass matches database
 * relation candidates to schema SimpleRelations and then looks at schema relations left unchecked.
 * Every UI update is queued with BeginInvoke to static MainForm handlers, so Execute can run on a
 * worker thread. errorCount and warningCount are shared by Execute, CheckExtraSchemaTableElements
 * and ValidateRelation, and are reported in the final summary node.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;

using App.Data;
using C1.Data.SchemaObjects;
using C1.Data.Design;

namespace C1.Data.Designer
{
	public class DiffChecker
	{
		/// <summary>
		/// Connection under check. Schema tables and relations are considered only when their
		/// Connection is this same object, compared with ==.
		/// </summary>
		C1.Data.SchemaObjects.Connection cur;

		/// <summary>
		/// These three flags are copied into the importer by Open, so they only take effect if set
		/// through the properties before Open or Execute runs.
		/// </summary>
		bool includeTables = true;
		bool includeViews = false;
		bool checkRelations = true;
		bool includeAliases = false;
		/// <summary>
		/// Turns the whole table pass in Execute on or off; checkRelations does the same for the
		/// relation pass.
		/// </summary>
		bool checkTables = true;
		/// <summary>
		/// Reset at the start of Execute and shown in the closing summary node; ValidateRelation
		/// adds to them only when it is given a node.
		/// </summary>
		int errorCount = 0;
		int warningCount = 0;
		C1.Data.SchemaObjects.Schema schema;
		/// <summary>
		/// Created by Open; Execute reads InternalDataSet and RelationCandidates from it, so it
		/// stays null until Open has run.
		/// </summary>
		SchemaImporter importer;

		/// <summary>
		/// Names of DbTableField properties read by reflection for bound tables and compared with
		/// the same-named property of each database column.
		/// </summary>
		static ArrayList tableFieldProperties;

		/// <summary>
		/// Same list without PrimaryKey, used for SQL-based tables whose columns come from the rows
		/// of a schema table returned by ReadSchemaTable.
		/// </summary>
		static ArrayList sqlFieldProperties;

		/// <summary>
		/// Fills both property-name lists once per process, before any instance is used.
		/// </summary>
		static DiffChecker()
		{
			tableFieldProperties = new ArrayList();
			tableFieldProperties.Add("Type");
			tableFieldProperties.Add("NativeDbType");			
			tableFieldProperties.Add("PrimaryKey");
			tableFieldProperties.Add("AutoIncrement");
			tableFieldProperties.Add("DataSourceReadOnly");
			tableFieldProperties.Add("Precision");
			tableFieldProperties.Add("Scale");
			tableFieldProperties.Add("MaxLength");
			sqlFieldProperties = new ArrayList();
			sqlFieldProperties.Add("Type");
			sqlFieldProperties.Add("NativeDbType");			
			sqlFieldProperties.Add("AutoIncrement");
			sqlFieldProperties.Add("DataSourceReadOnly");
			sqlFieldProperties.Add("Precision");
			sqlFieldProperties.Add("Scale");
			sqlFieldProperties.Add("MaxLength");
		}
		/// <summary>
		/// Stores the schema, the connection and the two pass switches; the include flags keep
		/// their defaults until the properties are set.
		/// </summary>
		public DiffChecker(C1.Data.SchemaObjects.Schema schema, C1.Data.SchemaObjects.Connection connection, bool checkTables, bool checkRelations)
		{

			this.cur = connection;
			this.schema = schema;
			this.checkRelations = checkRelations;
			this.checkTables = checkTables;
		}
		/// <summary>
		/// Builds a new importer from the connection's type, copies the include flags into it, and
		/// then opens it with the connection string. Exceptions from the open reach the caller;
		/// Execute turns them into a connection error node.
		/// </summary>
		public void Open()
		{
			importer = new SchemaImporter(schema, this.cur.ConnectionType);
			importer.IncludeAliases = this.includeAliases;
			importer.IncludeTables = this.includeTables;
			importer.IncludeViews = this.includeViews;
			importer.Open(this.cur.ConnectionString);
		}
		/// <summary>
		/// Reverse column check for one table: for a bound DbTable on this connection, every field
		/// that has a DbFieldName must name a column of the database table. Each missing column
		/// adds an error child to tableNode and bumps errorCount. Tables of other kinds, other data
		/// modes or other connections are left untouched.
		/// </summary>
		public void CheckExtraSchemaTableElements(C1.Data.SchemaObjects.Table t1, System.Data.DataTable table, DiffNode tableNode)
		{
			if(t1 is C1.Data.SchemaObjects.DbTable)
			{
				C1.Data.SchemaObjects.DbTable t = (C1.Data.SchemaObjects.DbTable)t1;
				if(t.DataMode == C1.Data.SchemaObjects.DataModeEnum.Bound && t.Connection == this.cur)
				{
					for(int i = 0; i < t.Fields.Count; i++)
					{
						// The cast expects every field of a DbTable to be a DbTableField; if one
						// is not, the exception reaches the per-table catch in Execute, which
						// reports it as an error node.
						C1.Data.SchemaObjects.DbTableField f = (C1.Data.SchemaObjects.DbTableField)t.Fields[i];
						// Fields with a null or empty DbFieldName have no database column to
						// check, so they are skipped.
						if(f.DbFieldName != "" && f.DbFieldName != null)
						{
							System.Data.DataColumn col = table.Columns[f.DbFieldName];
							if(col == null)
							{
								DiffNode fieldNode = (tableNode).Add(Consts.imgError, ComparisonMessages.BoundFieldDbNameError, f);
								// The child node's Tag holds the table that owns the field.
								fieldNode.Tag = (f).Table;
								errorCount++;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Runs the full comparison and reports into outputControl. Progress messages, result nodes
		/// and the final summary are queued with BeginInvoke in the order they are produced. Each
		/// table and relation is checked inside its own try block, so one failure gives an error
		/// node and the loop moves on. ThreadAbortException is always rethrown instead of being
		/// reported.
		/// </summary>
		public void Execute(System.Windows.Forms.TreeView outputControl)
		{
			errorCount = 0;
			warningCount = 0;
			DiffNode startNode = new DiffNode(Consts.imgDiffChecking, ComparisonMessages.ComparingObjectsMessage, this.cur);
			outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(startNode)});
			outputControl.BeginInvoke(new C1.Data.Designer.GUI.DiffProgressStatusEventHandler(C1.Data.Designer.GUI.MainForm.UpdateDiffProgress), new System.Object[] {this, new C1.Data.Designer.GUI.DiffProgressEventArgs(ComparisonMessages.ConnectingMessage)});

			// If the connection cannot be opened, an error node and the closing notification are
			// queued and the method returns, so no summary node is posted.
			try
			{
				Open();
			}
			catch(System.Exception ex)
			{
				if((!(ex is System.Threading.ThreadAbortException)))
				{
					DiffNode node = new DiffNode(Consts.imgError, ComparisonMessages.ConnectionErrorMessage, this.cur.Name, ex.Message);
					outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
					outputControl.BeginInvoke(new System.ComponentModel.CancelEventHandler(C1.Data.Designer.GUI.MainForm.DiffThreadClosing), new System.Object[] {this, new System.ComponentModel.CancelEventArgs()});
					return;
				}
				else
					throw (ex);
			}
			if(this.checkTables)
			{
				outputControl.BeginInvoke(new C1.Data.Designer.GUI.DiffProgressStatusEventHandler(C1.Data.Designer.GUI.MainForm.UpdateDiffProgress), new System.Object[] {this, new C1.Data.Designer.GUI.DiffProgressEventArgs(ComparisonMessages.ComparingTablesMessage)});
				// Collects every schema DbTable matched to a database table. It is passed to
				// GetDbTable during the matching loop, and it is used again afterwards to find
				// schema tables that had no database match.
				ArrayList dbTables = new ArrayList();
				for(int tabPos = 0; tabPos < this.importer.InternalDataSet.Tables.Count; tabPos++)
				{
					try
					{
						System.Data.DataTable table = importer.InternalDataSet.Tables[tabPos];
						int count = 0;
						// The loop ends only when GetDbTable returns null. Each table it finds is
						// added to dbTables, which is passed back on the next call, so each schema
						// table mapped to this database table (for example, aliases) gets its own
						// node.
						while(true)//unlimited, for aliases
						{
							DiffNode tableNode = new DiffNode();
							C1.Data.SchemaObjects.DbTable t = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTable(this.cur, table.TableName, dbTables);
							if(t == null)
							{ 
								// A null on the first try means no schema table maps to this
								// database table, which is a warning. A null after one or more
								// matches only means every mapped table has been handled.
								if(count==0)
								{
									tableNode.Init(Consts.imgWarning, ComparisonMessages.TableNotInSchemaWarning, table);
									this.warningCount++;
									outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(tableNode)});
								}
								break;
							}
							count ++;
							dbTables.Add(t);
							// Each database column is looked up among the schema table's fields; a
							// column with no field gives a FieldMissing warning.
							for (int i = 0;i < table.Columns.Count ;i++)
							{
								C1.Data.SchemaObjects.DbTableField dtf = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTableField(t, table.Columns[i].ColumnName);
								if(dtf == null)
								{
									DiffNode columnNode = tableNode.Add(Consts.imgWarning, ComparisonMessages.FieldMissingWarning, table, table.Columns[i].ColumnName);
									columnNode.Tag = t;
									this.warningCount++;
								}
								else
								{
									// A property is compared only when the field type has it and
									// the column reports a non-null value for it; otherwise it is
									// silently skipped.
									for (int propi = 0;propi < tableFieldProperties.Count ;propi++)
									{
										PropertyInfo pi = dtf.GetType().GetProperty(tableFieldProperties[propi].ToString());
										if(pi!= null)
										{
											object val = pi.GetValue(dtf, null);
											object prop = SchemaImporter.GetColumnProperty(table.Columns[i], tableFieldProperties[propi].ToString());
											if(prop!=null)
											{
												// str is used only in the warning text. The mismatch
												// test below compares the raw values with Equals.
												string str = prop.ToString();
												// NativeDbType is shown as a name plus its number.
												// -1 is shown as "Any(-1)", and a value of 3 with no
												// enum type on the connection is shown as "?(3)".
												if(tableFieldProperties[propi].Equals("NativeDbType"))
												{
													if(prop.Equals(-1))
														str = "Any(-1)";
													else
													{
														Type enm = dtf.Connection!=null?dtf.Connection.GetNativeDbTypeEnum():null;
														if(enm==null)
															str = "?(" + prop.ToString() + ")";
														else
															str = Enum.GetName(enm,prop) + "(" + prop.ToString() + ")";
													}
												}
												else
												{
													// Other property values are turned into text with
													// their TypeConverter when one can convert to
													// string; otherwise they fall back to ToString.
													TypeConverter cv = TypeDescriptor.GetConverter(prop);
													if(cv !=null && cv.CanConvertTo(typeof(string)))
														str = cv.ConvertToString(prop);
												}

												// A warning is raised only when the schema value is
												// non-null and differs from the database value.
												if(val != null && !val.Equals(prop))
												{
													DiffNode fieldNode = tableNode.Add(Consts.imgWarning, ComparisonMessages.FieldPropertyInconsistentWarning, dtf, tableFieldProperties[propi].ToString(), str);
													fieldNode.Tag = t;
													this.warningCount++;
												}
											}
										}
									}
									// AllowDbNull is checked one way only: a warning comes when
									// the database forbids nulls but the schema field allows them.
									// A schema that is stricter than the database is not reported.
									// The bool cast throws if the column property is not a bool,
									// and the per-table catch then reports it.
									object propd = SchemaImporter.GetColumnProperty(table.Columns[i], "AllowDbNull");
									if(propd!=null)
									{
										bool adn = (bool)propd;
										if(!adn && dtf.AllowDbNull)
										{
											DiffNode allowDbNullNode = tableNode.Add(Consts.imgWarning, ComparisonMessages.FieldPropertyInconsistentWarning, dtf, "AllowDbNull", adn.ToString());
											allowDbNullNode.Tag = t;
											this.warningCount++;
										}
									}
								}
							}
							// Adds the reverse check, schema fields with no matching column, to
							// the same node before that node's header is chosen.
							CheckExtraSchemaTableElements(t, table, tableNode);
							// The header is set after all checks, so any child node marks the
							// table with the error icon and message.
							if(tableNode.Nodes.Count>0)
								tableNode.Init(Consts.imgTableError, ComparisonMessages.TableErrorsWarningsMessage, t.DbTableName, t.Name);															
							else
								tableNode.Init(Consts.imgTableOK, ComparisonMessages.TableOkMessage, t.DbTableName, t.Name);							
							tableNode.Tag = t;
							outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(tableNode)});
						}//unlimited
					}
					catch(System.Exception ex)
					{
						// The error for this database table is reported, and the for loop
						// continues with the next one.
						if((!(ex is System.Threading.ThreadAbortException)))					
						{
							DiffNode node = new DiffNode(Consts.imgError, ComparisonMessages.ErrorMessage, ex.Message);
							outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
							this.errorCount++;
						}
						else
							throw ex;
					}
				}			
			
				
				// Second table loop: schema DbTables on this connection that no database table
				// matched.
				for(int i=0;i<this.schema.Tables.Count;i++)
				{
					try
					{
						if(dbTables.IndexOf(this.schema.Tables[i])==-1 && this.schema.Tables[i] is C1.Data.SchemaObjects.DbTable)
						{
							C1.Data.SchemaObjects.DbTable t = (C1.Data.SchemaObjects.DbTable)this.schema.Tables[i];

							if(t.Connection != cur)
							{
								continue;
							}
							// An SQL-based table has no database table of its own, so its fields
							// are checked against the columns its select command returns. The node
							// starts as OK and is switched to the error header only if children
							// are added.
							if(t.DataMode == C1.Data.SchemaObjects.DataModeEnum.SqlBased)
							{
								DiffNode node = new DiffNode(Consts.imgTableOK, ComparisonMessages.TableOkMessage, Consts.strSqlBasedMark, t.Name);
								// With no select command there is nothing to run, so a warning is
								// posted and the table is skipped.
								if(t.SelectCommandText ==  null || t.SelectCommandText == "")
								{
									node.Init(Consts.imgTableError, ComparisonMessages.TableErrorsWarningsMessage, Consts.strSqlBasedMark, t);
									node.Tag = t;
									node.Add(Consts.imgWarning, ComparisonMessages.SelectCommandEmptyWarning, t);
									outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
									this.warningCount++;
									continue;
								}
								System.Data.DataTable table = null;
								try
								{
									// If reading the result schema fails, an error node is posted
									// and table stays null, so no field checks are done for this
									// table.
									table = SchemaImporter.ReadSchemaTable(t, null, CommandTypeEnum.Text);
								}
								catch(System.Exception ex)
								{
									if((!(ex is System.Threading.ThreadAbortException)))
									{
										DiffNode subnode = new DiffNode(Consts.imgError, ComparisonMessages.RetrieveFieldsErrorMessage, t, ex.Message);
										outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(subnode)});										
										this.errorCount++;
									}
									else
										throw ex;
								}
								if(table!=null)
								{
									// Holds the schema fields that were found in the query result,
									// for the reverse check after the loop over rows.
									ArrayList checkedFields = new ArrayList();
									for(int j=0;j<table.Rows.Count;j++)
									{
										System.Data.DataRow row = table.Rows[j];
									
								
										// Each row of the schema table describes one result
										// column; its ColumnName is used to look up the schema
										// field by name.
										string cName = (string)row["ColumnName"];
										C1.Data.SchemaObjects.DbTableField dtf = (C1.Data.SchemaObjects.DbTableField)t.Fields[cName];
									
										if(dtf!=null)
										{
											checkedFields.Add(dtf);
											for(int propi = 0;propi < sqlFieldProperties.Count;propi++)
											{
												string cName1= sqlFieldProperties[propi].ToString();
												PropertyInfo pi = dtf.GetType().GetProperty(cName1);
												if(pi!= null)
												{
													object val = pi.GetValue(dtf, null);
													object prop = SchemaImporter.GetRowProperty(row, cName1);
													if(prop!=null)
													{
														string str = prop.ToString();
														if(tableFieldProperties[propi].Equals("NativeDbType"))
														{
															if(prop.Equals(-1))
																str = "Any(-1)";
															else
															{
																Type enm = dtf.Connection!=null?dtf.Connection.GetNativeDbTypeEnum():null;
																if(enm==null)
																	str = "?(" + prop.ToString() + ")";
																else
																	str = Enum.GetName(enm,prop) + "(" + prop.ToString() + ")";
															}
														}
														else
														{
															TypeConverter cv = TypeDescriptor.GetConverter(prop);
															if(cv !=null && cv.CanConvertTo(typeof(string)))
																str = cv.ConvertToString(prop);
														}

														if(val != null && !val.Equals(prop))
														{
															DiffNode fieldNode = node.Add(Consts.imgWarning, ComparisonMessages.FieldPropertyInconsistentWarning, dtf, cName1, str);
															fieldNode.Tag = t;
															this.warningCount++;
														}
													}
												}
											}
									
											object propd = SchemaImporter.GetRowProperty(row, "AllowDbNull");
											if(propd!=null)
											{
												bool adn = (bool)propd;
												if(!adn && dtf.AllowDbNull)
												{
													DiffNode allowDbNullNode = node.Add(Consts.imgWarning, ComparisonMessages.FieldPropertyInconsistentWarning, dtf, "AllowDbNull", adn.ToString());
													allowDbNullNode.Tag = t;
													this.warningCount++;
												}
											}
										}
										else
										{
											node.Add(Consts.imgWarning, ComparisonMessages.FieldMissingWarning, Consts.strSqlBasedMark, cName);
											this.warningCount++;
										}
									}
									// Every schema field that did not appear in the query result
									// is an error.
									for(int j=0; j<t.Fields.Count;j++)
									{
										if(checkedFields.IndexOf(t.Fields[j])<0)
										{
											DiffNode subnode = node.Add(Consts.imgError, ComparisonMessages.SqlFieldDbNameError, t.Fields[j]);
											subnode.Tag = t;
											this.errorCount++;
										}
									}
									// Without children the node keeps the OK header given when it
									// was created.
									if(node.Nodes.Count>0)			
										node.Init(Consts.imgTableError, ComparisonMessages.TableErrorsWarningsMessage, Consts.strSqlBasedMark, t.Name);			
									outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
								}
								
							}
							else if(t.DataMode == C1.Data.SchemaObjects.DataModeEnum.Bound)
							{
								// A bound table whose database table was not found is an error.
								// Data modes other than SQL-based and bound produce no node here.
								DiffNode node = new DiffNode(Consts.imgTableError, ComparisonMessages.BoundTableNoDatabaseTableError, t, t.DbTableName);
								this.errorCount++;
								outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
							}							
						}
					}
					catch(System.Exception ex)
					{
						if((!(ex is System.Threading.ThreadAbortException)))					
						{
							DiffNode node = new DiffNode(Consts.imgError, ComparisonMessages.ErrorMessage, ex.Message);
							outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
							this.errorCount++;
						}
						else
							throw ex;
					}
				}
			
			}
			if(this.checkRelations)
			{
				outputControl.BeginInvoke(new C1.Data.Designer.GUI.DiffProgressStatusEventHandler(C1.Data.Designer.GUI.MainForm.UpdateDiffProgress), new System.Object[] {this, new C1.Data.Designer.GUI.DiffProgressEventArgs(ComparisonMessages.ComparingRelationsMessage)});
				// Schema relations that validated against some database relation. They are skipped
				// by later matches and by the loop over unchecked schema relations.
				ArrayList checkedRelations = new System.Collections.ArrayList();


				foreach(C1.Data.Design.SchemaImporter.RelationCandidate row in importer.RelationCandidates.Values)
				{
					// Counts schema relations that validated against this database relation; it
					// decides the no-schema warning below.
					int good = 0;

					try
					{
						string relName = row.RelationName;
						ArrayList parents = new ArrayList();
						ArrayList childs = new ArrayList();
						// this.cur is written out because the local relation variable named cur,
						// declared further down, hides the field inside this block. The loop
						// collects every schema table mapped to the parent name, in the same way
						// as the table pass.
						C1.Data.SchemaObjects.DbTable t = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTable(this.cur, row.ParentTableName);
						while( t != null)
						{
							parents.Add(t);
							t = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTable(this.cur, row.ParentTableName, parents);
						}
						t = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTable(this.cur, row.ChildTableName);
						while( t != null)
						{
							childs.Add(t);
							t = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTable(this.cur, row.ChildTableName, childs);
						}
						// Every parent and child pairing is tried; for example, 2 parent aliases
						// and 3 child aliases give 6 pairs.
						for(int i=0;i<parents.Count ;i++)
						{
							for(int j=0;j<childs.Count ;j++)
							{
								int count = 0;

								C1.Data.SchemaObjects.DbTable pr = (C1.Data.SchemaObjects.DbTable)parents[i];
								C1.Data.SchemaObjects.DbTable ch = (C1.Data.SchemaObjects.DbTable)childs[j];

								C1.Data.SchemaObjects.SimpleRelation cur = null;

								for(int k=0; k<this.schema.Relations.Count;k++)
								{
									if(this.schema.Relations[k] is C1.Data.SchemaObjects.SimpleRelation)
									{
										C1.Data.SchemaObjects.SimpleRelation rel = (C1.Data.SchemaObjects.SimpleRelation)schema.Relations[k];
										// count counts each unchecked schema relation between the
										// pair, whether or not it validates.
										if(rel.Parent == pr &&
											rel.Child == ch &&
											checkedRelations.IndexOf(rel) == -1 && pr!=null && ch!=null)
										{
											count ++;
										
											cur = (C1.Data.SchemaObjects.SimpleRelation)schema.Relations[k];
										
											bool good1 = true;
											DiffNode node =new DiffNode();
											// Passing a null node makes ValidateRelation return
											// only true or false, with no messages and no
											// counting. A relation that fails here stays out of
											// checkedRelations, so the later loop reports its
											// details.
											good1 = ValidateRelation(cur, row, null);
											if(good1)
											{
												node.Init(Consts.imgRelationOK, ComparisonMessages.RelationOkMessage, relName, cur.Name);
												outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
												checkedRelations.Add(cur);
												good++;
											}
										}
									}
								}
								// No schema relation links this pair, so a warning lists the
								// database join conditions. ParentFieldNames and ChildFieldNames
								// are read at the same index.
								if(count == 0)
								{
									DiffNode node = new DiffNode();
									node.Init(Consts.imgWarning, ComparisonMessages.RelationBetweenTablesMissingWarning, pr.Name, ch.Name, relName);
									for(int l = 0; l<row.ParentFieldNames.Count;l++)
									{
										node.Add(Consts.imgWarning, row.ParentTableName + "." + row.ParentFieldNames[l] + " = " + row.ChildTableName + "." + row.ChildFieldNames[l], row);
									}
									outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
									this.warningCount++;
								}
							}
						}
						if(good == 0)
						{
							// The no-schema warning is raised only when one side has no schema
							// table at all. Pairs with a relation that did not validate are
							// reported by the loop over unchecked schema relations.
							if(parents.Count==0 || childs.Count==0)
							{
								DiffNode node = new DiffNode(Consts.imgWarning, ComparisonMessages.DatabaseRelationNoSchemaWarning,relName);
								for(int l = 0; l<row.ParentFieldNames.Count;l++)
								{
									node.Add(Consts.imgWarning, row.ParentTableName + "." + row.ParentFieldNames[l] + " = " + row.ChildTableName + "." + row.ChildFieldNames[l], row);
								}
								outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
								this.warningCount++;
							}
						}
					}
					catch(System.Exception ex)
					{
						if((!(ex is System.Threading.ThreadAbortException)))					
						{
							DiffNode node = new DiffNode(Consts.imgError, ComparisonMessages.ErrorMessage, ex.Message);
							outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});					
							errorCount++;
						}
						else
							throw ex;
					}
				}



				// check schema relations that do not exist in the database

				for(int i = 0; i<this.schema.Relations.Count; i++)
				{
					try
					{
						// Handles schema relations that no database relation validated.
						if(this.schema.Relations[i] is C1.Data.SchemaObjects.SimpleRelation && checkedRelations.IndexOf(this.schema.Relations[i])==-1)
						{
							C1.Data.SchemaObjects.SimpleRelation rel = (C1.Data.SchemaObjects.SimpleRelation)schema.Relations[i];
							C1.Data.SchemaObjects.DbTable pr = (C1.Data.SchemaObjects.DbTable)rel.Parent;
							C1.Data.SchemaObjects.DbTable ch = (C1.Data.SchemaObjects.DbTable)rel.Child;

							// If only one side is set, a warning is posted when the other side
							// belongs to this connection; if neither side is set, the relation is
							// skipped.
							if(pr == null || ch == null)
							{
								if((ch!=null && ch.Connection == cur) || (pr != null && pr.Connection == cur))
								{
									DiffNode node = new DiffNode(Consts.imgRelationError, ComparisonMessages.ParentChildNotSpecifiedWarning, rel);
									outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
									this.warningCount++;
								}
							}
							else if(ch.Connection != this.cur && pr.Connection == cur || ch.Connection == this.cur && pr.Connection != this.cur)
							{
								DiffNode node = new DiffNode(Consts.imgRelationError, ComparisonMessages.DifferentConnectionsWarning, rel);
								outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});
								this.warningCount++;
							}
							else if(ch.Connection == this.cur)
							{
								DiffNode node = null;
								foreach(C1.Data.Design.SchemaImporter.RelationCandidate row in importer.RelationCandidates.Values)
								{
									// Database table names are compared case-insensitively. A
									// match gives a node whose children are filled in by
									// ValidateRelation, which also bumps the counts.
									if(string.Compare(pr.DbTableName, row.ParentTableName, true) == 0 && string.Compare(ch.DbTableName, row.ChildTableName, true) == 0)
									{
										node = new DiffNode(Consts.imgRelationError, ComparisonMessages.RelationErrorsWarningsMessage, rel, row.RelationName);
										ValidateRelation(rel, row, node);								
									}
								}
								// No database relation links these two tables, so one warning is
								// counted.
								if(node==null)
								{
									node = new DiffNode(Consts.imgRelationError, ComparisonMessages.SchemaRelationNoDatabaseWarning, rel);
									this.warningCount++;
								}
								outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});	
							}						
						}
					}
					catch(System.Exception ex)
					{
						if((!(ex is System.Threading.ThreadAbortException)))					
						{
							DiffNode node = new DiffNode(Consts.imgError, ComparisonMessages.ErrorMessage, ex.Message);
							outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(node)});					
							errorCount++;
						}
						else
							throw ex;
					}
				}
			}
			// The summary shows the final error and warning totals, then the closing notification
			// is queued. Both are reached only after a successful connection.
			DiffNode done = new DiffNode();
			done.Init(Consts.imgDone, ComparisonMessages.ComparisonFinishedMessage, this.errorCount, this.warningCount);
			outputControl.BeginInvoke(new System.Windows.Forms.TreeViewEventHandler(C1.Data.Designer.GUI.MainForm.AddDiffTreeNode), new System.Object[] {this, new System.Windows.Forms.TreeViewEventArgs(done)});
			outputControl.BeginInvoke(new System.ComponentModel.CancelEventHandler(C1.Data.Designer.GUI.MainForm.DiffThreadClosing), new System.Object[] {this, new System.ComponentModel.CancelEventArgs()});
		}
		/// <summary>
		/// Checks a schema relation against a database relation in three steps, and each failure
		/// clears the result. First, every database column pair must be a join of the relation.
		/// Second, every join must map back to a database pair at the same position. Third, once
		/// both pass, the cardinality must be OneToMany. With a null node it only returns the
		/// result; with a node it also adds a child and bumps a count for each failure.
		/// </summary>
		internal bool ValidateRelation(C1.Data.SchemaObjects.SimpleRelation cur, C1.Data.Design.SchemaImporter.RelationCandidate row, DiffNode node)
		{
			C1.Data.SchemaObjects.DbTable pr = (C1.Data.SchemaObjects.DbTable)cur.Parent;
			C1.Data.SchemaObjects.DbTable ch = (C1.Data.SchemaObjects.DbTable)cur.Child;
			bool good = true;
			for(int i = 0; i < row.ParentFieldNames.Count; i++)
			{
				// Database column names are resolved to schema fields, and the fields are compared
				// by reference with each join's fields.
				C1.Data.SchemaObjects.DbTableField prf = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTableField(pr, row.ParentFieldNames[i]);
				C1.Data.SchemaObjects.DbTableField chf = C1.Data.SchemaObjects.C1DataSchemaManager.GetDbTableField(ch, row.ChildFieldNames[i]);
				bool good1 = false;
				for(int j = 0; j < cur.Joins.Count;j++)
				{
					if(prf == cur.Joins[j].ParentField && chf == cur.Joins[j].ChildField)
					{
						good1 = true;
						break;
					}
				}
				if(!good1)
				{
					good = false;
					if(node!=null)
					{
						node.Add(Consts.imgWarning, ComparisonMessages.RelationConditionMissingWarning, cur , row.ParentTableName + "." + row.ParentFieldNames[i] + " = " + row.ChildTableName + "." + row.ChildFieldNames[i]);
						this.warningCount++;
					}
				}
			}
			for(int i = 0; i<cur.Joins.Count; i++)
			{
				C1.Data.SchemaObjects.JoinCondition jc = cur.Joins[i];
				if(jc.ParentField is C1.Data.SchemaObjects.DbTableField && jc.ChildField is C1.Data.SchemaObjects.DbTableField)
				{
					string pr1 = ((C1.Data.SchemaObjects.DbTableField)jc.ParentField).DbFieldName;
					string ch1 = ((C1.Data.SchemaObjects.DbTableField)jc.ChildField).DbFieldName;
					// The join's columns must sit at the same position in the database lists. With
					// parent fields [A, B] and child fields [X, Y], the join B = Y gives 1 and 1
					// and passes, while A = Y gives 0 and 1 and fails.
					int i1 = row.ParentFieldNames.IndexOf(pr1);
					int i2 = row.ChildFieldNames.IndexOf(ch1);
					if(i1 == -1 || i2 == -1 || i1!=i2)
					{
						good = false;
						if(node!=null)
						{
							DiffNode subnode = node.Add(Consts.imgWarning, ComparisonMessages.JoinConditionMissingWarning, jc.ToString());
							subnode.Tag = cur;
							this.warningCount++;
						}
					}
				}
				else
				{
					good = false;
					if(node!=null)
					{
						DiffNode subnode = node.Add(Consts.imgWarning, ComparisonMessages.JoinConditionMissingWarning, jc.ToString());
						subnode.Tag = cur;
						this.warningCount++;
					}
				}
			}
			// Cardinality is checked only after the join checks pass, so it adds at most one
			// error.
			if(good && cur.Cardinality!=C1.Data.SchemaObjects.RelationCardinalityEnum.OneToMany)
			{
				good = false;
				if(node!=null)
				{
					node.Add(Consts.imgError, ComparisonMessages.CardinalityInconsistentError, cur);
					this.errorCount++;
				}
			}
			return good;
		}


		/// <summary>
		/// These properties feed the importer flags copied in Open, so set them before calling Open
		/// or Execute.
		/// </summary>
		public bool IncludeTables
		{
			get {return includeTables;}
			set {includeTables = value;}
		}
		public bool IncludeViews
		{
			get {return includeViews;}
			set {includeViews = value;}
		}		
		public bool IncludeAliases
		{
			get{return includeAliases;}
			set{includeAliases = value;}
		}
	}
}
