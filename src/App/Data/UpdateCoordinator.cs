/*
 * Writes a session's changed tables back to the database. Update orders the tables, creates one
 * SqlRowUpdater per table, opens each writer's connection in a transaction, and flushes rows table
 * by table: first in the Tables order, then in the ChildTables order with the last flag set. A
 * failure rolls back the transactions that are still open; otherwise they are committed, and the
 * connections are closed either way. The schema's OnBeforeUpdate hook can skip the write, and
 * OnAfterUpdate then receives the status and any exception caught in the main try.
 */
namespace App.Data {
	internal class UpdateCoordinator {
		protected C1.Data.Internal.DiagramSession Session;
		protected System.Collections.ArrayList Writers = new System.Collections.ArrayList();
		protected System.Collections.ArrayList Tables = new System.Collections.ArrayList();
		protected System.Collections.ArrayList ChildTables = new System.Collections.ArrayList();
		protected System.Collections.ArrayList RelationLinks = new System.Collections.ArrayList();
		internal UpdateCoordinator(C1.Data.Internal.DiagramSession diagramSession) { 
			
			Session = diagramSession;

			

			RelationLink entityWriter;

			// Only relations for which RelationLink.FindForRelation returns non-null are kept;
			// CreateWriters later attaches them to the writer of their table.
			foreach (C1.Data.SchemaObjects.Relation relation in Session.Schema.Relations) { 
				entityWriter = RelationLink.FindForRelation(Session, relation);
				if (entityWriter != null) { 
					RelationLinks.Add(entityWriter);
				}
			}
		}

		/// <summary>
		/// Disposes every writer that Update created; Update itself does not release them.
		/// </summary>
		internal void DisposeWriters() {
			foreach (TableWriterBase entityWriter in Writers) { 
				entityWriter.Dispose();
			}
		}

