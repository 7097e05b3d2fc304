/*
 * Builds and runs the SELECT that fills a table view's rowset. SelectBuilder.BuildSql first makes
 * table aliases quoted and unique, and then builds the select list, the FROM clause, the WHERE
 * clause and the ORDER BY clause, in that order. Later steps use the field aliases the select list
 * assigns. WHERE placeholders are numbered with parent join values first, then non-null bookmark
 * key values. SelectExecutor chooses among the table's own command text, a data adapter's
 * SelectCommand and generated SQL, and lets schema events change the choice. OpenReader binds
 * values in the order the WHERE placed them, executes the command and reads the first row. Close
 * releases the reader and any command it owns.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Threading;

using C1.Data.SchemaObjects;
using Microsoft.Win32;

namespace App.Data
{
    #region SelectBuilder

    /// <summary>
    /// Several most general SELECT, FROM, WHERE and ORDER BY clause generation routines isolated to the one common base
    /// </summary>
    internal abstract class SelectBuilder : DataReader
    {
        /// <summary>
        /// isGenerated is set by BuildSql and cleared when the events skip generation.
        /// isEmptyResult makes OpenReader and ReadRow return false without executing anything.
        /// </summary>
        protected bool isGenerated;
        protected bool isEmptyResult;
        /// <summary>
        /// Statement parts kept after BuildSql. ColumnList and the other clause properties expose
        /// them to the after-generation event.
        /// </summary>
        protected string sqlText = "";
        protected string selectList = "";
        protected string fromList = "";
        protected string whereText = "";
        protected string orderText = "";

        internal SelectBuilder(RowsetFetcher rowsetReader, DataReader parent, FilterConditions filter, VirtualFetchInfo virtInfo, int segmentSize, int depth) : base(rowsetReader, parent, filter, virtInfo, segmentSize, depth)
        {
        }

        internal override TableReaderNode CreateChildSet(TableView childTableView, TableReaderNode parentNode, ViewRelation viewRelation)
        {
            // Every child node is an AliasedEntity, and the parent node passed in must be one too.
            return new AliasedEntity(this, childTableView, (AliasedEntity)parentNode, viewRelation);
        }

        internal override bool IsSelectedField(ReaderField field)
        {
            // A field counts as selected once GenerateSqlSelect has given it a column position, or
            // when it has a database name.
            return field.Ordinal != -1 || field.DbName.Length != 0;
        }

        #region SQL text generation

        /// <summary>
        /// SQL text generation
        /// </summary>
        internal override void GenerateSql()
        {
            BuildSql();
        }

        /// <summary>
        /// Basic Sql Query generation
        /// Fills the select list, FROM, WHERE and ORDER BY clauses and the complete statement
        /// </summary>
        internal void BuildSql()
        {
            isGenerated = true;
            // order of calling these routines is significant
            FinalizeRelationAliases();
            GenerateSqlSelect();
            GenerateSqlFrom();
            GenerateSqlWhere();
            GenerateSqlOrderBy();
            this.sqlText = "SELECT ";
            if (FetchLimit != 0)
            {
                // The sign of FetchLimit only gives the direction, and its absolute value is the
                // row count. Example: -20 gives "SELECT TOP 20 ". A negative limit also reverses
                // the ORDER BY direction.
                int n = FetchLimit > 0 ? FetchLimit : -FetchLimit;

                if (this.RowsetReader.Connection.SqlInfo.Syntax == SqlSyntaxEnum.Oracle)
                {
                    // Oracle syntax gets only an optimizer hint here, with no row count in the
                    // text.
                    this.sqlText += "/*+ FIRST_ROWS */ ";
                }
                else
                {
                    this.sqlText += "TOP " + n.ToString() + " ";
                }
            }
            this.sqlText += selectList + " FROM " + fromList;
            if (whereText.Length != 0)
            {
                this.sqlText += " WHERE " + whereText;
            }
            if (orderText.Length != 0)
            {
                this.sqlText += " ORDER BY " + orderText;
            }
        }

        /// <summary>
        /// Generates the select list as tableAlias.fieldName entries
        /// </summary>
        private void GenerateSqlSelect()
        {
            this.selectList = "";
            // Fields are gathered from every table generator in order. Every field's Ordinal is
            // reset to -1 first, so a field without a database name keeps -1 and is left out of
            // the list.
            ArrayList fields = new ArrayList();

            foreach (AliasedEntity tableGenerator in this.TableGenerators)
            {
                foreach (ReaderField field in tableGenerator.Fields)
                {
                    fields.Add(field);
                }
            }
            int variableSize = 0;

            foreach (ReaderField field in fields)
            {
                field.Ordinal = -1;
                string fieldName = field.DbName;
                if (fieldName == "") continue;

                GenerateEscapeString(ref fieldName);

                if (variableSize != 0)
                {
                    this.selectList += ", ";
                }
                field.Alias = ((AliasedEntity)field.OwnerNode).Alias + "." + fieldName;
                this.selectList += field.Alias;
                // Each listed field's ordinal is its column position in the result. Example:
                // fields X (no name), Y and Z give Y ordinal 0 and Z ordinal 1, and their aliases
                // read "alias.Y" and "alias.Z".
                field.Ordinal = variableSize;
                variableSize++;
            }
        }

        /// <summary>
        /// Generate the FROM clause.
        /// </summary>
        private void GenerateSqlFrom()
        {
            this.fromList = "";

            // Syntaxes other than SQL2 get a comma-separated table list, and GenerateSqlWhere adds
            // their join conditions to WHERE.
            if (this.RowsetReader.Connection.SqlInfo.Syntax != SqlSyntaxEnum.SQL2)
            {
                for (int i = 0; i < this.TableGenerators.Count; i++)
                {
                    AliasedEntity tableGenerator = GetTableAt(i);

                    if (i > 0)
                    {
                        this.fromList += ", ";
                    }
                    this.fromList += GenerateTableEntry(tableGenerator);
                }
                return;
            }

            for (int i = 0; i < this.TableGenerators.Count; i++)
            {
                AliasedEntity tableGenerator = GetTableAt(i);

                // From the third table on, the joins built so far are wrapped in parentheses.
                // Example with three tables: "(T0 a INNER JOIN T1 b ON (...)) LEFT OUTER JOIN T2 c
                // ON (...)".
                if (i > 1)
                {
                    this.fromList = "(" + this.fromList + ")";
                }
                if (i != 0)
                {
                    // LEFT OUTER JOIN is used only for a many-to-one relation marked
                    // OuterJoinInManyToOne. Every other relation gets an inner join.
                    if (tableGenerator.ViewRelation.OuterJoinInManyToOne && tableGenerator.ViewRelation.Cardinality == RelationCardinalityEnum.ManyToOne)
                    {
                        this.fromList += " LEFT OUTER JOIN ";
                    }
                    else
                    {
                        this.fromList += " INNER JOIN ";
                    }
                }
                this.fromList += GenerateTableEntry(tableGenerator);
                if (i != 0)
                {
                    string condition = GenerateRelationExpression(tableGenerator, false);
                    if (condition == "")
                    {
                        throw new DbAccessException(MessageStrings.NoJoinConditionInRelation + tableGenerator.SimpleRelation.Name);
                    }
                    this.fromList += " ON (" + condition + ")";
                }
            }
        }

        protected AliasedEntity GetTableAt(int index)
        {
            return (AliasedEntity)this.TableGenerators[index];
        }

        /// <summary>
        /// Generates a FROM entry as tableName [AS] alias
        /// </summary>
        private string GenerateTableEntry(AliasedEntity tableGenerator)
        {
            string tableName = tableGenerator.DbTableName;
            // A table with no database name throws here, because the FROM clause has nothing to
            // name.
            if (tableName == "")
            {
                throw new DbAccessException(MessageStrings.DbTablePropertyEmpty + tableGenerator.Table.Name);
            }
            GenerateEscapeString(ref tableName);
            string entry = tableName;
            if (this.RowsetReader.Connection.SqlInfo.AddAsToTableAlias)
            {
                entry += " AS ";
            }
            entry = entry + " " + tableGenerator.Alias;
            return entry;
        }

        /// <summary>
        /// Prepares the ORDER BY clause
        /// </summary>
        private void GenerateSqlOrderBy()
        {
            this.orderText = "";

            SortColumnCollection orderBy = new SortColumnCollection(this.RowsetReader.Rowset);
            // The sort comes from the filters' fill sort. Without one, the rowset's key fields are
            // used in ascending order. With no key fields either, the statement gets no ORDER BY.
            string filter = FilterConditions.GetFillSort(this.TableFilters, this.RowsetReader.TableView);

            if (filter.Length != 0) orderBy.Parse(filter);

            if (orderBy.Count == 0)
            {
                BaseField[] keyFields = this.RowsetReader.Rowset.Fields;
                if (keyFields == null || keyFields.Length == 0) return;

                foreach (BaseField fd in keyFields)
                {
                    orderBy.AddColumn(fd.Name, false);
                }
            }

            foreach (SortColumn sortColumn in orderBy)
            {
                // A sort column is skipped when it does not resolve to a rowset column, when that
                // column is not a table view field, or when no query field reads it.
                if (sortColumn.FieldIndex == -1) continue;
                BaseField column = this.RowsetReader.Rowset.Columns[sortColumn.FieldIndex];
                TableViewField fd = column.SchemaField as TableViewField;
                if (fd == null) continue;
                ReaderField queryField = GetQueryField(fd);
                if (queryField == null) continue;
                if (this.orderText != "")
                {
                    this.orderText += ", ";
                }
                this.orderText += queryField.Alias;
                // A backward fetch (negative limit) flips every direction, so TOP takes rows from
                // the far end. Example: FetchLimit -20 with an ascending sort on X gives "ORDER BY
                // a.X DESC".
                if ((this.FetchLimit >= 0 && sortColumn.Descending) || ((this.FetchLimit < 0) && (!sortColumn.Descending)))
                {
                    this.orderText += " DESC";
                }
            }
        }

        /// <summary>
        /// Add filtering conditions for parent relation, segment bookmark, join conditions and filter
        /// </summary>
        private void GenerateSqlWhere()
        {
            this.whereText = "";
            int paramCount = 0;

            string primaryViewRelationFilter = "";

            AliasedEntity tableGenerator = GetTableAt(0);

            // A child reader gets one condition per join condition. The first table's child join
            // field is compared with a placeholder, and OpenReader binds that placeholder to the
            // parent's current value. These placeholders take indexes from 0, before the bookmark
            // ones.
            if (this.ParentReader != null && tableGenerator.ParentNode != null)
            {
                for (int i = 0; i < tableGenerator.JoinConditions.Count; i++)
                {
                    ReaderField parentField = FindField(tableGenerator.JoinConditions[i].ChildField, tableGenerator.DiagEntity);
                    if (primaryViewRelationFilter != "")
                    {
                        primaryViewRelationFilter += " AND ";
                    }
                    primaryViewRelationFilter += (parentField.Alias + " = " + this.RowsetReader.Connection.GetSqlParamName(paramCount, "Param" + paramCount.ToString()));
                    paramCount++;
                }
                if (primaryViewRelationFilter != "")
                {
                    this.whereText += ("(" + primaryViewRelationFilter + ")");
                }
            }

            // Restricts the result to the part of the sort order that starts at the segment
            // bookmark. The first FilterByBookmarkNVC key values are used.
            if (this.FilterBySegmentStartBookmark != null && this.FilterByBookmarkNVC != 0)
            {
                SortColumnCollection sort = new SortColumnCollection(this.RowsetReader.Rowset);
                sort.Parse(this.FilterBySegmentStartBookmark.Sort);
                // Without a bookmark sort, the key fields are used in ascending order, and their
                // count must match the bookmark's key values. An explicit sort must match that
                // count too, and every one of its columns must resolve.
                if (sort.Count == 0)
                {
                    BaseField[] keyFields = this.RowsetReader.Rowset.Fields;
                    if (keyFields == null || keyFields.Length != this.FilterBySegmentStartBookmark.KeyValue.Count)
                    {
                        throw new SchemaException(MessageStrings.VirtualPrimaryKeyUndefined, this.RowsetReader.Rowset.Entity.Name, this.RowsetReader.Rowset.Entity.GetType());
                    }

                    foreach (BaseField fd in keyFields)
                    {
                        sort.AddColumn(fd.Name, false);
                    }
                }
                else
                {
                    if (sort.Count != this.FilterBySegmentStartBookmark.KeyValue.Count)
                    {
                        throw new SchemaException(MessageStrings.VirtualInvalidSortFields, this.RowsetReader.Rowset.Entity.Name, this.RowsetReader.Rowset.Entity.GetType());
                    }

                    foreach (SortColumn fi1 in sort)
                    {
                        if (fi1.FieldIndex == -1)
                        {
                            throw new SchemaException(MessageStrings.VirtualInvalidSortFields, this.RowsetReader.Rowset.Entity.Name, this.RowsetReader.Rowset.Entity.GetType());
                        }
                    }
                }
                for (int i = 0; i < this.FilterByBookmarkNVC; i++)
                {
                    SortColumn fi = sort[i];
                    TableViewField fd = this.RowsetReader.Rowset.Columns[fi.FieldIndex].SchemaField as TableViewField;
                    ReaderField queryField = fd == null ? null : GetQueryField(fd);
                    if (queryField == null)
                    {
                        throw new SchemaException(MessageStrings.VirtualPrimaryKeyUndefined, this.RowsetReader.Rowset.Entity.Name, this.RowsetReader.Rowset.Entity.GetType());
                    }
                    object keyVal = this.FilterBySegmentStartBookmark.KeyValue[i];
                    bool isNull = DefaultValues.IsEmptyValue(keyVal);
                    bool isDescending = true;
                    // Every key value except the last becomes an equality test, or IS NULL for an
                    // empty value. isDescending stays true for these, so the nullable OR branch
                    // below is never added to them.
                    if (i != this.FilterByBookmarkNVC - 1)
                    {
                        this.whereText += this.whereText != "" ? " AND (" : "(";
                        this.whereText += (queryField.Alias + (isNull ? " IS NULL " : " = "));
                    }
                    else
                    {
                        //--- last condition
                        isDescending = fi.Descending;
                        bool excludeBookmark = true;
                        // When fetching forward with the full key, the bookmark row itself is
                        // read (>= or <=), so the part after the bookmark starts at it. In every
                        // other case the comparison is strict.
                        if (this.FetchLimit > 0)
                        {
                            // forward
                            isDescending = !fi.Descending;
                            // Only a forward fetch that uses the whole key includes the bookmark
                            // row itself. Example: key (A, B), two values 3 and 7 and a forward
                            // limit give "(a.A = p0) AND (a.B >= p1)", where p0 and p1 follow any
                            // parent placeholders.
                            if (this.FilterByBookmarkNVC == this.FilterBySegmentStartBookmark.KeyValue.Count)
                            {
                                // this is key - we have unique condition - the bookmark row itself is read
                                excludeBookmark = false;
                            }
                        }

                        // When the bookmark value is NULL, the bookmark row is read, and the range goes
                        // upward, no condition is added. This step adds no closing parenthesis.
                        if (isNull && !excludeBookmark)
                        {
                            if (isDescending)
                            {
                                continue;
                            }
                        }

                        // When the bookmark value is NULL, the bookmark row is excluded, and the
                        // range goes downward, the code treats the result as empty. The query is
                        // still generated, but it is never executed.
                        if (isNull)
                        {
                            if (excludeBookmark && !isDescending)
                            {
                                isEmptyResult = true;
                                break;
                            }
                        }

                        this.whereText += this.whereText != "" ? " AND (" : "(";
                        this.whereText += queryField.Alias;

                        // With an empty bookmark value, an upward range asks for non-null values,
                        // and a downward range that includes the bookmark asks for NULL.
                        if (isNull)
                        {
                            if (isDescending)
                            {
                                this.whereText += " IS NOT NULL ";
                            }
                            else
                            {
                                this.whereText += " IS NULL ";
                            }
                        }
                        else
                        {
                            // Here isDescending true means the comparison goes upward (> or >=),
                            // and false means downward (< or <=). It equals the sort column's
                            // direction, inverted for a forward fetch.
                            if (isDescending)
                            {
                                this.whereText += (excludeBookmark ? " > " : " >= ");
                            }
                            else
                            {
                                this.whereText += (excludeBookmark ? " < " : " <= ");
                            }
                        }
                    }

                    if (!isNull)
                    {
                        // Only non-empty key values use a placeholder and advance paramCount.
                        // OpenReader skips empty values in the same way, so indexes stay aligned.
                        this.whereText += " " + this.RowsetReader.Connection.GetSqlParamName(paramCount, "Param" + paramCount.ToString());
                        paramCount++;

                        // For a downward comparison on a nullable column, rows holding NULL are
                        // also included.
                        if (!isDescending && queryField.EntityField.AllowDbNull)
                        {
                            this.whereText += (" OR " + queryField.Alias + " IS NULL");
                        }
                    }
                    this.whereText += ")";
                }
            }

            if (this.RowsetReader.Connection.SqlInfo.Syntax != SqlSyntaxEnum.SQL2)
            {
                // Here each table after the first adds its join condition to WHERE, in the form
                // that can carry Oracle outer-join markers.
                for (int i = 1; i < this.TableGenerators.Count; i++)
                {
                    AliasedEntity joinedTable = GetTableAt(i);
                    string expression = GenerateRelationExpression(joinedTable, true);

                    if (expression == "")
                    {
                        throw new DbAccessException(MessageStrings.NoJoinConditionInRelation + joinedTable.SimpleRelation.Name);
                    }
                    expression = "(" + expression + ")";

                    if (this.whereText != "")
                    {
                        this.whereText += " AND ";
                    }
                    this.whereText += expression;
                }
            }

            foreach (FilterCondition filterItem in this.TableFilters)
            {
                // Only non-custom filters of this table view are translated; one without text
                // (only a fill sort) is bound and adds nothing to WHERE. Resolved is marked even
                // when the filter turns out to be unusable.
                if (filterItem.IsCustom || filterItem.TableView != this.RowsetReader.TableView) continue;
                filterItem.isResolved = true;
                //--- check filter usage validity
                bool isInFilter = true;
                string exprr = filterItem.ConditionText;
                string s1 = "";
                //--- isText - point within text
                bool isText = false;
                // The filter text is copied into s1 with every "[name]" outside quotes replaced.
                // Quoted text is copied as is, and a doubled quote inside it is copied as both
                // characters. If any bracket cannot be resolved, the whole filter is dropped and
                // stays unbound.
                for (int i = 0; isInFilter && i < exprr.Length; i++)
                {
                    char c = exprr[i];
                    char c1 = i == exprr.Length - 1 ? '\0' : exprr[i + 1];
                    if (c == '\'')
                    {
                        if (c1 == '\'')
                        { // a single quote inside the filter as a part of text
                            s1 += c;
                            i++; // ignore next quote
                        }
                        else
                        {
                            //--- toggle text mode
                            isText = !isText;
                        }
                        s1 += c;
                        continue;
                    }
                    if (isText)
                    {
                        s1 += c;
                        continue;
                    }
                    if (c != '[')
                    {
                        s1 += c;
                        continue;
                    }
                    int startNP = SortParser.SkipSpaces(exprr, i + 1);
                    bool found = false;
                    foreach (TableViewField fd in this.RowsetReader.TableView.Fields)
                    {
                        // Names match without regard to case, and spaces are allowed inside the
                        // brackets. The first view field whose name is followed by "]" wins, and
                        // it maps to the first table generator that has a query field for it.
                        // Example: "[City] = 'O''Hare'" becomes "(c.City = 'O''Hare')" when that
                        // table's alias is c.
                        if (exprr.Length - startNP >= fd.Name.Length && String.Compare(fd.Name, exprr.Substring(startNP, fd.Name.Length), true) == 0)
                        {
                            int te = SortParser.SkipSpaces(exprr, startNP + fd.Name.Length);
                            if (te < exprr.Length && exprr[te] == ']')
                            {
                                for (int tgn = 0; tgn < this.TableGenerators.Count; tgn++)
                                {
                                    AliasedEntity candidate = GetTableAt(tgn);
                                    ReaderField queryField = FindViewField(fd, candidate.DiagEntity);
                                    if (queryField != null)
                                    {
                                        if (queryField.DbName == "")
                                        {
                                            throw new DbAccessException(MessageStrings.DbTablePropertyEmpty + queryField.EntityField.Name);
                                        }
                                        s1 += queryField.Alias;
                                        found = true;
                                        // The loop's i++ then moves past the closing bracket.
                                        i = te; // skip 'namePartEnd' characters
                                        break;
                                    }
                                }

                                if (found)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (!found)
                    {
                        isInFilter = false;
                        break;
                    }
                }

                // user-defined SQL passed
                if (isInFilter)
                {
                    // isBound is set even when s1 is empty, so a filter with no text still counts
                    // as bound.
                    filterItem.isBound = true;
                    if (s1 != "")
                    {
                        if (this.whereText != "")
                        {
                            this.whereText += " AND ";
                        }
                        this.whereText += ("(" + s1 + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Generates the join condition between a table and its parent table
        /// </summary>
        private string GenerateRelationExpression(AliasedEntity tableGenerator, bool inWhereClause)
        {
            string expression = "";
            // Pairs each parent field's alias with the child field's alias, joined with AND. A
            // join field missing from either table throws.
            for (int i = 0; i < tableGenerator.JoinConditions.Count; i++)
            {
                if (i != 0)
                {
                    expression += " AND ";
                }
                ReaderField parentField = FindField(tableGenerator.JoinConditions[i].ParentField, tableGenerator.ParentNode.DiagEntity);
                ReaderField childField = FindField(tableGenerator.JoinConditions[i].ChildField, tableGenerator.DiagEntity);
                if (parentField == null || childField == null)
                {
                    throw new DbAccessException(MessageStrings.InvalidJoinParentChildFields + tableGenerator.SimpleRelation.Name);
                }
                expression = expression + parentField.Alias + " = " + childField.Alias;
                // The Oracle "(+)" marker is added only in the WHERE form, and only for outer
                // many-to-one relations. Example: "p.ID = c.ParentID (+)".
                if (inWhereClause && tableGenerator.ViewRelation.OuterJoinInManyToOne && tableGenerator.ViewRelation.Cardinality == RelationCardinalityEnum.ManyToOne && this.RowsetReader.Connection.SqlInfo.Syntax == SqlSyntaxEnum.Oracle)
                {
                    expression += " (+)";
                }
            }
            return expression;
        }

        /// <summary>
        /// Escapes table aliases and makes them unique
        /// </summary>
        private void FinalizeRelationAliases()
        {
            // The first pass quotes each alias and throws on an empty one. The second pass makes
            // every alias unique against all earlier ones, comparing without regard to case.
            for (int i = 0; i < this.TableGenerators.Count; i++)
            {
                AliasedEntity tableGenerator = GetTableAt(i);
                string alias = tableGenerator.Alias;
                if (alias == "")
                {
                    throw new DbAccessException(MessageStrings.TableViewNameAndAliasEmpty + tableGenerator.Name);
                }
                GenerateEscapeString(ref alias);
                tableGenerator.Alias = alias;
            }
            for (int i = 0; i < this.TableGenerators.Count; i++)
            {
                AliasedEntity tableGenerator = GetTableAt(i);
                string alias = tableGenerator.Alias;
                // On a clash the base alias gets _1, _2 and so on, and the check restarts until no
                // earlier alias matches. Example: Orders, orders and ORDERS become Orders,
                // orders_1 and ORDERS_2, since ORDERS_1 clashes with orders_1.
                int suffix = 1;
                bool conflict = true;
                while (conflict)
                {
                    conflict = false;
                    for (int j = 0; j < i; j++)
                    {
                        AliasedEntity other = GetTableAt(j);
                        if (string.Compare(tableGenerator.Alias, other.Alias, true) == 0)
                        {
                            // Quoted aliases have their marks stripped before the suffix is added,
                            // so "Orders" becomes "Orders_1". Both the working copy and the alias
                            // assigned to the table are quoted again.
                            bool quoted = alias.Length > 2 && alias[0] == SqlNameQuotationMarkLeft[0];
                            if (quoted)
                            {
                                alias = alias.Substring(1, alias.Length - 2);
                            }
                            tableGenerator.Alias = alias + "_" + suffix.ToString();
                            if (quoted)
                            {
                                tableGenerator.Alias = SqlNameQuotationMarkLeft + tableGenerator.Alias + SqlNameQuotationMarkRight;
                                alias = SqlNameQuotationMarkLeft + alias + SqlNameQuotationMarkRight;
                            }
                            suffix++;
                            conflict = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add SqlNameQuotationMark if needed 
        /// </summary>
        /// <param name="s"></param>
        private void GenerateEscapeString(ref string s)
        {
            QuoteIfNeeded(ref s, SqlNameQuotationMarkLeft, SqlNameQuotationMarkRight, this.RowsetReader.Connection.SqlInfo.AlwaysEscapeNames);
        }

        internal static void QuoteIfNeeded(ref string s, string leftMark, string rightMark, bool alwaysEscapeNames)
        {
            // A name that already contains the left mark, or that contains a dot, is returned
            // unchanged. Otherwise it is quoted when escaping is forced, when its first character
            // cannot start a name, or when any character is not a name character. Example: "Order
            // Details" is quoted because of the space.
            if (s.IndexOf(leftMark) != -1 || s.IndexOf('.') != -1) return;
            bool allValidChars = !alwaysEscapeNames;
            for (int i = 0; allValidChars && i < s.Length; i++)
            {
                if ((i == 0 && !SortParser.IsNameStartChar(s[0])) || !SortParser.IsNameChar(s[i]))
                {
                    allValidChars = false;
                }
            }
            if (!allValidChars)
            {
                s = leftMark + s + rightMark;
            }
        }

        private string SqlNameQuotationMarkLeft
        {
            get { return this.RowsetReader.Connection.SqlInfo.LeftNameQuotationMark; }
        }

        private string SqlNameQuotationMarkRight
        {
            get { return this.RowsetReader.Connection.SqlInfo.RightNameQuotationMark; }
        }

        internal string ColumnList
        {
            get { return selectList; }
        }

        internal string FromClause
        {
            get { return fromList; }
        }

        internal string WhereClause
        {
            get { return whereText; }
        }

        internal string OrderByClause
        {
            get { return orderText; }
        }
        #endregion
    }

    #endregion

    #region SelectExecutor class

    /// <summary>
    /// Generates the SELECT command for a table view and reads its rows.
    /// </summary>
    internal class SelectExecutor : SelectBuilder
    {
        /// <summary>
        /// When the command is a data adapter's shared SelectCommand, it belongs to that adapter.
        /// ownsCommand is true only for a clone this reader created.
        /// </summary>
        private IDbCommand command;
        private IDataReader reader;
        /// <summary>
        /// The number of parameters the command already had before any generated ones. OpenReader
        /// trims the command back to this count before adding the parent and bookmark values again.
        /// </summary>
        private int baseParamCount;
        private bool isPrepared;
        /// <summary>
        /// OpenReader reads the first row itself, so the first ReadRow returns that row instead of
        /// reading again.
        /// </summary>
        private bool hasFirstRow;
        private bool ownsCommand;

        internal SelectExecutor(RowsetFetcher rowsetReader, DataReader parent, FilterConditions filter, VirtualFetchInfo virtInfo, int segmentSize, int depth) : base(rowsetReader, parent, filter, virtInfo, segmentSize, depth)
        {
        }

        /// <summary>
        /// Prepares the command used to fetch the rows
        /// </summary>
        internal override void GenerateSql()
        {
            DbTable dbTable = this.RowsetReader.TableView.Table as DbTable;
            IDbCommand adapterCommand = null;
            if (dbTable != null && dbTable.DataAdapter != null)
            {
                adapterCommand = dbTable.DataAdapter.SelectCommand;
            }
            C1SchemaDef schemaDef = this.RowsetReader.DiagramSession.SchemaDef;
            // The table's own command text counts as custom SQL, and so does an adapter command.
            // Either one, or a missing connection, starts the before-event with Skip, and the
            // event may change the status, the command and the text.
            CommandTypeEnum commandType = dbTable == null ? CommandTypeEnum.Text : dbTable.SelectCommandType;
            this.sqlText = dbTable == null ? "" : dbTable.SelectCommandText;
            Connection connection = this.RowsetReader.Connection;
            if (connection != null && adapterCommand == null)
            {
                command = connection.CreateCommand(commandType, this.sqlText, false);
            }
            object eventCommand = command;
            DataSetEventStatusEnum status = DataSetEventStatusEnum.Continue;
            if (this.sqlText != "" || connection == null || adapterCommand != null)
            {
                status = DataSetEventStatusEnum.Skip;
            }
            if (schemaDef != null)
            {
                status = schemaDef.OnBeforeGenerateSql(this.RowsetReader.TableView, this.TableFilters, status, ref eventCommand, ref this.sqlText);
            }
            // Skip means nothing is generated, and a command the event supplied is used as is.
            // Otherwise a connection is required and the full SELECT is built.
            if (status == DataSetEventStatusEnum.Skip)
            {
                isGenerated = false;
                if (eventCommand != null)
                {
                    command = (IDbCommand)eventCommand;
                }
            }
            else
            {
                if (connection == null)
                {
                    throw new DbAccessException(MessageStrings.DatabaseConnectFailedTableView + this.RowsetReader.TableView.Name, (Connection)null, this.RowsetReader.TableView);
                }
                base.GenerateSql();
            }
            string generatedText = this.sqlText;
            if (schemaDef != null)
            {
                schemaDef.OnAfterGenerateSql(this.RowsetReader.TableView, this.TableFilters, status, ref eventCommand, ref this.sqlText, ColumnList, FromClause, WhereClause, OrderByClause);
            }
            if (eventCommand != (object)command)
            {
                command = (IDbCommand)eventCommand;
            }
            // The text is written into the command when it was generated, when the command has no
            // text, or when the after-event changed the text. Otherwise an adapter command is
            // used: a clone when it can be cloned, attached here to the reader's connection and
            // transaction, or else the shared command itself, which OpenReader attaches for each
            // run.
            if (command != null && (status != DataSetEventStatusEnum.Skip || command.CommandText == "" || this.sqlText != generatedText))
            {
                command.CommandText = this.sqlText;
            }
            else if (adapterCommand != null)
            {
                ownsCommand = false;
                if (adapterCommand is ICloneable)
                {
                    command = ((ICloneable)adapterCommand).Clone() as IDbCommand;
                    if (command != null)
                    {
                        command.Connection = this.RowsetReader.Connection.DbConnection;
                        command.Transaction = this.RowsetReader.Connection.DbTransaction;
                        ownsCommand = true;
                    }
                }
                else
                {
                    command = adapterCommand;
                }
            }
            baseParamCount = command == null ? 0 : command.Parameters.Count;
        }

        /// <summary>
        /// Executes the command and positions on the first row
        /// </summary>
        internal override bool OpenReader()
        {
            // A previous reader is closed first, so OpenReader can run again for a new parent row.
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
            if (isEmptyResult)
            {
                return false;
            }
            DbTable dbTable = this.RowsetReader.TableView.Table as DbTable;
            IDbCommand adapterCommand = null;
            if (dbTable != null && dbTable.DataAdapter != null)
            {
                adapterCommand = dbTable.DataAdapter.SelectCommand;
            }
            bool attached = false;
            // A shared adapter command is locked for the whole attach, execute and detach
            // sequence. Another reader using the same command cannot change its connection,
            // transaction or parameters meanwhile.
            if (adapterCommand != null && !ownsCommand)
            {
                Monitor.Enter(adapterCommand);
            }
            try
            {
                if (adapterCommand != null && !ownsCommand && command != null && this.RowsetReader.Connection != null)
                {
                    command.Connection = this.RowsetReader.Connection.DbConnection;
                    command.Transaction = this.RowsetReader.Connection.DbTransaction;
                    attached = true;
                }
                C1SchemaDef schemaDef = this.RowsetReader.DiagramSession.SchemaDef;
                this.FetchStatus = this.RowsetReader.Connection != null ? DataSetEventStatusEnum.Continue : DataSetEventStatusEnum.Skip;
                if (schemaDef != null)
                {
                    // The event may return Skip and hand back its own reader through the ref
                    // argument. That reader is then read instead of executing the command.
                    this.FetchStatus = schemaDef.RaiseBeforeExecuteReader(this.RowsetReader.DiagramSession, this.RowsetReader.TableView.Diagram.Name, this.RowsetReader.TableView, this.TableFilters, this.FetchStatus, command, this.sqlText, ref reader);
                }
                if (this.FetchStatus != DataSetEventStatusEnum.Skip)
                {
                    if (command == null)
                    {
                        isEmptyResult = true;
                        return false;
                    }
                    // Generated parameters from the previous run are removed. Parameters that came
                    // with the command are kept ahead of the new ones.
                    while (command.Parameters.Count > baseParamCount)
                    {
                        command.Parameters.RemoveAt(command.Parameters.Count - 1);
                    }
                    AliasedEntity tableGenerator = GetTableAt(0);
                    int paramIndex = 0;
                    if (this.ParentReader != null && tableGenerator.ParentNode != null)
                    {
                        // Parent join values are added first, then the non-empty bookmark key
                        // values, which is the order in which GenerateSqlWhere numbered its
                        // placeholders. Each parameter takes its position in the collection as its
                        // index.
                        for (; paramIndex < tableGenerator.JoinConditions.Count; paramIndex++)
                        {
                            ReaderField parentField = this.ParentReader.FindField(tableGenerator.JoinConditions[paramIndex].ParentField, tableGenerator.ParentNode.DiagEntity);
                            if (parentField == null)
                            {
                                throw new DbAccessException(MessageStrings.InvalidJoinField + tableGenerator.JoinConditions[paramIndex].ParentField.Name);
                            }
                            IDbDataParameter parameter = command.CreateParameter();
                            parameter.ParameterName = this.RowsetReader.Connection.GetFullParamName(command.Parameters.Count, "Param" + (paramIndex + baseParamCount).ToString());
                            parameter.Value = parentField.Value;
                            command.Parameters.Add(parameter);
                        }
                    }
                    if (this.FilterByBookmarkNVC != 0)
                    {
                        for (int i = 0; i < this.FilterByBookmarkNVC; i++)
                        {
                            object keyValue = this.FilterBySegmentStartBookmark.KeyValue[i];
                            if (!DefaultValues.IsEmptyValue(keyValue))
                            {
                                IDbDataParameter parameter = command.CreateParameter();
                                parameter.ParameterName = this.RowsetReader.Connection.GetFullParamName(command.Parameters.Count, "Param" + (paramIndex + baseParamCount).ToString());
                                paramIndex++;
                                parameter.Value = keyValue;
                                command.Parameters.Add(parameter);
                            }
                        }
                    }
                    isPrepared = true;
                    reader = command.ExecuteReader();
                }
            }
            finally
            {
                if (adapterCommand != null && !ownsCommand)
                {
                    // The shared command is detached again before the lock is released, so it
                    // never keeps this reader's connection or transaction.
                    if (attached && command != null)
                    {
                        command.Transaction = null;
                        command.Connection = null;
                    }
                    Monitor.Exit(adapterCommand);
                }
            }
            hasFirstRow = reader != null && reader.Read();
            return hasFirstRow;
        }

        internal override bool ReadRow(bool first)
        {
            if (isEmptyResult)
            {
                return false;
            }
            if (first && hasFirstRow)
            {
                return true;
            }
            if (reader == null)
            {
                return false;
            }
            return reader.Read();
        }

        internal override void Close()
        {
            C1SchemaDef schemaDef = this.RowsetReader.DiagramSession.SchemaDef;
            if (schemaDef != null)
            {
                // The after-event receives the reader before it is closed.
                schemaDef.RaiseAfterExecuteReader(this.RowsetReader.DiagramSession, this.RowsetReader.TableView.Diagram.Name, this.RowsetReader.TableView, this.TableFilters, this.FetchStatus, command, this.sqlText, reader);
            }
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
            if (command != null)
            {
                // The shared adapter SelectCommand is not disposed.
                DbTable dbTable = this.RowsetReader.TableView.Table as DbTable;
                // The data adapter's own SelectCommand is never disposed here. Clones and
                // connection-created commands are.
                bool shared = !ownsCommand && dbTable != null && dbTable.DataAdapter != null && command == dbTable.DataAdapter.SelectCommand;
                if (!shared)
                {
                    command.Dispose();
                }
                command = null;
            }
            isPrepared = false;
        }

        internal override object GetFieldValue(ReaderField field)
        {
            int ordinal = field.Ordinal;
            // A field outside the generated list is looked up by name in the reader, which covers
            // custom command text. If the lookup throws, the field reads as DBNull.
            if (ordinal == -1)
            {
                try
                {
                    ordinal = reader.GetOrdinal(field.DbName);
                }
                catch
                {
                }
            }
            if (ordinal == -1)
            {
                return Convert.DBNull;
            }
            return reader[ordinal];
        }

        internal override int FieldCount
        {
            get
            {
                // Returns 0 until a reader is open.
                if (reader != null)
                {
                    return reader.FieldCount;
                }
                return 0;
            }
        }

        internal override object this[int index]
        {
            get { return reader[index]; }
        }
    }

    #endregion
}
