/*
 * Writes one changed row at a time back to a database table, choosing an insert, update or delete
 * from the row's state. ApplyRow builds the statement text through the base-class builders, which
 * call GetParamName back. It keeps one command per kind and rebuilds that command's parameters
 * only when the text changes. ExecuteRowCommand runs a command set on the table's data adapter if
 * there is one, and otherwise fills and runs the command kept here. It then checks for concurrency
 * conflicts and can re-read the row after an insert or update. Before and after each row it raises
 * schema events whose handlers may swap commands, change the result or stop the remaining rows.
 */
using System;
using C1.Data.SchemaObjects;

namespace App.Data
{
	/// <summary>
	/// Each instance works on one table and keeps its commands between rows, so the same object
	/// should handle all rows of that table and be disposed afterwards.
	/// </summary>
	internal class SqlRowUpdater : StatementWriterBase
	{
		/// <summary>
		/// Commands that write the row. Each is created on first need and then reused while its
		/// statement text stays the same.
		/// </summary>
		private System.Data.IDbCommand _insertCommand,_deleteCommand,_updateCommand;
		/// <summary>
		/// Commands that re-read a row after an insert or an update. ExecuteRowCommand also hands
		/// one of these to the row events.
		/// </summary>
		private System.Data.IDbCommand _insertXCommand,_updateXCommand;
		/// <summary>
		/// Counts matching rows when an update or delete touched nothing, to tell a missing row
		/// from other failures.
		/// </summary>
		private System.Data.IDbCommand _selectXCommand;
		/// <summary>
		/// Holds the parameters made by GetParamName during one build pass. It is shared by all
		/// commands, so every pass clears it before building and copies it out right after.
		/// </summary>
		protected System.Collections.ArrayList Parameters = new System.Collections.ArrayList();
	
		internal SqlRowUpdater(
			UpdateCoordinator writerSession, 
			C1.Data.SchemaObjects.DbTable entity, 
			C1.Data.SchemaObjects.ConnectionCollection substituteConnections) : base(writerSession, entity, substituteConnections)
		{
		}

		/// <summary>
		/// Disposes only the six commands held in the fields. The adapter's own commands are left
		/// alone.
		/// </summary>
		internal override void Dispose()
		{
			if (_insertCommand != null)
			{
				((IDisposable)_insertCommand).Dispose();
			}
			if (_deleteCommand != null)
			{
				((IDisposable)_deleteCommand).Dispose();
			}
			if (_updateCommand != null)
			{
				((IDisposable)_updateCommand).Dispose();
			}
			if (_insertXCommand != null)
			{
				((IDisposable)_insertXCommand).Dispose();
			}
			if (_updateXCommand != null)
			{
				((IDisposable)_updateXCommand).Dispose();
			}
			if (_selectXCommand != null)
			{
				((IDisposable)_selectXCommand).Dispose();
			}
		}

		/// <summary>
		/// Returns the name used in statement text, for example prefix "p" and field "Id" give
		/// "pId". When buildParams is true, it also creates a matching input parameter and appends
		/// it to Parameters.
		/// </summary>
		protected override string GetParamName(
			bool buildParams, ColumnBinding c, System.Data.DataRowVersion v, string paramPrefix)
		{
			string retVal = paramPrefix + c.DbField.Name;

			// In a text-only pass, no parameter objects are made, so building text just to compare
			// it has no side effects.
			if (!buildParams)
			{
				return retVal;
			}

			System.Data.IDbDataParameter p = connection.CreateParameter();
			// The running count of Parameters is passed along, so each parameter gets the next
			// position in build order.
			p.ParameterName = connection.GetFullParamName(Parameters.Count, retVal);
			p.Size = c.DbField.MaxLength;
			p.Direction = System.Data.ParameterDirection.Input;
			p.Precision = c.DbField.Precision;
			p.Scale = c.DbField.Scale;
			// SourceColumn and SourceVersion let ExecuteRowCommand fill the value later from the
			// row itself, original or current as asked.
			p.SourceColumn = c.DbField.Name;
			p.SourceVersion = v;

			connection.SetNativeDbType(p,c.DbField.NativeDbType, c.DbField.Type);
			Parameters.Add((System.Data.IDataParameter)p);

			return retVal;
		}
			
