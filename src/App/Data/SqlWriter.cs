/*
 * Builds and runs the SQL statements that write one table's changed rows back to its database.
 * TableWriterBase picks the connection, replacing the table's own with a same-named substitute
 * when one is supplied, and finds the session rowset that holds the rows. On the first FlushRows
 * call it builds one column binding per stored field. Each FlushRows call then queues rows by
 * state, clears their errors, hands each row to the subclass's ApplyRow and combines the outcomes
 * into a status and one error. StatementWriterBase turns the bindings into parameterized INSERT,
 * DELETE, UPDATE, SELECT and COUNT text, quoting names with SelectBuilder.QuoteIfNeeded and
 * numbering placeholders by position through the connection.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.OleDb;

using C1.Data.SchemaObjects;
using Microsoft.Win32;

namespace App.Data
{
    #region TableWriterBase

    /// <summary>
    /// Base class used for writing changed rows of a table back to the database.
    /// </summary>
    internal abstract class TableWriterBase
    {
        /// <summary>
        /// back reference to parent session object
        /// </summary>
        protected UpdateCoordinator writerSession;

        /// <summary>
        /// target table schema object
        /// </summary>
        protected DbTable table;

        /// <summary>
        /// rows of the target table
        /// </summary>
        protected BaseRowset rowSet;

        /// <summary>
        /// Relation links registered through AddValidator. The list stays null until the first one
        /// is added, and FindValidator treats null as having no validators.
        /// </summary>
        protected ArrayList validators;

        /// <summary>
        /// connection the statements are executed on
        /// </summary>
        protected Connection connection;

        internal abstract void Dispose();

        /// <summary>
        /// Called by FlushRows once for each queued row. Afterwards FlushRows reads Succeeded,
        /// ErrorMessage and Error from the outcome, and a return of SkipAllRemainingRows ends the
        /// flush at once.
        /// </summary>
        internal abstract RowEventStatusEnum ApplyRow(RowProxy row, RowOutcome outcome);

        /// <summary>
        /// Filled once, by DiscoverWriteFields on the first FlushRows. Every statement builder
        /// walks it in this order, so this order also fixes the order of columns and placeholders.
        /// </summary>
        protected ColumnBindings fields = new ColumnBindings();

        /// <summary>
        /// Replaced on every FlushRows call, then filled by CollectPendingRows.
        /// </summary>
        protected ArrayList pendingRows = new ArrayList();

        internal TableWriterBase(UpdateCoordinator WriterSession, DbTable entity, ConnectionCollection substituteConnections)
        {
            writerSession = WriterSession;
            table = entity;

            connection = table.Connection;
            // A substitute is used only when the collection holds a connection with the same name
            // as the table's. Otherwise the table's own connection stays.
            if (substituteConnections != null)
            {
                Connection substitute = substituteConnections[connection.Name];
                if (substitute != null) connection = substitute;
            }

            rowSet = WriterSession.OwnerSession.FindTableRowset(entity);
        }

        /// <summary>
        /// A validator covers the fields in its Fields list. Bindings take their validator flag
        /// when they are built, so only validators added before the first FlushRows affect that
        /// flag.
        /// </summary>
        internal void AddValidator(RelationLink validator)
        {
            if (this.validators == null)
            {
                this.validators = new ArrayList();
            }
            this.validators.Add(validator);
        }

        /// <summary>
        /// Perform final writing to the target DBMS table.
        /// </summary>
        /// <param name="Error"></param>
        /// <param name="Exception"></param>
        /// <returns></returns>
        internal RowEventStatusEnum FlushRows(ref string Error, ref Exception Exception, bool all)
        {
            // Bindings are built only while the collection is empty, that is once per writer, not
            // once per flush.
            if (fields.Count == 0)
            {
                DiscoverWriteFields();
            }

            this.pendingRows = new ArrayList();

            CollectPendingRows(all);

            // Clearing every queued row's error first means a row that now succeeds no longer
            // carries a message from an earlier attempt.
            for (int i = 0; i < pendingRows.Count; i++)
            {
                RowOutcome lvi = (RowOutcome)pendingRows[i];
                RowProxy r = lvi.Row;
                r.RowError = "";
            }

            // track validity of updates
            bool myErrorsOccurred = true;
            bool out_of_order = false;

            for (int i = 0; i < pendingRows.Count; i++)
            {
                RowOutcome lvi = (RowOutcome)pendingRows[i];
                RowProxy row = lvi.Row;
                RowEventStatusEnum rowScriptingStatus = ApplyRow(row, lvi);
                if (!lvi.Succeeded)
                {
                    row.RowError = lvi.ErrorMessage;
                    myErrorsOccurred = false;

                    // Error and Exception end up holding a message only when exactly one message
                    // is reported. Example: if row 1 fails with "a" while Error was empty on
                    // entry, Error becomes "a". If row 2 then fails with "b", out_of_order is set,
                    // and from then on both outputs are cleared after every row, so the caller
                    // gets "" and null. A non-empty Error on entry has the same effect as soon as
                    // one row fails with a message.
                    if (lvi.ErrorMessage != "")
                    {
                        if (Error != "")
                        {
                            out_of_order = true;
                        }
                        else
                        {
                            Error = lvi.ErrorMessage;
                            Exception = lvi.Error;
                        }
                    }
                }
                if (out_of_order)
                {
                    Error = "";
                    Exception = null;
                }
                // This returns before later rows are applied, even if earlier rows failed, so
                // SkipAllRemainingRows takes precedence over ErrorsOccured.
                if (rowScriptingStatus == RowEventStatusEnum.SkipAllRemainingRows)
                {
                    return RowEventStatusEnum.SkipAllRemainingRows;
                }
            }
            if (!myErrorsOccurred)
            {
                return RowEventStatusEnum.ErrorsOccured;
            }
            return RowEventStatusEnum.Continue;
        }

        /// <summary>
        /// Returns false when no validator covers the binding's field. Otherwise it asks that
        /// validator for the parent of the matching rowset row.
        /// </summary>
        internal bool HasMatchingParent(StorageRow row, ColumnBinding binding)
        {
            RelationLink validator = FindValidator(binding.DbField);
            if (validator == null)
            {
                return false;
            }
            // row.RowIndex is used as a position in rowSet.Rows, so the storage row and the rowset
            // row must share an index.
            RelationRow parentRow = validator.FindRow((RowProxy)rowSet.Rows[row.RowIndex]);
            return parentRow != null;
        }

        /// <summary>
        /// Prepare one binding for each physically stored table field
        /// </summary>
        private void DiscoverWriteFields()
        {
            DbTableField tableField;
            BaseField tableFieldGenerator;
            StorageField storageField;
            ColumnBinding binding;

            foreach (TableField tableFld in table.Fields)
            {
                tableField = tableFld as DbTableField;
                // A field that is not a DbTableField, or whose DbFieldName is empty, gets no
                // binding and is never written. Each binding records the field's storage ordinal
                // and whether some validator covers the field.
                if (tableField != null && tableField.DbFieldName != "")
                {
                    tableFieldGenerator = writerSession.OwnerSession.FindTableRowsetField(table, tableField);
                    storageField = tableFieldGenerator as StorageField;
                    binding = new ColumnBinding(this, tableField, storageField.StorageOrdinal, FindValidator(tableFld) != null);
                    fields.AddBinding(binding);
                }
            }
        }

        /// <summary>
        /// Collects the rows to write: deleted and modified rows, or added rows when all is set
        /// </summary>
        private void CollectPendingRows(bool all)
        {
            int count = rowSet.Rows.Count;
            // With all false, deleted rows are queued before modified ones, each group in rowset
            // order. With all true, only added rows are queued. Each outcome starts as not
            // succeeded, with an empty message.
            if (!all)
            {
                for (int i = 0; i < count; i++)
                {
                    if (((RowProxy)rowSet.Rows[i]).RowState == DataRowStateEnum.Deleted)
                    {
                        pendingRows.Add(new RowOutcome((RowProxy)rowSet.Rows[i], false, ""));
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    if (((RowProxy)rowSet.Rows[i]).RowState == DataRowStateEnum.Modified)
                    {
                        pendingRows.Add(new RowOutcome((RowProxy)rowSet.Rows[i], false, ""));
                    }
                }
                return;
            }
            for (int i = 0; i < count; i++)
            {
                if (((RowProxy)rowSet.Rows[i]).RowState == DataRowStateEnum.Added)
                {
                    pendingRows.Add(new RowOutcome((RowProxy)rowSet.Rows[i], false, ""));
                }
            }
        }

        /// <summary>
        /// Returns the first registered validator whose Fields contains the field, so registration
        /// order decides which one wins when several cover the same field.
        /// </summary>
        private RelationLink FindValidator(TableField field)
        {
            if (validators == null)
            {
                return null;
            }
            foreach (RelationLink validator in validators)
            {
                if (validator.Fields.IndexOf(field) != -1)
                {
                    return validator;
                }
            }
            return null;
        }

        internal DbTable Table
        {
            get { return table; }
        }

        internal Connection Connection
        {
            get { return connection; }
        }
    }

    #endregion

    #region StatementWriterBase

    /// <summary>
    /// Base class used for generating SQL updating commands from table schemas.
    /// </summary>
    internal abstract class StatementWriterBase : TableWriterBase
    {
        /// <summary>
        /// target table SQL name
        /// </summary>
        protected string tableName;

        /// <summary>
        /// Returns the name of the parameter used for the given column and row version
        /// </summary>
        protected abstract string GetParamName(bool bookmarked, ColumnBinding binding, DataRowVersion version, string prefix);

        internal StatementWriterBase(UpdateCoordinator writerSession, DbTable entity, ConnectionCollection substituteConnections) : base(writerSession, entity, substituteConnections)
        {
            // The table name is quoted here, once. The base constructor has already chosen the
            // connection, so a substitute connection's quotation marks and escape setting apply.
            tableName = table.DbTableName;
            GenerateEscapeString(ref tableName);
        }

        /// <summary>
        /// Generate Insert Sql statement for the row.
        /// </summary>
        /// <param name="bookmarked">passed to parameter naming</param>
        /// <param name="row">row to generate Insert Sql for</param>
        /// <returns>Generated statement</returns>
        protected string BuildInsert(bool bookmarked, StorageRow row)
        {
            // Lists each column that should be updated and whose current value is not empty, with
            // one named placeholder per column. Example: updatable A empty and B = 5 gives "INSERT
            // INTO T (B) VALUES (" followed by GetSqlParamName(0, B's name) and ")".
            string sql = "INSERT INTO " + tableName;
            int n = 0;
            StringCollection writeValues = new StringCollection();

            // This records the first updatable column even when its value is empty. It serves as
            // the target of the VALUES (DEFAULT) form when no column has a value.
            ColumnBinding writeFieldDefault = null;
            foreach (ColumnBinding t in this.fields)
            {
                if (t.ShouldUpdate(row))
                {
                    if (writeFieldDefault == null)
                    {
                        writeFieldDefault = t;
                    }

                    if (!DefaultValues.IsEmptyValue(row[t.Index]))
                    {
                        if (n++ > 0)
                        {
                            sql += ", ";
                        }
                        else
                        {
                            sql += " (";
                        }

                        sql += GetFullFieldName(t);

                        writeValues.Add(GetParamName(bookmarked, t, DataRowVersion.Current, ""));
                    }
                }
            }
            // When no column has a value, the dialect decides the form: "(col) VALUES (DEFAULT)"
            // on the first updatable column, which throws when no column is updatable, or "DEFAULT
            // VALUES".
            if (n == 0)
            {
                if (this.connection.SqlInfo.DefaultInInsertValues)
                {
                    if (writeFieldDefault == null)
                    {
                        throw new DbAccessException(MessageStrings.NoFieldsForInsert + table.Name);
                    }
                    sql = sql + " (" + GetFullFieldName(writeFieldDefault) + ") VALUES (DEFAULT)";
                }
                else
                {
                    sql += " DEFAULT VALUES";
                }
            }
            else
            {
                sql += ") VALUES (";
                for (int i = 0; i < writeValues.Count; i++)
                {
                    if (i != 0)
                    {
                        sql += ", ";
                    }
                    sql += connection.GetSqlParamName(i, writeValues[i]);
                }
                sql += ")";
            }
            return sql;
        }

        /// <summary>
        /// Generate Delete Sql statement for the row.
        /// </summary>
        /// <param name="bookmarked">passed to parameter naming</param>
        /// <param name="row">row to generate Delete Sql for</param>
        /// <returns>Generated statement</returns>
        protected string BuildDelete(bool bookmarked, StorageRow row)
        {
            // The WHERE clause tests every column that ShouldLocate selects against its original
            // value. Having no such column throws, so a DELETE is never built without a condition.
            string sql = "DELETE FROM " + tableName + " WHERE ";
            int n = 0;
            string strParamName;

            foreach (ColumnBinding t in this.fields)
            {
                if (t.ShouldLocate(row))
                {
                    if (n++ > 0)
                    {
                        sql += " AND ";
                    }
                    // A NULL original becomes "IS NULL" and binds no value, but it still advances
                    // n. Example: locate columns A (NULL) and B give "A IS NULL AND B = " followed
                    // by placeholder index 1, not 0.
                    if (System.Convert.IsDBNull(row[t.DbField.Name, DataRowVersion.Original]))
                    {
                        sql = sql + GetFullFieldName(t) + " IS NULL";
                    }
                    else
                    {
                        strParamName = GetParamName(bookmarked, t, DataRowVersion.Original, "");
                        sql = sql + GetFullFieldName(t) + " = " + connection.GetSqlParamName(n - 1, strParamName);
                    }
                }
            }
            if (n == 0)
            {
                throw new DbAccessException(MessageStrings.NoFieldsForDeleteLocate + table.Name);
            }
            return sql;
        }

        /// <summary>
        /// Generate Update statement for the given row
        /// </summary>
        /// <param name="bookmarked">passed to parameter naming</param>
        /// <param name="row">row</param>
        /// <returns>generated statement</returns>
        protected string BuildUpdate(bool bookmarked, StorageRow row)
        {
            // The SET part assigns the current value of each column that ShouldWrite selects,
            // using placeholder indexes 0 to n-1.
            string sql = "UPDATE " + this.tableName + " SET ";
            int n = 0;
            string sqlName;
            foreach (ColumnBinding writeField in this.fields)
            {
                if (writeField.ShouldWrite(row))
                {
                    if (n++ > 0)
                    {
                        sql += ", ";
                    }
                    sqlName = GetParamName(bookmarked, writeField, DataRowVersion.Current, "");
                    sql = sql + GetFullFieldName(writeField) + " = " + connection.GetSqlParamName(n - 1, sqlName);
                }
            }
            // An empty string means there is nothing to write. No WHERE clause is built and
            // nothing throws.
            if (n == 0)
            {
                return "";
            }
            sql += " WHERE ";
            // WHERE placeholders continue after the SET ones. Example: SET A and B (start 2) with
            // a WHERE on K gives K the index 2 + 1 - 1 = 2. NULL originals still use up an index.
            int start = n;
            n = 0;

            foreach (ColumnBinding writeField2 in this.fields)
            {
                if (writeField2.ShouldLocateOnUpdate(row))
                {
                    if (n++ > 0)
                    {
                        sql += " AND ";
                    }
                    //--- NULL predicate is complete
                    if (Convert.IsDBNull(row[writeField2.DbField.Name, DataRowVersion.Original]))
                    {
                        sql = sql + GetFullFieldName(writeField2) + " IS NULL";
                    }
                    else
                    {
                        // The prefix keeps a WHERE parameter name distinct from the SET parameter
                        // name when the same column appears in both parts.
                        sqlName = GetParamName(bookmarked, writeField2, DataRowVersion.Original, "C1DataUpdateWhere_");
                        sql = sql + GetFullFieldName(writeField2) + " = " + connection.GetSqlParamName(start + n - 1, sqlName);
                    }
                }
            }
            if (n == 0)
            {
                throw new DbAccessException(MessageStrings.NoFieldsForUpdateLocate + table.Name);
            }
            return sql;
        }

        /// <summary>
        /// Generate a SELECT statement that reads the written row back by its primary key
        /// </summary>
        /// <param name="bookmarked">passed to parameter naming</param>
        /// <param name="row"></param>
        /// <returns>generated statement</returns>
        protected string BuildSelect(bool bookmarked, StorageRow row)
        {
            string sql;

            sql = "SELECT ";
            int i = 0;

            // For a modified row, only the columns ShouldRefreshValue selects are read back. For
            // an added row, only those ShouldRefresh selects. Rows in any other state read every
            // bound column.
            bool isMod = (row.RowState == DataRowState.Modified);
            bool isNew = (row.RowState == DataRowState.Added);
            foreach (ColumnBinding writeField in this.fields)
            {
                if (!isMod || writeField.ShouldRefreshValue(row))
                {
                    if (!isNew || writeField.ShouldRefresh(row))
                    {
                        if (i++ > 0)
                        {
                            sql += ", ";
                        }
                        sql += GetFullFieldName(writeField);
                    }
                }
            }
            sql = sql + " FROM " + tableName + " WHERE ";
            i = 0;

            foreach (ColumnBinding t in this.fields)
            {
                if (t.DbField.PrimaryKey)
                {
                    if (i++ > 0)
                    {
                        sql += " AND ";
                    }
                    // For a modified row, a key column that this update does not write is matched
                    // by its original value. A key the update does write, and every key of an
                    // added row, is matched by its current value, which is the value the database
                    // holds after the write.
                    bool isMod_isolated = isMod && (!t.ShouldWrite(row));

                    string paramName = GetParamName(bookmarked, t, (isMod_isolated) ? DataRowVersion.Original : DataRowVersion.Current, "");

                    sql = sql + GetFullFieldName(t) + " = " + connection.GetSqlParamName(i - 1, paramName);
                }
            }
            return sql;
        }

        /// <summary>
        /// count records with same values
        /// </summary>
        /// <param name="bookmarked"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        protected string BuildCount(bool bookmarked, StorageRow row)
        {
            string sql;

            // This matches rows against original values. A modified row uses the columns
            // ShouldLocateOnUpdate selects, a deleted row the ones ShouldLocate selects, and any
            // other state all bound columns. Having no column throws.
            sql = "SELECT COUNT(*) FROM " + tableName + " WHERE ";
            bool isMod = (row.RowState == DataRowState.Modified);
            bool isDeleted = (row.RowState == DataRowState.Deleted);
            int i = 0;
            foreach (ColumnBinding writeField in this.fields)
            {
                if (!isMod || writeField.ShouldLocateOnUpdate(row))
                {
                    if (!isDeleted || writeField.ShouldLocate(row))
                    {
                        if (i++ > 0)
                        {
                            sql += " AND ";
                        }
                        //--- NULL predicate is complete
                        if (System.Convert.IsDBNull(row[writeField.DbField.Name, DataRowVersion.Original]))
                        {
                            sql = sql + GetFullFieldName(writeField) + " IS NULL";
                        }
                        else
                        {
                            string nm = GetParamName(bookmarked, writeField, DataRowVersion.Original, "");
                            sql = sql + GetFullFieldName(writeField) + " = " + connection.GetSqlParamName(i - 1, nm);
                        }
                    }
                }
            }
            if (i == 0)
            {
                throw new DbAccessException(MessageStrings.NoFieldsForUpdateLocate + table.Name);
            }
            return sql;
        }

        /// <summary>
        /// Last identity SQL generation.
        /// </summary>
        /// <param name="AutoIncrementSequenceName">Sequence identifier.</param>
        /// <returns>Generated statement.</returns>
        protected string GetIdentityQuery(string AutoIncrementSequenceName)
        {
            // The template comes from the connection's dialect settings and is empty when there is
            // no connection. Without a sequence name, it is returned as is.
            string QueryText = (this.connection == null) ? "" : this.connection.SqlInfo.IdentityColumnLastValueSelect;
            if (AutoIncrementSequenceName != "")
            {
                // The template is uppercased before the sequence name goes in, so the name keeps
                // its case. Example: "select %%.currval from dual" with seqA gives "SELECT
                // seqA.CURRVAL FROM DUAL".
                QueryText = QueryText.ToUpper();
                string sequenceParamName = @"%AUTOINCREMENTSEQUENCENAME%";
                if (QueryText.IndexOf(sequenceParamName) >= 0)
                {
                    QueryText = QueryText.Replace(sequenceParamName, AutoIncrementSequenceName);
                }
                else
                {
                    sequenceParamName = @"%%";
                    if (QueryText.IndexOf(sequenceParamName) >= 0)
                    {
                        QueryText = QueryText.Replace(sequenceParamName, AutoIncrementSequenceName);
                    }
                    else
                    {
                        // A template with neither marker is replaced by the sequence name itself.
                        QueryText = AutoIncrementSequenceName;
                    }
                }
            }
            return QueryText;
        }

        private void GenerateEscapeString(ref string s)
        {
            // With no connection, the marks are empty strings. String.IndexOf("") returns 0, so
            // QuoteIfNeeded then returns the name unchanged.
            SelectBuilder.QuoteIfNeeded(ref s, SqlNameQuotationMarkLeft, SqlNameQuotationMarkRight, connection != null && connection.SqlInfo.AlwaysEscapeNames);
        }

        private string GetFullFieldName(ColumnBinding binding)
        {
            string fullFieldName = binding.DbField.DbFieldName;
            GenerateEscapeString(ref fullFieldName);
            return fullFieldName;
        }

        private string SqlNameQuotationMarkLeft
        {
            get
            {
                if (connection != null)
                {
                    return connection.SqlInfo.LeftNameQuotationMark;
                }
                else
                {
                    return "";
                }
            }
        }

        private string SqlNameQuotationMarkRight
        {
            get
            {
                if (connection != null)
                {
                    return connection.SqlInfo.RightNameQuotationMark;
                }
                else
                {
                    return "";
                }
            }
        }
    }

    #endregion
}
