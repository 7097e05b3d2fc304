/*
 * Evaluates row-level data expressions that can name columns of the rowset, columns of related
 * rowsets through Child and Parent qualifiers, and aggregates such as Sum or Count. DataExpression
 * parses the text into terms and rewrites every qualified or aggregated reference to a bracketed
 * placeholder. It computes the result through a one-row System.Data.DataTable whose last column
 * carries the expression. RowExpressionEvaluator sets the order: Prepare parses, one
 * AggregateTermResolver per term finds the column and sets the term's type, BuildTable creates the
 * columns, and each Compute fills every term's Value before Evaluate reads the result. The
 * ExpressionTerm objects are shared between the parser's list and the resolvers, which is how
 * computed values reach the table.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace App.Data
{
    #region PositionRestoreAction

    /// <summary>
    /// Delays a call to UpdateRowFromBinding on the component until the action reaches its Complete
    /// phase, and keeps the arguments that call needs.
    /// </summary>
    internal class PositionRestoreAction : ActionItem
    {
        private BaseDataSourceComponent component;
        private bool reportError;
        private bool restorePosition;
        private CurrencyManager currencyManager;
        private int oldRowNo;

        /// <summary>
        /// The base item is bound to the component's DataTable.Rowset and its CurrentSession, so
        /// the component must already have a table with a rowset when the action is built.
        /// </summary>
        internal PositionRestoreAction(BaseDataSourceComponent dataSourceComp, bool reportError, bool restorePosition, CurrencyManager currencyManager, int oldRowNo, ActionPhase phase)
            : base(dataSourceComp.DataTable.Rowset.CurrentSession, dataSourceComp.DataTable.Rowset, phase)
        {
            this.component = dataSourceComp;
            this.reportError = reportError;
            this.restorePosition = restorePosition;
            this.currencyManager = currencyManager;
            this.oldRowNo = oldRowNo;
        }


        /// <summary>
        /// Returns null, so this action spawns no dependent items for related rowsets or rows.
        /// </summary>
        internal override ActionItem CreateItem(BaseRowset rowset, RowProxy updatedRow, int index, ActionPhase phase)
        {
            return null;
        }


        /// <summary>
        /// In the Complete phase the stored call replaces the base behaviour entirely; every other
        /// phase falls through to ActionItem.Apply.
        /// </summary>
        internal override void Apply()
        {
            if (this.Phase == ActionPhase.Complete)
            {
                this.component.UpdateRowFromBinding(this.reportError, this.restorePosition, this.currencyManager, this.oldRowNo);
                return;
            }
            base.Apply();
        }
    }
    #endregion

    #region ExpressionEvaluatorBase
    /// <summary>
    /// Holds what every evaluator shares: the result type, the culture and case rules used during
    /// evaluation, the latest-version switch, and the terms found by Prepare.
    /// RowExpressionEvaluator runs Prepare, then BuildTable, then Evaluate.
    /// </summary>
    internal abstract class ExpressionEvaluatorBase
    {
        protected Type ValueType;
        protected bool IsCaseSensitive;
        protected CultureInfo Culture;
        /// <summary>
        /// Read by AggregateTermResolver.EvaluateRow: when set, plain terms take the value written
        /// by a pending field action instead of the stored value.
        /// </summary>
        protected bool LatestVersionFlag;

        internal abstract void Prepare();
        internal abstract void BuildTable();
        internal abstract object Evaluate();
        internal abstract string Text { get; }

        /// <summary>
        /// Filled by Prepare; the same ExpressionTerm objects are wrapped by resolvers, which write
        /// each term's Value before Evaluate reads it.
        /// </summary>
        protected NamedItemCollection TermList = new NamedItemCollection();

        internal ExpressionEvaluatorBase(Type type)
        {
            this.ValueType = type;
        }

        internal NamedItemCollection Terms
        {
            get { return this.TermList; }
        }

        /// <summary>
        /// Write-only, like CaseSensitive below; RowExpressionEvaluator.Compute copies the rowset's
        /// settings into both before every evaluation.
        /// </summary>
        internal CultureInfo Locale
        {
            set { this.Culture = value; }
        }


        internal bool CaseSensitive
        {
            set { this.IsCaseSensitive = value; }
        }

        internal bool UseLatestVersion
        {
            get { return this.LatestVersionFlag; }
            set { this.LatestVersionFlag = value; }
        }
    }
    #endregion

    #region DataExpression
    /// <summary>
    /// Evaluates with a System.Data.DataTable: every term becomes a column, the expression text
    /// goes on one more computed column, and a single row holds the current term values.
    /// </summary>
    internal class DataExpression : ExpressionEvaluatorBase
    {
        /// <summary>
        /// BuildTable adds this column after every term column, so it is always the last column and
        /// Evaluate reads it by position.
        /// </summary>
        internal const string ResultColumnName = "_C1Data_Result";
        private string expression;
        private System.Data.DataTable calculationTable;
        /// <summary>
        /// Set only after BuildTable finishes without an exception; Evaluate uses it to build the
        /// table on first use.
        /// </summary>
        private bool expressionTableCreated;

        internal DataExpression(string expression, Type type)
            : base(type)
        {
            // The text is trimmed once here; ParseExpression later rewrites this field in place,
            // so Text returns the rewritten form.
            this.expression = expression.Trim();
        }

        internal override void Prepare()
        {
            ParseExpression();
        }

        /// <summary>
        /// Clears rows and columns and rebuilds the calculation table on each call, so a second
        /// call gives a fresh layout for the current term list.
        /// </summary>
        internal override void BuildTable()
        {
            if (this.calculationTable == null)
            {
                this.calculationTable = new System.Data.DataTable();
            }
            this.calculationTable.Rows.Clear();
            this.calculationTable.Columns.Clear();

            string columnName;
            foreach (ExpressionColumnTerm term in this.TermList)
            {
                columnName = term.Name;
                // Strips the brackets from a bracketed plain reference such as [Unit Price] so the
                // column is named Unit Price, the name the DataTable resolves [Unit Price] to.
                // Rewritten terms such as Sum(Child.Amount) carry no brackets in their name and
                // are referenced in the text as [Sum(Child.Amount)]. Names of two characters or
                // fewer, such as [], are kept as they are.
                if (columnName.Length > 2 && columnName[0] == '[' && columnName[columnName.Length - 1] == ']')
                {
                    columnName = columnName.Substring(1, columnName.Length - 2);
                }
                // When the list holds a name already added, the term reuses that column's ordinal
                // instead of adding a second column with the same name, which DataColumnCollection
                // would reject.
                term.Ordinal = this.calculationTable.Columns.IndexOf(columnName);
                if (term.Ordinal == -1)
                {
                    // The column type is the term's ColumnType, set by AggregateTermResolver, so
                    // terms must be resolved before this runs.
                    term.Ordinal = this.calculationTable.Columns.Add(columnName, term.ColumnType).Ordinal;
                }
            }

            this.calculationTable.Columns.Add(ResultColumnName, this.ValueType);
            // The DataTable parses the text; its parse error is reported as this library's own.
            try
            {
                this.calculationTable.Columns[this.calculationTable.Columns.Count - 1].Expression = this.expression;
            }
            catch (System.Data.InvalidExpressionException ex)
            {
                throw new ExpressionException(ex.Message);
            }
            // The single row that Evaluate fills; reading its result column makes the DataTable
            // compute the expression from the term columns.
            this.calculationTable.Rows.Add(this.calculationTable.NewRow());
            // An empty expression after trimming is rejected with EmptyExpression, and
            // expressionTableCreated stays false.
            if (this.expression == "")
            {
                throw new ExpressionException(MessageStrings.EmptyExpression);
            }
            this.expressionTableCreated = true;
        }

        #region Create Expression Table
        /// <summary>
        /// Builds the table on first use, writes each term's current Value into the one row and
        /// returns the result column, which the DataTable computes from those values; the result
        /// can be DBNull.Value, which ComputeBool reads as false.
        /// </summary>
        internal override object Evaluate()
        {
            if (!(this.expressionTableCreated))
            {
                Prepare();
                BuildTable();
            }

            // Reapplied on every call because Compute sets Locale and CaseSensitive before each
            // evaluation; they govern string comparison inside the expression.
            this.calculationTable.Locale = this.Culture;
            this.calculationTable.CaseSensitive = this.IsCaseSensitive;

            // BeginEdit and EndEdit group all term writes into one edit of the row before the
            // result is read.
            this.calculationTable.Rows[0].BeginEdit();
            foreach (ExpressionColumnTerm term in this.TermList)
            {
                this.calculationTable.Rows[0][term.Ordinal] = term.Value;
            }
            this.calculationTable.Rows[0].EndEdit();
            return this.calculationTable.Rows[0][this.calculationTable.Columns.Count - 1];
        }

        /// <summary>
        /// Maps an aggregation code to the keyword recognised in expression text; any other code
        /// gives an empty string, which IsAggregationName treats as no match.
        /// </summary>
        internal static string AggregateName(DataTypeCode aggregation)
        {
            switch (aggregation)
            {
                case DataTypeCode.Sum:
                    return "Sum";
                case DataTypeCode.Avg:
                    return "Avg";
                case DataTypeCode.Min:
                    return "Min";
                case DataTypeCode.Max:
                    return "Max";
                case DataTypeCode.Count:
                    return "Count";
                case DataTypeCode.StDev:
                    return "StDev";
                case DataTypeCode.Var:
                    return "Var";
                case DataTypeCode.Current:
                    return "Current";
                case DataTypeCode.BeforeChange:
                    return "BeforeChange";
                case DataTypeCode.Original:
                    return "Original";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Scans the text once, left to right, skipping quoted constants, and turns each identifier
        /// or bracketed name into a term. A term may start with an aggregate keyword and '(', then
        /// a chain of Child or Parent qualifiers, each with an optional relation name in
        /// parentheses and a dot, then a field name. Example: in Sum(Child.Amount) &gt; 10,
        /// IsAggregationName moves i past '(' to 4, the Child loop gives childDepth 1 with relation
        /// name "", and if the field name read ends at the ')' at 16, expEnd becomes 17, the term
        /// is named Sum(Child.Amount) and the text becomes [Sum(Child.Amount)] &gt; 10.
        /// </summary>
        private void ParseExpression()
        {
            // Upper-case copy used to match CHILD and PARENT case-insensitively; it is recomputed
            // whenever the text is rewritten so its indexes stay aligned with the text.
            string expressionUpper = this.expression.ToUpper();
            string childStr = "CHILD";
            string parentStr = "PARENT";
            bool inConstant = false;

            for (int i = 0; i < this.expression.Length; i++)
            {
                char c = this.expression[i];
                char d = (i == (this.expression.Length - 1)) ? '\0' : this.expression[i + 1];
                // A doubled quote is an escaped quote inside a constant, or an empty constant
                // outside one; both characters are skipped and the constant state does not change.
                if (c == '\'')
                {
                    if (d == '\'')
                    {
                        i++;
                    }
                    else
                        inConstant = !inConstant;
                }
                else if (!(inConstant))
                {
                    if (SortParser.IsIdentChar(c) || (c == '['))
                    {
                        int expStart = i;
                        // Returns an aggregation only when its keyword is followed by '(' and then
                        // moves i past that parenthesis; otherwise i stays where it was.
                        DataTypeCode aggregator = this.IsAggregationName(ref i);

                        if (aggregator != DataTypeCode.None)
                        {
                            i = SortParser.SkipSpacesAndTabs(this.expression, i);
                        }

                        // exitIndex is where parsing restarts when a Child or Parent chain turns
                        // out to be malformed.
                        int exitIndex = i;
                        int childDepth = 0;
                        int parentDepth = 0;
                        string[] relationNames = null;

                        // Pass 0 looks for Child qualifiers and pass 1 for Parent; the first pass
                        // that finds any depth ends the search, so a term carries child depth or
                        // parent depth but never both.
                        for (int e = 0; e < 2; e++)
                        {
                            string depthString = (e == 0) ? childStr : parentStr;
                            int curDepth = 0;

                            // Each iteration consumes one qualifier: the keyword, an optional
                            // (RelationName) and the following dot; Child.Child.Amount gives depth
                            // 2.
                            while (i < this.expression.Length && (i + depthString.Length <= expressionUpper.Length) &&
                                expressionUpper.Substring(i, depthString.Length) == depthString)
                            {
                                int preDepthIndex = i;
                                i += depthString.Length;
                                i = SortParser.SkipSpacesAndTabs(this.expression, i);

                                string currentRelationName = "";

                                if (this.expression[i] == '(')
                                {
                                    i++;
                                    i = SortParser.SkipSpacesAndTabs(this.expression, i);
                                    currentRelationName = SortParser.GetFieldName(this.expression, ref i);
                                    i = SortParser.SkipSpacesAndTabs(this.expression, i);
                                    // A missing ')' or an empty relation name abandons the whole
                                    // chain: i returns to this qualifier's start and the depth is
                                    // reset to 0, so the text is then read as a plain field name
                                    // from exitIndex.
                                    if ((this.expression[i] != ')') || (currentRelationName == ""))
                                    {
                                        i = preDepthIndex;
                                        curDepth = 0;
                                        break;
                                    }
                                    i++;
                                    i = SortParser.SkipSpacesAndTabs(this.expression, i);
                                }
                                curDepth++;

                                // relationNames grows by one entry per level; entry k holds the
                                // relation name for level k, or an empty string when none was
                                // given.
                                string[] depthNames = new string[curDepth];

                                if (relationNames != null && curDepth > 1)
                                    Array.Copy(relationNames, depthNames, curDepth - 1);

                                depthNames[curDepth - 1] = currentRelationName;
                                relationNames = depthNames;

                                // next dot
                                if (this.expression[i] != '.')
                                {
                                    i = preDepthIndex;
                                    curDepth = 0;
                                    break;
                                }
                                i++;
                                i = SortParser.SkipSpacesAndTabs(this.expression, i);
                            }

                            if (curDepth != 0)
                            {
                                if (e == 0)
                                {
                                    childDepth = curDepth;
                                    break;
                                }
                                else
                                {
                                    parentDepth = curDepth;
                                    break;
                                }
                            }
                            else
                                i = exitIndex;
                        }

                        // The field name is read after any qualifiers; for an aggregate the next
                        // non-blank character must then be ')' or the candidate is dropped.
                        string fieldName = SortParser.GetFieldName(this.expression, ref i);
                        int expEnd = i;

                        if (aggregator != DataTypeCode.None)
                        {
                            i = SortParser.SkipSpacesAndTabs(this.expression, i);

                            if (this.expression[i] != ')')
                            {
                                // Without a closing parenthesis nothing is recorded and scanning
                                // resumes after i.
                                continue;
                            }

                            expEnd = i + 1;
                        }

                        if (fieldName == "")
                        {
                            continue;
                        }

                        // Operator and function keywords such as AND or LEN are left for the
                        // DataTable to handle, unless qualified: Parent.Like still becomes a term.
                        if (this.IsReservedName(fieldName) && childDepth == 0 && parentDepth == 0)
                        {
                            continue;
                        }

                        // The term name is the exact source text of the reference, for example
                        // Price or Sum(Child.Amount).
                        string expressionName = expression.Substring(expStart, expEnd - expStart);
                        ExpressionTerm expVariable = new ExpressionColumnTerm(this, expressionName, fieldName, null, childDepth, parentDepth, relationNames, aggregator);
                        this.TermList.AddItem(expVariable);

                        // replace variable expression with variable name
                        if (childDepth != 0 || parentDepth != 0 || aggregator != DataTypeCode.None)
                        {
                            // Only qualified or aggregated references are rewritten, because the
                            // DataTable expression cannot evaluate them itself; plain names stay
                            // and match term columns directly. i is set to the end of the inserted
                            // placeholder, so scanning continues after it rather than inside it.
                            string newExpression = "[" + expVariable.Name + "]";
                            this.expression = this.expression.Substring(0, expStart) + newExpression + this.expression.Substring(expEnd, (this.expression.Length - expEnd));
                            expressionUpper = this.expression.ToUpper();
                            i = expStart + newExpression.Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries each code from Sum to Original in turn against the text at index,
        /// case-insensitively, and takes the first keyword that matches as a prefix. The match
        /// counts only when, after optional blanks, the next character is '('; index is then moved
        /// past it and its trailing blanks. Summary(x) gives None: Sum matches, but the next
        /// character is m.
        /// </summary>
        private DataTypeCode IsAggregationName(ref int index)
        {
            DataTypeCode ag = DataTypeCode.None;
            int knownNameLen = 0;
            for (int i = (int)DataTypeCode.Sum; i < (int)DataTypeCode.Original + 1; i++)
            {
                string knownName = DataExpression.AggregateName((DataTypeCode)i).ToUpper();
                if (index + knownName.Length <= this.expression.Length)
                {
                    string testName = this.expression.Substring(index, knownName.Length).ToUpper();
                    if (testName == knownName && knownName != "")
                    {
                        ag = (DataTypeCode)i;
                        knownNameLen = knownName.Length;
                        break;
                    }
                }
            }

            if (ag == DataTypeCode.None)
            {
                return DataTypeCode.None;
            }

            int newIndex = index + knownNameLen;
            // A keyword at the very end of the text cannot be followed by '(', so it is not an
            // aggregate.
            if (newIndex >= this.expression.Length)
            {
                return DataTypeCode.None;
            }

            newIndex = SortParser.SkipSpacesAndTabs(this.expression, newIndex);
            if (this.expression[newIndex] == '(')
            {
                newIndex++;
                index = SortParser.SkipSpacesAndTabs(this.expression, newIndex);
                return ag;
            }

            return DataTypeCode.None;
        }
        #endregion

        /// <summary>
        /// Compares the upper-cased name with each entry of reservedNames.
        /// </summary>
        private bool IsReservedName(string fieldName)
        {
            string fieldNameUpper = fieldName.ToUpper();

            for (int r = 0; r < DataExpression.reservedNames.Length; r++)
            {
                if (fieldNameUpper == DataExpression.reservedNames[r])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text after rewriting by ParseExpression, with placeholders in brackets.
        /// </summary>
        internal override string Text
        {
            get { return this.expression; }
        }

        /// <summary>
        /// Upper-case keywords of the DataTable expression language that are not taken as column
        /// references when unqualified.
        /// </summary>
        private static string[] reservedNames = { "IN", "LIKE", "AND", "OR", "NOT", "CONVERT", "LEN", "ISNULL", "IIF", 
                                                    "SUBSTRING", "IS", "NULL", "TRUE", "FALSE" };
    }
    #endregion

    /// <summary>
    /// One reference found in the expression: its source text as Name, the field it reads, the
    /// qualifier depths with a relation name per level, the aggregation, and the type and value
    /// filled in later by resolution and evaluation.
    /// </summary>
    internal class ExpressionTerm
    {
        protected ExpressionEvaluatorBase ExpressionOwner;
        protected string TermName;
        protected string TermFieldName;
        protected System.Type TermType;
        protected int TermChildDepth;
        protected int TermParentDepth;
        protected string[] TermRelations;
        protected DataTypeCode TermAggregation;
        protected object TermValue;

        internal ExpressionTerm(ExpressionEvaluatorBase ownerExpression, string name, string fieldName, System.Type type, int childDepth, int parentDepth, string[] relationNames, DataTypeCode aggregation)
        {
            this.ExpressionOwner = ownerExpression;
            this.TermName = name;
            this.TermFieldName = fieldName;
            this.TermType = type;
            this.TermChildDepth = childDepth;
            this.TermParentDepth = parentDepth;
            // The term keeps its own array, so later changes to the caller's array do not reach
            // it; RelationNames stays null when no array was given.
            if (relationNames != null)
            {
                this.TermRelations = new string[relationNames.Length];
                Array.Copy(relationNames, this.TermRelations, relationNames.Length);
            }
            this.TermAggregation = aggregation;
        }

        internal ExpressionEvaluatorBase Owner
        {
            get { return this.ExpressionOwner; }
        }

        internal string Name
        {
            get { return this.TermName; }
        }

        internal string FieldName
        {
            get { return this.TermFieldName; }
        }

        /// <summary>
        /// Null until AggregateTermResolver sets it; BuildTable uses it as the column type.
        /// </summary>
        internal System.Type ColumnType
        {
            get { return this.TermType; }
            set { this.TermType = value; }
        }

        internal int ChildDepth
        {
            get { return this.TermChildDepth; }
        }

        internal int ParentDepth
        {
            get { return this.TermParentDepth; }
        }

        internal string[] RelationNames
        {
            get { return this.TermRelations; }
        }

        internal DataTypeCode Aggregation
        {
            get { return this.TermAggregation; }
        }

        /// <summary>
        /// Written by the resolver for each row or aggregate and read by DataExpression.Evaluate.
        /// </summary>
        internal object Value
        {
            get
            {
                return this.TermValue;
            }
            set
            {
                this.TermValue = value;
            }
        }
    }


    #region ExpressionColumnTerm
    /// <summary>
    /// Adds the ordinal of the term's column in the calculation table, which BuildTable assigns.
    /// </summary>
    internal class ExpressionColumnTerm : ExpressionTerm
    {
        protected int ResultOrdinal;

        internal ExpressionColumnTerm(DataExpression owner, string name, string fieldName, System.Type type, int childDepth, int parentDepth, string[] relationNames, DataTypeCode aggregation)
            : base(owner, name, fieldName, type, childDepth, parentDepth, relationNames, aggregation)
        {
        }

        internal int Ordinal
        {
            get { return this.ResultOrdinal; }
            set { this.ResultOrdinal = value; }
        }
    }
    #endregion

    #region RowExpressionEvaluator
    /// <summary>
    /// Evaluates one expression against rows of one rowset, holding one resolver per term, each
    /// bound to the term object the expression holds.
    /// </summary>
    internal class RowExpressionEvaluator
    {
        protected ExpressionEvaluatorBase ExpressionSource;
        protected BaseRowset SourceRowset;
        /// <summary>
        /// Resolve runs once; Compute and ComputeWithParent call it on first use.
        /// </summary>
        private bool resolved;
        protected ExpressionTermCollection TermCollection = new ExpressionTermCollection();

        internal RowExpressionEvaluator(ExpressionEvaluatorBase expression, BaseRowset rowset)
        {
            this.ExpressionSource = expression;
            this.SourceRowset = rowset;
        }

        /// <summary>
        /// Order matters: Prepare produces the terms, each resolver locates its column and sets the
        /// term's ColumnType, and only then does BuildTable create typed columns. A term whose
        /// column cannot be found stops resolution with an ExpressionException naming the term, and
        /// resolved stays false.
        /// </summary>
        internal void Resolve()
        {
            this.ExpressionSource.Prepare();
            AggregateTermResolver resolver;
            foreach (ExpressionTerm term in this.ExpressionSource.Terms)
            {
                resolver = new AggregateTermResolver(term, this.SourceRowset);
                if (!resolver.IsResolved)
                {
                    throw new ExpressionException(MessageStrings.InvalidVariablePrefix + resolver.TermName, this.SourceRowset.Table);
                }
                this.TermCollection.AddTerm(resolver);
            }
            this.ExpressionSource.BuildTable();
            this.resolved = true;
        }

        /// <summary>
        /// Fills every term's Value for rowIndex, then asks the expression for the result; culture
        /// and case sensitivity are taken from the rowset on each call.
        /// </summary>
        internal object Compute(int rowIndex)
        {
            if (!this.resolved)
            {
                Resolve();
            }
            this.ExpressionSource.Locale = this.SourceRowset.Culture;
            this.ExpressionSource.CaseSensitive = this.SourceRowset.CaseSensitive;
            foreach (ExpressionTermBase term in this.TermCollection)
            {
                term.EvaluateRow(rowIndex);
            }
            return this.ExpressionSource.Evaluate();
        }

        /// <summary>
        /// DBNull is read as false; any other result must be a Boolean, or the cast throws
        /// InvalidCastException.
        /// </summary>
        internal bool ComputeBool(int rowIndex)
        {
            object result = Compute(rowIndex);
            if (result == DBNull.Value)
            {
                return false;
            }
            return (bool)result;
        }

        /// <summary>
        /// Evaluates each term with row index -1, so every term aggregates over all rows of its
        /// rowset, and rows are kept only where the given evaluator's ComputeBool is true when it
        /// targets the field's rowset. Unlike Compute, it does not copy culture or case settings
        /// from the rowset.
        /// </summary>
        internal object ComputeWithParent(RowExpressionEvaluator parent)
        {
            if (!this.resolved)
            {
                Resolve();
            }
            foreach (ExpressionTermBase term in this.TermCollection)
            {
                term.EvaluateWith(parent);
            }
            return this.ExpressionSource.Evaluate();
        }

        internal ExpressionTermCollection Terms
        {
            get { return this.TermCollection; }
        }

        internal BaseRowset Rowset
        {
            get { return this.SourceRowset; }
        }

        internal string Text
        {
            get { return this.ExpressionSource.Text; }
        }
    }
    #endregion

    #region ExpressionTermCollection
    /// <summary>
    /// Typed list of resolvers; term names compare case-insensitively.
    /// </summary>
    internal class ExpressionTermCollection : CollectionBase
    {
        internal ExpressionTermBase this[int index]
        {
            get
            {
                return (ExpressionTermBase)base.List[index];
            }
            set
            {
                base.List[index] = value;
            }
        }

        /// <summary>
        /// The name must exist: IndexOfTerm returns -1 otherwise, and List[-1] throws
        /// ArgumentOutOfRangeException; SetTermByName has the same precondition.
        /// </summary>
        internal ExpressionTermBase GetTermByName(string termName)
        {
            return (ExpressionTermBase)base.List[this.IndexOfTerm(termName)];
        }

        internal void SetTermByName(string termName, ExpressionTermBase term)
        {
            base.List[this.IndexOfTerm(termName)] = term;
        }

        /// <summary>
        /// Linear, case-insensitive search that returns the first match.
        /// </summary>
        internal int IndexOfTerm(string termName)
        {
            for (int i = 0; i < base.Count; i++)
            {
                if (string.Compare(this[i].TermName, termName, true) == 0)
                    return i;
            }
            return -1;
        }

        internal void AddTerm(ExpressionTermBase term)
        {
            base.List.Add(term);
        }
    }
    #endregion

    #region ExpressionTermBase
    /// <summary>
    /// Binds a term to the rowset the expression runs on (Rowset) and the rowset its field lives in
    /// (CurrentRowset); a subclass constructor moves CurrentRowset along the term's relations.
    /// </summary>
    internal abstract class ExpressionTermBase
    {
        protected ExpressionTerm Term;
        protected BaseRowset Rowset;
        protected BaseRowset CurrentRowset;
        /// <summary>
        /// Set by the subclass constructor when the field was found; Resolve rejects a term left
        /// unresolved.
        /// </summary>
        protected bool resolved;

        internal abstract void EvaluateRow(int rowIndex);
        internal abstract void EvaluateWith(RowExpressionEvaluator filter);

        internal ExpressionTermBase(ExpressionTerm expVar, BaseRowset rowset)
        {
            this.Term = expVar;
            this.Rowset = rowset;
            this.CurrentRowset = rowset;
        }

        internal bool IsResolved
        {
            get { return this.resolved; }
        }

        internal string TermName
        {
            get { return this.Term.Name; }
        }
    }
    #endregion

    #region AggregateTermResolver

    /// <summary>
    /// Finds the field a term refers to and computes the term's value per row: directly, through
    /// parent relations, or as an aggregate over related rows.
    /// </summary>
    internal class AggregateTermResolver : ExpressionTermBase
    {
        protected BaseField ResolvedField;

        internal AggregateTermResolver(ExpressionTerm expVar, BaseRowset rowset)
            : base(expVar, rowset)
        {
            this.resolved = false;

            // Walks Parent qualifiers with FindRelatedRowset and Child qualifiers with
            // FindParentRowset, taking relation names in order; a null rowset at any step stops
            // the walk and leaves the term unresolved.
            int parentDepth = this.Term.ParentDepth;
            int childDepth = this.Term.ChildDepth;
            for (int i = 0; this.CurrentRowset != null && i < parentDepth; i++)
            {
                this.CurrentRowset = this.CurrentRowset.FindRelatedRowset(this.RelationNameAt(i));
            }
            for (int i = 0; this.CurrentRowset != null && i < childDepth; i++)
            {
                this.CurrentRowset = this.CurrentRowset.FindParentRowset(this.RelationNameAt(i));
            }
            if (this.CurrentRowset != null && this.CurrentRowset.Columns.IndexOfName(this.Term.FieldName) != -1)
            {
                this.ResolvedField = this.CurrentRowset.Columns[this.Term.FieldName];
                // The term's type comes from Operand.GetResultType for the aggregation and the
                // field's data type, and becomes the column type in BuildTable.
                this.Term.ColumnType = Operand.GetResultType(this.Term.Aggregation, this.ResolvedField.DataType);
                this.resolved = true;
            }
        }

        /// <summary>
        /// Three cases by qualifier: Parent terms follow the row through each relation and read
        /// that row's current value, Child terms aggregate over the related rows, and plain terms
        /// read the row itself according to the aggregation.
        /// </summary>
        internal override void EvaluateRow(int rowIndex)
        {
            if (this.Term.ParentDepth != 0)
            {
                BaseRowset scopeRowset = this.Rowset;
                int rowNo = rowIndex;
                // rowNo is mapped level by level with ResolveRowIndex, and the rowset then moves
                // to the related one; -1 is checked only after the walk and raises
                // InvalidParentRow with the field name.
                for (int i = 0; scopeRowset != null && i < this.Term.ParentDepth; i++)
                {
                    string relationName = this.RelationNameAt(i);
                    rowNo = scopeRowset.ResolveRowIndex(relationName, rowNo);
                    scopeRowset = scopeRowset.FindRelatedRowset(relationName);
                }

                if (rowNo == -1)
                {
                    throw new ExpressionException(MessageStrings.InvalidParentRow + ": " + this.ResolvedField.Name, this.CurrentRowset.Table);
                }

                this.Term.Value = this.ResolvedField.GetCurrentValue(rowNo);
                return;
            }

            if (this.Term.ChildDepth != 0)
            {
                Operand result = new Operand(null, this.Term.ColumnType);
                this.ComputeAggregate(rowIndex, result, null);
                this.Term.Value = result.Value;
                return;
            }

            // Current and Original read that row version and give DBNull when the row lacks it.
            switch (this.Term.Aggregation)
            {
                case DataTypeCode.Current:
                    if (!(this.ResolvedField.HasVersion(rowIndex, DataRowVersionEnum.Current)))
                    {
                        this.Term.Value = DBNull.Value;
                    }
                    else
                    {
                        this.Term.Value = this.ResolvedField.GetValueAt(rowIndex, true, DataRowVersionEnum.Current, true, true);
                    }
                    break;

                case DataTypeCode.Original:
                    if (!(this.ResolvedField.HasVersion(rowIndex, DataRowVersionEnum.Original)))
                    {
                        this.Term.Value = DBNull.Value;
                    }
                    else
                    {
                        this.Term.Value = this.ResolvedField.GetValueAt(rowIndex, true, DataRowVersionEnum.Original, false, true);
                    }
                    break;

                case DataTypeCode.BeforeChange:
                default:
                    bool found = false;
                    this.Term.Value = DBNull.Value;
                    // For BeforeChange, or when the owner asks for the latest version, pending
                    // FieldValueActions on the same target field are searched from the current
                    // queue back through PreviousQueue. The loop does not stop at a match, so the
                    // last match reached decides the value: its Original for BeforeChange, its
                    // WriteValue otherwise.
                    if (this.Term.Aggregation == DataTypeCode.BeforeChange || this.Term.Owner.UseLatestVersion)
                    {
                        ActionContext context = this.CurrentRowset.CurrentSession.GetActionContext();
                        if (context != null)
                        {
                            for (ActionQueue queue = context.CurrentQueue; queue != null; queue = queue.PreviousQueue)
                            {
                                FieldValueAction action = queue.Current.RootItem as FieldValueAction;
                                if (action != null && action.FieldSpec.TargetField == this.ResolvedField.TargetField)
                                {
                                    if (this.Term.Aggregation == DataTypeCode.BeforeChange)
                                    {
                                        this.Term.Value = action.Original;
                                    }
                                    else
                                    {
                                        this.Term.Value = action.WriteValue;
                                    }
                                    found = true;
                                }
                            }
                        }
                    }

                    // With no matching action, or with no action context, the stored current value
                    // is used.
                    if (!found)
                    {
                        this.Term.Value = this.ResolvedField.GetCurrentValue(rowIndex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Aggregates over every row of the rowset (index -1), restricted by the given filter.
        /// </summary>
        internal override void EvaluateWith(RowExpressionEvaluator filter)
        {
            Operand result = new Operand(null, this.Term.ColumnType);
            this.ComputeAggregate(-1, result, filter);
            this.Term.Value = result.Value;
        }

        /// <summary>
        /// Returns the relation name for a level; a level written without a name in parentheses
        /// holds an empty string.
        /// </summary>
        private string RelationNameAt(int index)
        {
            if (index <= this.Term.RelationNames.Length)
            {
                return this.Term.RelationNames[index];
            }
            return "";
        }

        /// <summary>
        /// Runs up to three passes over the same rows: a Count pass for Avg, StDev and Var, a Sum
        /// pass for StDev and Var, and a pass for the term's own aggregation. Example: over Amount
        /// values 2, 4 and null, an Avg term's Count pass calls Increment for 2 and 4 only, the Avg
        /// pass adds 2 and 4, and Divide then receives that count.
        /// </summary>
        private void ComputeAggregate(int rowIndex, Operand result, RowExpressionEvaluator filter)
        {
            Operand count = null;
            Operand sum = null;
            DataTypeCode aggregation = this.Term.Aggregation;

            if (aggregation == DataTypeCode.Avg || aggregation == DataTypeCode.StDev || aggregation == DataTypeCode.Var)
            {
                count = new Operand(null, typeof(long));
                this.AccumulateRows(0, this.Rowset, rowIndex, count, DataTypeCode.Count, filter);
            }
            if (aggregation == DataTypeCode.StDev || aggregation == DataTypeCode.Var)
            {
                sum = new Operand(null, this.Term.ColumnType);
                this.AccumulateRows(0, this.Rowset, rowIndex, sum, DataTypeCode.Sum, filter);
            }

            this.Accumulate(0, this.Rowset, rowIndex, result, filter);

            // Avg skips the division when no value was added, so the result stays DBNull.
            if (aggregation == DataTypeCode.Avg && result.Value != DBNull.Value)
            {
                result.Divide(count);
            }
            // Count and Sum over no values give 0 rather than DBNull.
            if (aggregation == DataTypeCode.Count || aggregation == DataTypeCode.Sum)
            {
                if (result.Value == DBNull.Value)
                {
                    result.AssignFrom(new Operand(0));
                }
            }
            // For Var and StDev, UpdateVariance combines the accumulated squares with the count
            // and sum; StDev then takes the square root of that result.
            if (aggregation == DataTypeCode.StDev || aggregation == DataTypeCode.Var)
            {
                result.UpdateVariance(count, sum);
            }
            if (aggregation == DataTypeCode.StDev)
            {
                result.SquareRoot();
            }
        }

        private void Accumulate(int level, BaseRowset rowset, int rowIndex, Operand result, RowExpressionEvaluator filter)
        {
            this.AccumulateRows(level, rowset, rowIndex, result, this.Term.Aggregation, filter);
        }

        /// <summary>
        /// Recursive walk: with rowIndex -1 it visits every row of the rowset at level 0; while
        /// level is below ChildDepth it descends one relation into the related rows; at level
        /// ChildDepth it folds the field value of that row into result.
        /// </summary>
        private void AccumulateRows(int level, BaseRowset rowset, int rowIndex, Operand result, DataTypeCode aggregation, RowExpressionEvaluator filter)
        {
            if (rowIndex == -1)
            {
                // An all-rows aggregate cannot be combined with a Child qualifier; the term's own
                // rowset is the one iterated.
                if (this.Term.ChildDepth != 0)
                {
                    throw new ExpressionException(MessageStrings.ChildQualifierInAggregate + this.Term.Name, this.Rowset.Table);
                }
                int count = this.Rowset.Rows.Count;
                if (count == 0)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    // ChildDepth was checked to be 0, so level 0 equals it and each call lands in
                    // the leaf branch.
                    this.AccumulateRows(0, this.Rowset, i, result, aggregation, filter);
                }
            }
            else if (level != this.Term.ChildDepth)
            {
                string relationName = this.RelationNameAt(level);
                // Rows at the next level come from ResolveRowIndexes for this row and relation;
                // null means there are none and nothing is added.
                BaseRowset childRowset = rowset.FindParentRowset(relationName);
                int[] childRows = rowset.ResolveRowIndexes(relationName, rowIndex);
                for (int i = 0; childRows != null && i < childRows.Length; i++)
                {
                    this.AccumulateRows(level + 1, childRowset, childRows[i], result, aggregation, filter);
                }
            }
            else
            {
                // The filter applies only when it runs over the rowset that holds the field; rows
                // for which it computes false are left out.
                if (filter != null && filter.Rowset == this.ResolvedField.Rowset && !filter.ComputeBool(rowIndex))
                {
                    return;
                }

                object value = this.ResolvedField.GetCurrentValue(rowIndex);
                // Nulls are skipped for every aggregate except None and a Count term. Count
                // therefore counts null rows too, while the count used for Avg, StDev and Var
                // skips them.
                if ((value == null || value == DBNull.Value) &&
                    aggregation != DataTypeCode.None && (aggregation != DataTypeCode.Count || this.Term.Aggregation != DataTypeCode.Count))
                {
                    return;
                }

                Operand operand = new Operand(value);
                switch (aggregation)
                {
                    // None keeps the last value visited, overwriting earlier ones.
                    case DataTypeCode.None:
                        result.AssignFrom(operand);
                        break;

                    case DataTypeCode.Sum:
                    case DataTypeCode.Avg:
                        result.Add(operand);
                        break;

                    // Min and Max take the first non-null value as is, then replace it when
                    // CompareTo2 reports the new value as smaller for Min or larger for Max.
                    case DataTypeCode.Min:
                    case DataTypeCode.Max:
                        if (result.Value == DBNull.Value)
                        {
                            result.AssignFrom(operand);
                            break;
                        }
                        int comparison = result.CompareTo2(operand);
                        if ((comparison > 0 && aggregation == DataTypeCode.Min) || (comparison < 0 && aggregation == DataTypeCode.Max))
                        {
                            result.AssignFrom(operand);
                        }
                        break;

                    case DataTypeCode.Count:
                        result.Increment();
                        break;

                    // StDev and Var collect squares here; their count and sum come from the
                    // separate passes in ComputeAggregate.
                    case DataTypeCode.StDev:
                    case DataTypeCode.Var:
                        result.AccumulateSquare(operand);
                        break;
                }
            }
        }

        internal BaseField ColumnField
        {
            get { return this.ResolvedField; }
        }
    }
    #endregion
}