		internal override RowEventStatusEnum ApplyRow(
			RowProxy rowProxy, RowOutcome outcome)
		{
			// Unchanged and detached rows fall to the default case and are passed over with
			// Continue.
			StorageRow storageRow = rowProxy.StorageRow;
			System.Data.IDataAdapter ada = table.DataAdapter;
			System.Data.DataRowState st = storageRow.RowState;
			switch (st)
			{
				case System.Data.DataRowState.Added:
					// Without a connection or a table name, nothing is built, and
					// ExecuteRowCommand gets whatever command is already held, possibly null.
					if ((connection != null) && (table.DbTableName != ""))
					{
						// A command set on the data adapter takes the place of building one here.
						if ((ada == null) || (((System.Data.IDbDataAdapter)ada).InsertCommand == null))
						{
							// The text is built first without parameters so it can be compared
							// with the held command. Only a change in text triggers a second pass
							// that rebuilds the parameter list.
							string cmdTextIns = BuildInsert(false, storageRow);
							if (_insertCommand == null)
							{
								_insertCommand = connection.CreateCommand(CommandTypeEnum.Text,"",true);
							}
							if (cmdTextIns != _insertCommand.CommandText)
							{
								_insertCommand.CommandText = cmdTextIns;
								_insertCommand.Parameters.Clear();
								// Clearing before the parameter pass keeps leftovers from an
								// earlier build out of this command.
								Parameters.Clear();
									
								BuildInsert(true, storageRow);
								foreach (System.Data.IDbDataParameter pInsert in Parameters)
								{
									_insertCommand.Parameters.Add(pInsert);
								}
							}
						}
					}
					return ExecuteRowCommand(rowProxy, _insertCommand, table.UpdateRefreshMode, outcome);

				case System.Data.DataRowState.Deleted:
					if ((connection != null) && (table.DbTableName != ""))
					{
						if ((ada == null) || (((System.Data.IDbDataAdapter)ada).DeleteCommand == null))
						{
							string cmdTextDel = BuildDelete(false, storageRow);
							if (_deleteCommand == null)
							{
								_deleteCommand = connection.CreateCommand(CommandTypeEnum.Text,"",true);
							}
							if (cmdTextDel != _deleteCommand.CommandText)
							{
								_deleteCommand.CommandText = cmdTextDel;
								_deleteCommand.Parameters.Clear();
								Parameters.Clear();
									
								BuildDelete(true, storageRow);
								foreach (System.Data.IDbDataParameter pDelete in Parameters)
								{
									_deleteCommand.Parameters.Add(pDelete);
								}
							}
						}
					}
					// A deleted row has nothing to re-read, so refresh is forced off.
					return ExecuteRowCommand(rowProxy, _deleteCommand, C1.Data.SchemaObjects.TableUpdateRefreshModeEnum.Never, outcome);

				case System.Data.DataRowState.Modified:
					if ((connection != null) && (table.DbTableName != ""))
					{
						if ((ada == null) || (((System.Data.IDbDataAdapter)ada).UpdateCommand == null))
						{
							string cmdTextUpd = BuildUpdate(false, storageRow);
							// An empty text from BuildUpdate means there is no statement to run,
							// so the row is skipped before any command is made.
							if (cmdTextUpd == "")
							{
								return RowEventStatusEnum.Continue;
							}
							if (_updateCommand == null)
							{
								_updateCommand =connection.CreateCommand(CommandTypeEnum.Text,"",true);
							}
							if (cmdTextUpd != _updateCommand.CommandText)
							{
								_updateCommand.CommandText = cmdTextUpd;
								_updateCommand.Parameters.Clear();
								Parameters.Clear();
					
								BuildUpdate(true, storageRow);
								foreach (System.Data.IDbDataParameter pUpdate in Parameters)
								{
									_updateCommand.Parameters.Add(pUpdate);
								}
							}
						}
					}
					return ExecuteRowCommand(rowProxy, _updateCommand, table.UpdateRefreshMode, outcome);

				default:
					return RowEventStatusEnum.Continue;
			}
		}