		internal void Update(C1.Data.SchemaObjects.ConnectionCollection externalConns, ref string errorMessage) { 

			OrderTables();
			// CreateWriters walks Tables, so OrderTables has to run first.
			CreateWriters(externalConns);

			System.Collections.ArrayList openConns = new System.Collections.ArrayList();
			System.Exception beforesAfters_exc = null;


			DataSetEventStatusEnum beforesAfters_return = DataSetEventStatusEnum.Continue;

			
			try {

				// A Skip result from the before-update hook bypasses the connections and writing,
				// but OnAfterUpdate still runs.
				beforesAfters_return = Session.SchemaDef.OnBeforeUpdate((Session.OwnerDiagram.Name), Session);

				if (beforesAfters_return != DataSetEventStatusEnum.Skip) { 

					try {

						try {

							foreach (TableWriterBase entityWriter in Writers) {
								// Writers without a connection are flushed outside any
								// transaction. A transaction already open on a connection is not
								// started again, and it is committed or rolled back with the rest.
								if (entityWriter.Connection != null) { 
									entityWriter.Connection.Open();
									if (!entityWriter.Connection.InTransaction) { 
										entityWriter.Connection.BeginTransaction();
									}
									// Only opened connections go into openConns, which drives
									// rollback, commit and close.
									openConns.Add(entityWriter.Connection);
								}
							}

							{ 

								


								RowEventStatusEnum beforeEachRow_return = RowEventStatusEnum.Continue;

								{ 

									bool multipleTableErrors_bo = false;

									{ 

										string localErrorMessage_cw = "";

										{ 

											System.Exception localException_exq = null;

											// For each table in order, the first writer for that
											// table flushes its rows. errorMessage keeps the first
											// table's error; a second error sets
											// multipleTableErrors_bo, which later clears both the
											// message and the exception. Example: if table A fails
											// with message m, errorMessage becomes m; if table B
											// then fails as well, the flag is set and both are
											// cleared after the loops.
											foreach (C1.Data.SchemaObjects.DbTable dbTable in Tables) {
												foreach (TableWriterBase entityWriter in Writers) {
													if (object.ReferenceEquals(entityWriter.Table, dbTable)) { 
														localErrorMessage_cw = "";
														beforeEachRow_return = entityWriter.FlushRows(ref localErrorMessage_cw, ref localException_exq, false);
														if (!(localErrorMessage_cw != "")) { 
															break;
														}
														if (errorMessage != "") { 
															multipleTableErrors_bo = true;
															break;
														}
														errorMessage = localErrorMessage_cw;
														break;
													}
												}
												// SkipAllRemainingRows from any writer stops both
												// loops, and below it becomes a DbAccessException
												// that rolls back every transaction.
												if (beforeEachRow_return == RowEventStatusEnum.SkipAllRemainingRows) { 
													break;
												}
											}

											if (beforeEachRow_return != RowEventStatusEnum.SkipAllRemainingRows) { 

												// The ChildTables order gets a second flush with the
												// last argument true, which also stops at
												// SkipAllRemainingRows.
												foreach (C1.Data.SchemaObjects.DbTable dbTable in ChildTables) {
													foreach (TableWriterBase entityWriter in Writers) {
														if (object.ReferenceEquals(entityWriter.Table, dbTable)) { 
															localErrorMessage_cw = "";
															beforeEachRow_return = entityWriter.FlushRows(ref localErrorMessage_cw, ref localException_exq, true);
															if (!(localErrorMessage_cw != "")) { 
																break;
															}
															if (errorMessage != "") { 
																multipleTableErrors_bo = true;
																break;
															}
															errorMessage = localErrorMessage_cw;
															break;
														}
													}
													if (beforeEachRow_return == RowEventStatusEnum.SkipAllRemainingRows) { 
														break;
													}
												}
											}

											if (multipleTableErrors_bo) { 
												errorMessage = "";
												localException_exq = null;
											}

											// Only SkipAllRemainingRows throws. Otherwise the
											// transactions commit, and reported errors stay in
											// errorMessage unless multipleTableErrors_bo cleared
											// them.
											if (beforeEachRow_return == RowEventStatusEnum.SkipAllRemainingRows) { 
												// When there is no message, the generic UpdateFailed
												// text is used.
												throw new DbAccessException(((errorMessage != "") ? errorMessage : MessageStrings.UpdateFailed), localException_exq);
											}
										}
									}
								}
							}
						}
						catch (System.Exception ex) {

							// Rollback and commit apply only to connections whose InTransaction flag is set.
							// Rollback errors are swallowed so the original exception is the one
							// rethrown.
							foreach (C1.Data.SchemaObjects.Connection conn in openConns) {
								if (conn.InTransaction) { 
									try {
										conn.RollbackTransaction();
									}
									catch {
									}
								}
							}

							throw ex;
						}

						{

							// Commit is reached only when the try finished without an exception,
							// because the catch rethrows.
							foreach (C1.Data.SchemaObjects.Connection conn in openConns) {
								if (conn.InTransaction) { 
									conn.CommitTransaction();
								}
							}
						}
					}
					finally {
						foreach (C1.Data.SchemaObjects.Connection conn in openConns) {
							conn.Close();
						}
					}
				}
			}
			catch (System.Exception ex) {
				// Exceptions from the hook, the connections, flushing, commit or close are held
				// until OnAfterUpdate has seen them.
				beforesAfters_exc = ex;
			}
			finally {
				if (beforesAfters_exc != null) { 
					beforesAfters_return = DataSetEventStatusEnum.ErrorsOccured;
				}
				try { 
					beforesAfters_return = Session.SchemaDef.OnAfterUpdate((Session.OwnerDiagram.Name), Session, beforesAfters_return, beforesAfters_exc);
				}
				catch (System.Exception ex) {
					beforesAfters_return = DataSetEventStatusEnum.ErrorsOccured;
					throw ex;
				}
				// The held exception is rethrown only when OnAfterUpdate leaves the status at
				// ErrorsOccured; a hook that returns any other status swallows it.
				if ((beforesAfters_return == DataSetEventStatusEnum.ErrorsOccured) && (beforesAfters_exc != null)) {
					throw beforesAfters_exc;
				}
			}
		}

		/// <summary>
		/// Creates one SqlRowUpdater per table in Tables; the ChildTables loop in Update finds
		/// these writers by table. Each writer receives the relation links whose Table is its
		/// table.
		/// </summary>
		private void CreateWriters(C1.Data.SchemaObjects.ConnectionCollection externalConns) { 

			TableWriterBase entityWriter;

			foreach (C1.Data.SchemaObjects.DbTable dbTable in Tables) {
				Session.FindTableRowset(dbTable);
				entityWriter = new SqlRowUpdater(this, dbTable, externalConns);
				Writers.Add(entityWriter);
				foreach (RelationLink relationLink in RelationLinks) { 
					if (object.ReferenceEquals(relationLink.Table, dbTable)) { 
						entityWriter.AddValidator(relationLink);
					}
				}
			}
		}

		/// <summary>
		/// Builds two orders of the DbTables whose rowsets have rows: Tables in pass 0 and
		/// ChildTables in pass 1. A table is held back while a relation names it the cascade table
		/// and the dependent table has rows but is not yet ordered. Example: for a one-to-many
		/// relation from P to C with rows in both, pass 1 puts P before C. Pass 0 does the same
		/// unless UpdateCascadeServer is set, in which case C comes first.
		/// </summary>
		private void OrderTables() { 

			for (int pass = 0; pass <= 1; pass++) { 

				System.Collections.ArrayList tableByCascadeOrder = pass == 1 ? ChildTables : Tables;

				int tablesToOrder = Session.Schema.Tables.Count;
				int tablesOrdered = 0;

				bool hasUnequalCascadeQudis = true;

				// Each sweep adds the tables whose dependents are already placed. tablesToOrder
				// counts every schema table, including those without rows, so unless all of them
				// qualify the loop ends through the break below. Once a sweep adds nothing, the
				// dependency check is dropped, one last sweep adds the remaining candidates,
				// including tables caught in a cycle, and the loop stops.
				while (tablesOrdered < tablesToOrder) {
					int tableOrderCount = tablesOrdered;

					foreach (C1.Data.SchemaObjects.Table i_table in Session.Schema.Tables) {
						if (!(i_table is C1.Data.SchemaObjects.SimpleTable)) { continue; }

						BaseRowset datarow_list = Session.FindTableRowset(i_table);
						if (datarow_list == null || datarow_list.Rows.Count == 0) { continue; }
						if (!(i_table is C1.Data.SchemaObjects.DbTable)) { continue; }
						if (tableByCascadeOrder.IndexOf(i_table) != -1) { continue; }

						bool foundDependentParent = false;
						if (hasUnequalCascadeQudis) {
							foreach (C1.Data.SchemaObjects.Relation relation in Session.Schema.Relations) {
								C1.Data.SchemaObjects.SimpleRelation rel = relation as C1.Data.SchemaObjects.SimpleRelation;
								if (rel == null) { continue; }
								C1.Data.SchemaObjects.Table dependent_table = null; C1.Data.SchemaObjects.Table cascade_table = null;
								if (rel.Cardinality == C1.Data.SchemaObjects.RelationCardinalityEnum.OneToMany) { 
									dependent_table = rel.Child; cascade_table = rel.Parent;
								} else if(rel.Cardinality == C1.Data.SchemaObjects.RelationCardinalityEnum.ManyToOne) {
									dependent_table = rel.Parent; cascade_table = rel.Child;
								}
								if (!rel.UpdateCascadeServer || pass == 1) {
									C1.Data.SchemaObjects.Table temp_tbl = dependent_table; dependent_table = cascade_table; cascade_table = temp_tbl;
								}
								if (!object.ReferenceEquals(cascade_table, i_table)) { continue; }

								if (dependent_table == null) { continue; }
								if (tableByCascadeOrder.IndexOf(dependent_table) != -1) { continue; }

								BaseRowset datarow_list_cascaded = Session.FindTableRowset(dependent_table);
								if (datarow_list_cascaded != null && datarow_list_cascaded.Rows.Count != 0) {
									foundDependentParent = true;
									break;
								}
							}
						}

						if (foundDependentParent) { continue; }

						tableByCascadeOrder.Add(i_table);
						tablesOrdered++;
					}

					if (!hasUnequalCascadeQudis) { break; }

					if (tablesOrdered == tableOrderCount) {
						hasUnequalCascadeQudis = false;
					}
				}
			}
		}

		internal C1.Data.Internal.DiagramSession OwnerSession {
			get {
				return Session;
			}
		}
	}
}