		/// <summary>
		/// Runs the command for one row, with the before and after row events around it. Returns
		/// the status that tells the caller whether to go on. Errors are recorded in outcome
		/// instead of escaping, apart from what the after event itself throws.
		/// </summary>
		private RowEventStatusEnum ExecuteRowCommand(RowProxy rowProxy, System.Data.IDbCommand cmd, C1.Data.SchemaObjects.TableUpdateRefreshModeEnum refreshMode, RowOutcome outcome)
		{
			StorageRow row = rowProxy.StorageRow;

			RowEventStatusEnum updateStatus = RowEventStatusEnum.Continue;
			Exception exception = null;
			System.Data.IDbCommand updateCmdX = null;

			SqlResultStatusEnum retVal;
			// The result starts as the failure matching the row state and becomes Succeeded only
			// on the paths that reach success. updateCmdX picks the refresh command for that
			// state; deletes have none.
			switch (row.RowState)
			{
				case System.Data.DataRowState.Added:
					updateCmdX = _insertXCommand;
					retVal = SqlResultStatusEnum.InsertFailed;
					break;
				case System.Data.DataRowState.Modified:
					updateCmdX = _updateXCommand;
					retVal = SqlResultStatusEnum.UpdateFailed;
					break;
				case System.Data.DataRowState.Deleted:
					retVal = SqlResultStatusEnum.DeleteFailed;
					break;
				default:
					retVal = SqlResultStatusEnum.Succeeded;
					break;
			}

			System.Data.IDbDataAdapter dataAdapter = table.DataAdapter;
			System.Data.Common.DbDataAdapter sqlAda = table.DataAdapter as System.Data.Common.DbDataAdapter;
			System.Data.IDbCommand useCommand = null;
			// The adapter's own command is used only when the adapter is a DbDataAdapter, because
			// its Update method runs the row.
			if ((sqlAda != null) && (dataAdapter != null))
			{
				switch (row.RowState)
				{
					case System.Data.DataRowState.Added:
						useCommand = dataAdapter.InsertCommand;
						break;
					case System.Data.DataRowState.Modified:
						useCommand = dataAdapter.UpdateCommand;
						break;
					case System.Data.DataRowState.Deleted:
						useCommand = dataAdapter.DeleteCommand;
						break;
				}
			}

			try
			{
				try
				{
					// Fresh values are copied into every parameter on each run, since commands are
					// reused across rows.
					if ((useCommand == null) && (cmd != null))
					{
						//trim string params to the column's MaxLength
						foreach (System.Data.IDbDataParameter param in cmd.Parameters)
						{
							param.Value = row[param.SourceColumn, param.SourceVersion];
							if (param.Value is string)
							{
								int myParamColumnsIndex = this.fields.IndexOfField(param.SourceColumn);
								if (myParamColumnsIndex != -1)
								{
									ColumnBinding c1Column = this.fields[myParamColumnsIndex];
									// Shrinks the parameter size to the string's length, up to
									// MaxLength. For example, with MaxLength 50, "abc" gives 3 and
									// a 60-character string gives 50. A MaxLength of 0 leaves the
									// size as it is.
									if (c1Column.DbField.MaxLength != 0)
									{
										string p_Value = (string)param.Value;
										if (p_Value.Length < c1Column.DbField.MaxLength)
										{
											connection.TrimParameterSize(param, p_Value.Length);
										}
										else
										{
											connection.TrimParameterSize(param, c1Column.DbField.MaxLength);
										}
									}
								}
							}
						}
					}

					#region ** raise row update event

					// The commands are boxed into object locals so the before event can replace
					// them by reference. Only the command for the row's state is read back
					// afterwards.
					outcome.Succeeded = true;
					object fooInsertCmd = _insertCommand;
					object fooDeleteCmd = _deleteCommand;
					object fooUpdateCmd = _updateCommand;
					object fooUpdateCmdX = updateCmdX;
					updateStatus = writerSession.OwnerSession.SchemaDef.OnBeforeUpdateRow(writerSession.OwnerSession,writerSession.OwnerSession.OwnerDiagram.Name,rowProxy.UserRow2,ref fooInsertCmd,ref fooDeleteCmd,ref fooUpdateCmd,ref fooUpdateCmdX);

					bool mustRefresh = false;

					switch (row.RowState)
					{
						case System.Data.DataRowState.Added:
							_insertCommand = fooInsertCmd as System.Data.IDbCommand;
							// A replaced command is marked so that it gets the current transaction
							// below and is left out of the concurrency check.
							mustRefresh = ( cmd != _insertCommand);
							cmd = _insertCommand;
							break;
						case System.Data.DataRowState.Modified:
							_updateCommand = fooUpdateCmd as System.Data.IDbCommand;
							mustRefresh = ( cmd != _updateCommand);
							cmd = _updateCommand;
							break;
						case System.Data.DataRowState.Deleted:
							_deleteCommand = fooDeleteCmd as System.Data.IDbCommand;
							mustRefresh = ( cmd != _deleteCommand);
							cmd = _deleteCommand;
							break;
					}

					// The refresh command is taken from the handler too. A replaced one is used as
					// it stands, without rebuilding its text.
					bool refreshCommandReplaced = ( updateCmdX != (fooUpdateCmdX as System.Data.IDbCommand));
					updateCmdX = fooUpdateCmdX as System.Data.IDbCommand;
 
					#endregion
					
					// Any other status from the before event skips execution, and the failure
					// result set above stays in place.
					if (updateStatus == RowEventStatusEnum.Continue)
					{
						if (useCommand != null)
						{
							// The adapter command is shared, so the lock keeps its connection and
							// transaction assignment, and their reset in finally, to one row at a
							// time.
							lock (useCommand)
							{
								try
								{
									useCommand.Connection = connection.DbConnection;
									useCommand.Transaction = connection.DbTransaction;
									sqlAda.Update(new System.Data.DataRow[] {row});
									retVal = SqlResultStatusEnum.Succeeded;
									//set MarkColumn if exists
									if (useCommand != dataAdapter.DeleteCommand)
									{
										// If the row has this int column, it is written up by one
										// and back down, so the stored value ends as it was.
										int markColumnIndex = row.Table.Columns.IndexOf("_C1Data_MarkColumn");
										if (markColumnIndex != -1)
										{
											if (row[markColumnIndex] is int)
											{
												row[markColumnIndex] = ((int)row[markColumnIndex])+1;
												row[markColumnIndex] = ((int)row[markColumnIndex])-1;
											}
										}
									}
								}
								finally
								{
									useCommand.Transaction = null;
									useCommand.Connection = null;
								}
							}
						}
						else
						{
							if (cmd == null)
							{
								// Reached when neither the adapter nor this class supplied a
								// command, for example when the event handler set it to null or to
								// a non-command.
								throw new DbAccessException(MessageStrings.DatabaseConnectFailed);
							}
							// Success is cleared here and set again only after the refresh step
							// below passes.
							outcome.Succeeded = false;
							if (mustRefresh)
							{
								cmd.Transaction = connection.DbTransaction;
							}
							int rowsAffected = cmd.ExecuteNonQuery();
							// Zero rows affected, when the command was not replaced, leads to a
							// count query on the same row. A null or 0 count means a concurrency
							// conflict, unless it is a delete and the table ignores delete errors.
							// A non-zero count keeps the failure set at the start. An insert that
							// affects no rows stays InsertFailed.
							if (rowsAffected < 1)
							{
								//concurrency check for updates and deletes
								if (row.RowState != System.Data.DataRowState.Added && !mustRefresh)
								{
									string cmdTextSel = BuildCount(false, row);
									if (_selectXCommand == null)
									{
										_selectXCommand = connection.CreateCommand(CommandTypeEnum.Text,"",true);
									}
									if (cmdTextSel != _selectXCommand.CommandText)
									{
										_selectXCommand.CommandText = cmdTextSel;
										_selectXCommand.Parameters.Clear();
										Parameters.Clear();
										BuildCount(true, row);
										foreach (System.Data.IDbDataParameter pSelect in Parameters)
										{
											_selectXCommand.Parameters.Add(pSelect);
										}
									}
									foreach (System.Data.IDbDataParameter pSelect in _selectXCommand.Parameters)
									{
										pSelect.Value = row[pSelect.SourceColumn, pSelect.SourceVersion];
									}
									object scalarValue = _selectXCommand.ExecuteScalar();
									bool concThrowing = (scalarValue == null || System.Convert.ToInt32(scalarValue) == 0);
									if (concThrowing)
									{
										if (row.RowState == System.Data.DataRowState.Deleted && table.IgnoreDeleteError)
										{
											//ignore it !
										}
										else
										{
											retVal = SqlResultStatusEnum.ConcurrencyConflict;
											outcome.ErrorMessage = MessageStrings.RowNotFoundForUpdate;
										}
									}
								}
							}
							else
							{
								//refresh the row after insert/update
								bool refreshSucceeded = true;
								// Any refresh mode other than Never re-reads the written row. A
								// refresh command supplied by the handler is used directly.
								// Otherwise a select is built and its parameters are filled from
								// the row.
								if (refreshMode != C1.Data.SchemaObjects.TableUpdateRefreshModeEnum.Never) 
								{
									refreshSucceeded = false;
									bool canRefresh = true;

									System.Data.IDbCommand selectCommand = null;
									if (refreshCommandReplaced && updateCmdX != null)
									{
										selectCommand = updateCmdX;
										selectCommand.Transaction = connection.DbTransaction;
									}
									else
									{	
										if (row.RowState == System.Data.DataRowState.Added)
										{
											// Only the first field with server-side auto-increment
											// is used. Its new value is written into the row
											// before the select parameters are read from it.
											string autoIncrName = "";
											string canSequenceName = "";
											foreach (ColumnBinding c in fields)
											{
												C1.Data.SchemaObjects.AutoIncrementEnum autoIncrType = c.DbField.AutoIncrement;
												if (autoIncrType == C1.Data.SchemaObjects.AutoIncrementEnum.Server
													|| autoIncrType == C1.Data.SchemaObjects.AutoIncrementEnum.ClientAndServer)
												{
													autoIncrName = c.DbField.Name;
													canSequenceName = c.DbField.AutoIncrementSequenceName;
													break;
												}
											}
											if (autoIncrName != "")
											{
												string cmdTextLastident = GetIdentityQuery(canSequenceName);
												if (cmdTextLastident != "")
												{
													System.Data.IDbCommand cmdLastident = null;
													if (cmdLastident == null)
													{
														cmdLastident = connection.CreateCommand(CommandTypeEnum.Text, "", true);
													}
													cmdLastident.CommandText = cmdTextLastident;
													object newIdValue = cmdLastident.ExecuteScalar();
													//convert to the desired data type !!
													row[autoIncrName] = System.Convert.ChangeType(newIdValue, row.Table.Columns[autoIncrName].DataType);
												}
											}
										}
										string cmdTextRefresh = BuildSelect(false, row);
										if (row.RowState == System.Data.DataRowState.Added)
										{
											if (_insertXCommand == null)
											{
												_insertXCommand = connection.CreateCommand(CommandTypeEnum.Text,"",true);
											}
											selectCommand = _insertXCommand;
										}
										else
										{
											if (_updateXCommand == null)
											{
												_updateXCommand = connection.CreateCommand(CommandTypeEnum.Text,"",true);
											}
											selectCommand = _updateXCommand;
										}
										if (cmdTextRefresh != selectCommand.CommandText)
										{
											selectCommand.CommandText = cmdTextRefresh;
											selectCommand.Parameters.Clear();
											Parameters.Clear();
											BuildSelect(true, row);
											foreach (System.Data.IDbDataParameter pRefresh in Parameters)
											{
												selectCommand.Parameters.Add(pRefresh);
											}
										}
										foreach (System.Data.IDbDataParameter pRefresh in selectCommand.Parameters)
										{
											pRefresh.Value = row[pRefresh.SourceColumn, pRefresh.SourceVersion];
											// Any empty key value turns off the refresh, unless
											// the mode is Always, in which case the select runs
											// anyway.
											if (DefaultValues.IsEmptyValue(pRefresh.Value))
											{
												canRefresh = false;
											}
										}
									}
									if ( selectCommand != null )
									{
										if (canRefresh || refreshMode == C1.Data.SchemaObjects.TableUpdateRefreshModeEnum.Always)
										{
											try
											{
												System.Data.IDataReader r = selectCommand.ExecuteReader(System.Data.CommandBehavior.Default | System.Data.CommandBehavior.SingleRow);
												try
												{
													// Only the first returned row is used. Each column
													// is copied into the row column of the same name.
													if (r.Read())
													{
														refreshSucceeded = true;
														for (int fc = 0; fc < r.FieldCount; fc++)
														{
															row[r.GetName(fc)] = r[fc];
														}
													}
												}
												finally
												{
													r.Close();
												}
											}
											catch (Exception eee)
											{
												// A failed refresh is ignored unless the mode is
												// Always. In that case the exception goes to the
												// catch below.
												if (refreshMode == C1.Data.SchemaObjects.TableUpdateRefreshModeEnum.Always)
												{
													throw eee;
												}
											}
										}
									}
								}
								// Outside Always mode, the write counts as successful even when
								// the re-read found nothing. In Always mode, an empty result gives
								// SelectFailed.
								if (refreshSucceeded || refreshMode != C1.Data.SchemaObjects.TableUpdateRefreshModeEnum.Always)
								{
									outcome.Succeeded = true;
									retVal = SqlResultStatusEnum.Succeeded;
								}
								else
								{
									retVal = SqlResultStatusEnum.SelectFailed;
									outcome.ErrorMessage = MessageStrings.RowNotFoundForRefresh;
								}
							}
						}

					}
				}
				catch (System.Exception eee)
				{
					// Any exception before this point stops all remaining rows. It is kept so the
					// after event can see it or replace it.
					updateStatus = RowEventStatusEnum.SkipAllRemainingRows;
					exception = eee;
				}
				finally
				{
					SqlResultStatusEnum originalResult = retVal;
					// The after event always runs and may change the exception and the result. An
					// ErrorsOccured or SkipAllRemainingRows status from it is rethrown and then
					// recorded by the outer catch.
					updateStatus = writerSession.OwnerSession.SchemaDef.OnAfterUpdateRow(
						writerSession.OwnerSession,
						writerSession.OwnerSession.OwnerDiagram.Name,
						rowProxy.UserRow2,
						updateStatus,
						ref exception,
						ref retVal,
						_insertCommand,
						_deleteCommand,
						_updateCommand,
						updateCmdX
						);
					if (updateStatus == RowEventStatusEnum.ErrorsOccured || updateStatus == RowEventStatusEnum.SkipAllRemainingRows)
					{
						if (exception == null)
						{
							throw new C1DataException(MessageStrings.ErrorsOccurred);
						}
						else
						{
							throw exception;
						}
					}
					// If the handler turned a concurrency conflict into success, the failure
					// recorded for the row is cleared.
					if (retVal == SqlResultStatusEnum.Succeeded && originalResult == SqlResultStatusEnum.ConcurrencyConflict)
					{
						outcome.Succeeded = true;
						outcome.ErrorMessage = "";
					}
				}
			}
			catch (Exception eee)
			{
				// SkipAllRemainingRows is kept, and any other status becomes ErrorsOccured. The
				// message comes from the inner exception when there is one, and the exception
				// object is stored only if its type is serializable.
				if (updateStatus != RowEventStatusEnum.SkipAllRemainingRows)
				{
					updateStatus = RowEventStatusEnum.ErrorsOccured;
				}
				outcome.Succeeded = false;
				outcome.ErrorMessage = (eee.InnerException != null) ? eee.InnerException.Message : eee.Message;
				if (eee.GetType().IsSerializable)
				{
					outcome.Error = eee;
				}
			}

			return updateStatus;
		}
	}
}
