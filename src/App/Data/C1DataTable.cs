using System;
using System.Xml.Serialization;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.Data.Common;

namespace App.Data
{
	/// <summary>
	///		Represents one table of in-memory data.
	/// </summary>
	public class C1DataTable : IListSource
	{
		private BaseRowset		_rowset;	// Every data table is based upon a rowset
		private C1DataRowCollection		_rows;
		private DataFieldCollection		_columns;
		private	BaseLogic		_logic;
		private System.Collections.ArrayList		_dataSources	= new ArrayList();
		private System.Data.PropertyCollection		_extendedProperties	= new PropertyCollection();
		private System.Globalization.CultureInfo		_locale;
		private bool		_caseSensitive;

		internal C1DataTable(BaseRowset intRowset)
		{
			this._rowset = intRowset;
			this._rows = new C1DataRowCollection(intRowset);
			this._columns = new DataFieldCollection(intRowset);
		}
			
		/// <summary>
		///		Always False, DataTable does not contain a collection of tables.
		/// </summary>
		public bool ContainsListCollection
		{
			get {return false;}
		}

		/// <summary>
		///		Returns the list of rows of the data table.
		/// </summary>
		/// <returns>
		///		The list of rows of the data table.
		/// </returns>
		public IList GetList()
		{
			return this._rowset.Rows;
		}

		/// <summary>
		///		Adds a new row to the data table.
		/// </summary>
		/// <returns>
		///		The new C1DataRow added to the C1DataTable.
		/// </returns>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.AddNew", "Adds a new row to the data table.")]
		public C1DataRow AddNew()
		{
			RowProxy		localDataRow;
			localDataRow = this._rowset.CreateRecordEditor();

			return localDataRow.UserRow2;
		}

		/// <summary>
		///		Refreshes field values in all data table rows and notifies
		///		data bound controls that the rows have changed.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Refresh", "Refreshes field values in all data table rows and notifies data bound controls that the rows have changed.")]
		public void Refresh()
		{
			this._rowset.Synchronize();
		}

		/// <summary>
		///		Gets an array of C1DataRow objects that contain errors.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.GetErrors", "Gets an array of C1DataRow objects that contain errors.")]
		public C1DataRow[]		GetErrors()
		{
			ArrayList		coll;

			coll = this._rowset.ErrorRowsView;
			// ErrorRowsView may be null when no errors are tracked. That case returns an empty
			// array rather than null.
			if (coll == null)
				return new C1DataRow[0];
			C1DataRow[] localDataRows = new C1DataRow[coll.Count];
			for (int i = 0; i < coll.Count; i++)
				localDataRows[i] = ((RowProxy)coll[i]).UserRow2;
			
			return localDataRows;
		}

		/// <summary>
		///		Computes an aggregation expression on the rows that 
		///		satisfy a filter condition.
		/// </summary>
		/// <param name="expression">Sql expression to compute.</param>
		/// <param name="type">Which type of values will be returned.</param>
		/// <param name="filter">Filter expression.</param>
		/// <returns>Computed value.</returns>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Compute", "Computes an aggregation expression on the rows that satisfy a filter condition.")]
		public object		Compute(string expression, Type type, string filter)
		{
			DataExpression		parsedExpression;
			RowExpressionEvaluator		aggregationNode;
			DataExpression		parsedFilter;
			RowExpressionEvaluator		filterNode;
			object		value;

			parsedExpression = new DataExpression(expression, type);
			aggregationNode = new RowExpressionEvaluator(parsedExpression, this._rowset);
			aggregationNode.Resolve();

			filterNode = null;
			// A null or empty filter leaves filterNode null, so the aggregate is computed over all
			// rows.
			if (filter != null && filter != "")
			{
				parsedFilter = new DataExpression(filter, typeof(bool));
				filterNode = new RowExpressionEvaluator(parsedFilter, this._rowset);
				filterNode.Resolve();
			}

			value = aggregationNode.ComputeWithParent(filterNode);

			return value;
		}

		/// <summary>
		///		Commits all the changes made to this table since it was loaded or 
		///		since the last call to AcceptChanges.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.AcceptChanges", "Commits all the changes made to the table since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
		public void AcceptChanges()
		{
			// Accepting changes is only allowed on a SimpleRowset with no LinkRelation among its
			// value links. Any other case throws before any row is touched.
			if ( ! (this._rowset is SimpleRowset))
			{
				throw new InvalidDataOperationException(MessageStrings.AcceptChangesSimpleTablesOnly);
			}
			foreach (RowsetRelation rr in this._rowset.ValueLinkList)
			{
				if (rr is LinkRelation)
				{
					throw new InvalidDataOperationException(MessageStrings.AcceptChangesOneToManyNotAllowed);
				}
			}
			// Edits are accepted first, and only then is the schema component notified, so it sees
			// the table with its changes already committed.
			this._rowset.AcceptEdits(true);
			this.DataSet.SchemaDefComp.OnTableChangesAccepted(this.DataSet.DiagramSession, this.DataSet.DataSetDef, this);
		}

		/// <summary>
		///		Rolls back all changes made to this table since it was loaded or
		///		since the last call to AcceptChanges.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.RejectChanges", "Rolls back all changes made to the table since it was filled with data or the last time AcceptChanges or RejectChanges was called.")]
		public void RejectChanges()
		{
			// Uses the same rules as AcceptChanges: only a SimpleRowset with no LinkRelation value
			// links may reject its changes.
			if ( ! (this._rowset is SimpleRowset))
			{
				throw new InvalidDataOperationException(MessageStrings.RejectChangesSimpleTablesOnly);
			}
			foreach (RowsetRelation rr in this._rowset.ValueLinkList)
			{
				if (rr is LinkRelation)
				{
					throw new InvalidDataOperationException(MessageStrings.RejectChangesOneToManyNotAllowed);
				}
			}
			this._rowset.RejectEdits(true);
			this.DataSet.SchemaDefComp.OnTableChangesRejected(this.DataSet.DiagramSession, this.DataSet.DataSetDef, this);
		}

		internal	void AddSource(BaseDataTableSource source)
		{
			// A source is kept at most once, so NotifySourcesChanged raises RaiseAddNew once for
			// each distinct source.
			if (this._dataSources.IndexOf(source) == -1)
			{
				this._dataSources.Add(source);
			}
		}

		internal	void RemoveSource(BaseDataTableSource source)
		{
			if (this._dataSources.IndexOf(source) != -1)
			{
				this._dataSources.Remove(source);
			}
		}

		internal	void NotifySourcesChanged()
		{
			foreach (BaseDataTableSource	source in this._dataSources)
			{
				source.RaiseAddNew(this);
			}

			if (this._logic != null)
			{
				this._logic.OnTableSourcesChanged(this);
			}
		}

		/// <summary>
		///		Gets the data set this data table belongs to.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.DataSet", "Gets the data set this data table belongs to.")]
		public		C1DataSet		DataSet
		{
			get {return this._rowset.CurrentSession.DataSet;}
		}

		/// <summary>
		///		Gets a Table or TableView schema object representing the schema of this data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.SchemaTable", "Gets a Table or TableView schema object representing the schema of this data table.")]
		public		C1.Data.SchemaObjects.BaseTable		SchemaTable
		{
			get {return this._rowset.Entity;}
		}

		/// <summary>
		///		Gets the name of the data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Name", "Gets the name of the data table.")]
		public		string		Name
		{
			get {return this._rowset.Entity.Name;}
		}

		/// <summary>
		///		Gets the collection of rows belonging to this data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Rows", "Gets the collection of rows belonging to this data table.")]
		public		C1DataRowCollection		Rows
		{
			get {return this._rows;}
		}

		/// <summary>
		///		Returns the collection of fields in the data table.
		/// </summary>
		/// <value>A collection of fields (columns) in the data table.</value>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Fields", "Returns the collection of fields in the data table.")]
		public		DataFieldCollection		Fields
		{
			get {return this._columns;}
		}

		/// <summary>
		///		Gets a collection of custom user information associated with the data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.ExtendedProperties", "Gets a collection of custom user information associated with the data table.")]
		public		System.Data.PropertyCollection		ExtendedProperties
		{
			get {return this._extendedProperties;}
		}

		/// <summary>
		///		Determines the locale information used in string comparisons
		///		within the data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.Locale", "Determines the locale information used in string comparisons within the data table.")]
		public		System.Globalization.CultureInfo		Locale
		{
			get {return this._locale;}
			set {this._locale = value;}
		}

		/// <summary>
		///		Determines whether string comparisons within the data table are case-sensitive.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.CaseSensitive", "Determines whether string comparisons within the data table are case-sensitive.")]
		public		bool		CaseSensitive
		{
			get {return this._caseSensitive;}
			set {this._caseSensitive = value;}
		}

		/// <summary>
		///		Gets a value indicating whether there are errors in any of the rows of this data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.HasErrors", "Gets a value indicating whether there are errors in any of the rows of this data table.")]
		public		bool		HasErrors
		{
			get {return this._rowset.ErrorRowsView != null && this._rowset.ErrorRowsView.Count != 0;}
		}

		/// <summary>
		///		Gets an array of fields that function as primary key of this data table.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("C1DataTable.PrimaryKey", "Gets an array of fields that function as primary key of this data table.")]
		public		DataField[]		PrimaryKey
		{
			get
			{
				// The rowset's Fields are its key fields. A null field array gives an empty array.
				BaseField[]		localFields = this._rowset.Fields;
				if (localFields == null)
				{
					return new DataField[0];
				}
				DataField[]		pkColumns = new DataField[localFields.Length];
				for (int i = 0; i < localFields.Length; i++)
				{
					BaseField		localField = localFields[i];
					pkColumns[i] = localField.DataField;
				}

				return pkColumns;
			}
		}
			
		/// <summary>
		///		Gets System.Data.DataTable that is used as storage for this C1DataTable.
		///		For diagram-based rowsets it returns null.
		///		For command rowsets it returns the DataTable filled by the query.
		///		You can use this property for data source purposes only.
		///		Please do not modify the data in this table manually as it can damage your C1.Data.C1DataTable.
		/// </summary>
		public System.Data.DataTable		StorageDataTable
		{
			get
			{
				// Only tables whose entity is a SimpleTable expose their storage DataTable. For
				// any other entity this returns null.
				if ( ! (this._rowset.Entity is C1.Data.SchemaObjects.SimpleTable))
				{
					return null;
				}
				return this._rowset.Storage2;
			}
		}

		internal	BaseRowset		Rowset
		{
			get {return this._rowset;}
		}

		internal	BaseLogic Logic
		{
			get {return this._logic;}
			set {this._logic = value;}
		}

		internal	ArrayList		Sources
		{
			get {return this._dataSources;}
		}
	}

	internal abstract class BaseField
	{
		protected	BaseRowset		rowset;
		protected	C1.Data.SchemaObjects.Field		schemaField;
		protected	DataField		dataField;
		protected	string			name;
		protected	Type			dataType;
		protected	FieldCalculators		calculations;
		protected	ConstraintValidatorCollection		constraints;
		protected	int		ordinal = -1;
		/// Fields are possible sources for the objects calculated on the side of a rowset.
		protected	System.Collections.ArrayList		watchers = new System.Collections.ArrayList();

		internal BaseField(C1.Data.SchemaObjects.Field entityField)
		{
			this.schemaField = entityField;
			this.name = this.schemaField.Name;
			this.dataType = this.schemaField.Type;
			this.dataField = new DataField(this);
		}

		internal	abstract		bool HasVersion(int rowNo, DataRowVersionEnum version);
		internal	abstract		object GetValue(RowProxy localDataRow, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull);
		internal	abstract		object GetValueAt(int rowNoOrdinal, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull);
		internal	abstract		void Set(int rowNoOrdinal, object value, BaseRowset editingRowset, RowProxy editingSourceRow, BaseField editingSourceField, bool isNewValue);
		internal	abstract		void SetRawValue(RowProxy localDataRow, object newValue);
		internal	abstract		string	GetText(RowProxy localDataRow);

		internal	void EnsureUniqueName(BaseRowset ownerRowset, int fieldOrdinal)
		{
			this.rowset = ownerRowset;
			this.ordinal = fieldOrdinal;
			string		baseName = this.name;
			int		suffix = 1;
			// Repeats until no other column in the rowset has the same name, ignoring case. Each
			// retry appends the next suffix to the original base name, so the suffixes don't pile
			// up. For example, "Name" clashing twice becomes "Name_1" and then "Name_2".
			while (true)
			{
				string		upperName = this.name.ToUpper();
				bool		duplicateFound = false;
				foreach (BaseField other in ownerRowset.Columns)
				{
					if (other != this && upperName == other.Name.ToUpper())
					{
						// The candidate name is always built from baseName, not from the current
						// name. A second clash therefore gives "X_2", not "X_1_1".
						this.name = baseName + "_" + suffix.ToString();
						duplicateFound = true;
						break;
					}
				}
				if ( ! duplicateFound)
				{
					return;
				}
				suffix++;
			}
		}

		internal	void AddWatcher(IRowCalculation watcher)
		{
			if (this.watchers.IndexOf(watcher) < 0)
			{
				this.watchers.Add(watcher);
			}
		}

		internal	object GetCurrentValue(int rowNo)
		{
			return GetValueAt(rowNo, false, DataRowVersionEnum.Current, true, true);
		}

		internal	virtual		void InterestingRowNosChanged(int previouslyCachedRowNo)
		{
			foreach (IRowCalculation output in this.watchers)
			{
				output.InterestingRowNosChanged(previouslyCachedRowNo);
			}

			RaiseWatchers(previouslyCachedRowNo);
		}

		internal	string ReadText(RowProxy node)
		{
			this.rowset.CurrentSession.EnterRead();
			try
			{
				ArrayList		errors = node.ErrorList;
				// A row with no error list, a list shorter than this field's ordinal, or no entry
				// at this ordinal all give an empty string rather than null.
				if (errors == null || this.ordinal >= errors.Count || errors[this.ordinal] == null)
				{
					return "";
				}
				return errors[this.ordinal].ToString();
			}
			finally
			{
				this.rowset.CurrentSession.ExitRead();
			}
		}

		internal	void RaiseWatchers(int previouslyCachedRowNo)
		{
			foreach (IRowCalculation output in this.watchers)
			{
				// Watchers are asked in order, and the first one that handles the change stops the
				// rest from being notified.
				if (output.HandleRowChanged(previouslyCachedRowNo))
				{
					return;
				}
			}
		}

		internal	void InitializeRules()
		{
			if (this.schemaField.Calculations != null && this.schemaField.Calculations.Count != 0)
			{
				this.calculations = new FieldCalculators(this);
				foreach (FieldCalculationInfo calculationInfo in this.schemaField.Calculations)
				{
					this.calculations.AddCalculationInfo(calculationInfo);
				}

				this.calculations.RebuildCalculators();
			}

			if (this.schemaField.Constraints != null && this.schemaField.Constraints.Count != 0)
			{
				this.constraints = new ConstraintValidatorCollection(this.rowset, this, true);
				foreach (ConstraintInfo constraintInfo in this.schemaField.Constraints)
				{
					this.constraints.AddInfo(constraintInfo);
				}

				this.constraints.RebuildValidators();
			}
		}

		internal	void ApplyRules()
		{
			if (this.calculations != null)
			{
				this.calculations.RecalculateAll();
			}

			if (this.constraints != null)
			{
				this.constraints.PrepareAll();
			}
		}

		protected	void ValidateWrite(RowProxy localDataRow, object newValue)
		{
			if (DefaultValues.IsEmptyValue(newValue) && ! this.AllowsDbNull)
			{
				throw new InvalidDataOperationException(MessageStrings.FieldCannotBeNullOrEmpty, localDataRow.Rowset2.Table, this.DataField, localDataRow.UserRow2);
			}
			if (this.IsReadOnly)
			{
				throw new DisabledOperationException(localDataRow.Rowset2.Table, this.DataField, OperationEnum.Modify);
			}
			this.rowset.SyncSession();
		}

		internal	C1.Data.SchemaObjects.Field		SchemaField
		{
			get {return this.schemaField;}
		}

		internal	string			Name
		{
			get {return this.name;}
		}

		internal	Type		DataType
		{
			get {return this.dataType;}
		}

		internal	int		Ordinal
		{
			get {return this.ordinal;}
		}

		internal	BaseRowset		Rowset
		{
			get {return this.rowset;}
		}

		internal	virtual		BaseRowset		TargetRowset
		{
			get {return this.rowset;}
		}

		internal	virtual		BaseField		TargetField
		{
			get {return this;}
		}

		internal	bool		IsReadOnly
		{
			get {return this.schemaField.EffectiveReadOnly;}
		}

		internal	bool		IsReadOnlyUnlessNew
		{
			get {return this.schemaField.EffectiveReadOnlyUnlessNew;}
		}

		internal	bool		IsUpdateIgnored
		{
			get
			{
				C1.Data.SchemaObjects.DbTableField		localDbTableField = this.schemaField as C1.Data.SchemaObjects.DbTableField;
				return (localDbTableField == null || localDbTableField.UpdateIgnore);
			}
		}

		internal	bool		AllowsDbNull
		{
			get {return this.schemaField.EffectiveAllowDbNull;}
		}

		internal	bool		IsUnique
		{
			get {return this.schemaField.Unique;}
		}
			
		internal	DataField	DataField
		{
			get {return this.dataField;}
		}

		internal	C1DataTable	Table
		{
			get {return this.rowset.Table;}
		}

		internal	FieldCalculators		CalculationSet
		{
			get {return this.calculations;}
			set {this.calculations = value;}
		}

		internal	ConstraintValidatorCollection		ConstraintSet
		{
			get {return this.constraints;}
			set {this.constraints = value;}
		}

		internal	IList		Watchers
		{
			get {return this.watchers;}
		}

		internal	bool		ConvertsNullToEmpty
		{
			get
			{
				C1.Data.SchemaObjects.YesNoDefaultEnum localInherited = this.schemaField.ConvertNullToEmpty;
				switch (localInherited)
				{
					case C1.Data.SchemaObjects.YesNoDefaultEnum.Yes:
						return true;
					case C1.Data.SchemaObjects.YesNoDefaultEnum.No:
						return false;
					case C1.Data.SchemaObjects.YesNoDefaultEnum.Default:
						// Default falls back to the data set diagram's field defaults. With no
						// data set or no diagram, it is false.
						if (this.rowset.CurrentSession.DataSet == null 
							|| this.rowset.CurrentSession.DataSet.Diagram == null)
						{
							return false;
						}
						return ((C1.Data.SchemaObjects.DataSetDef)(this.rowset.CurrentSession.DataSet.Diagram)).FieldDefaults.ConvertNullToEmpty;
				}
					
				return false;
			}
		}
			
		internal	bool ConvertsEmptyToNull
		{
			get
			{
				C1.Data.SchemaObjects.YesNoDefaultEnum localInherited = this.schemaField.ConvertEmptyToNull;
				switch (localInherited)
				{
					case C1.Data.SchemaObjects.YesNoDefaultEnum.Yes:
						return true;
					case C1.Data.SchemaObjects.YesNoDefaultEnum.No:
						return false;
					case C1.Data.SchemaObjects.YesNoDefaultEnum.Default:
						if (this.rowset.CurrentSession.DataSet == null 
							|| this.rowset.CurrentSession.DataSet.Diagram == null)
						{
							return false;
						}
						return ((C1.Data.SchemaObjects.DataSetDef)(this.rowset.CurrentSession.DataSet.Diagram)).FieldDefaults.ConvertEmptyToNull;
				}
					
				return false;
			}
		}
	}

	internal class StorageField : BaseField
	{
		private int		_storageOrdinal;
		private System.Collections.ArrayList		_rowViews;

		internal StorageField(C1.Data.SchemaObjects.Field entityField, int storageOrdinal) : base(entityField)
		{
			this._storageOrdinal = storageOrdinal;
		}
			
		internal override		bool HasVersion(int rowNo, DataRowVersionEnum version)
		{
			RowProxy		localDataRow;
			localDataRow = (RowProxy)this.rowset.Rows[rowNo];

			return localDataRow.StorageRow.HasVersion(DataEnumMapper.ToDataRowVersion(version));
		}

		internal override		object GetValue(RowProxy localDataRow, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull)
		{
			this.rowset.CurrentSession.EnterRead();
			object		value;
			try
			{
				// The Original version is read as stored history, so reading it never raises
				// watchers.
				if (original && version == DataRowVersionEnum.Original)
				{
					validateConstraints = false;
				}
				
				if (validateConstraints)
				{
					this.RaiseWatchers(localDataRow.RowIndex2);
				}
				
				if (original)
				{
					value = localDataRow.StorageRow[this._storageOrdinal, DataEnumMapper.ToDataRowVersion(version)];
				}
				else
				{
					value = localDataRow.StorageRow[this._storageOrdinal];
				}
				
			}
			finally
			{
				this.rowset.CurrentSession.ExitRead();
			}
			// On a read, a null or DBNull string value becomes "" only when the caller asks for it
			// and the field converts null to empty. Non-string types always return the stored
			// null.
			if (value == null || value == System.Convert.DBNull)
			{
				if (this.dataType == typeof(string))
				{
					if (returnEmptyStringRatherThanNull && ConvertsNullToEmpty)
					{
						return "";
					}
				}
			}
			return value;
		}
		
		internal override		object GetValueAt(int rowNoOrdinal, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull)
		{
			return GetValue((RowProxy)this.rowset.Rows[rowNoOrdinal], original, version, validateConstraints, returnEmptyStringRatherThanNull);
		}

		internal override		void Set(int rowNoOrdinal, object value, BaseRowset editingRowset, RowProxy editingSourceRow, BaseField editingSourceField, bool isNewValue)
		{
			RowProxy		localDataRow;
			localDataRow = (RowProxy)this.rowset.Rows[rowNoOrdinal];
			// Skips the write when the new value equals the current one, so no edit is opened and
			// no ItemChanged is raised. A null value never matches, so null always goes on to be
			// written.
			if (value != null && value.Equals(localDataRow.StorageRow[this._storageOrdinal]))
			{
				return;
			}
			
			if (isNewValue)
			{
				ValidateWrite(localDataRow, value);
			}
			string s = value as string;
			// Both null and a zero-length string count as empty. They become DBNull only when the
			// field converts empty to null; otherwise they are stored as given.
			if (value == null || s != null && s.Length == 0)
			{
				if (this.ConvertsEmptyToNull)
				{
					value = System.Convert.DBNull;
				}
			}


			bool		wholeRowAlreadyEdited;

			// A Proposed version means an edit on the whole row is already open. In that case the
			// value is written into that edit, and no separate row edit is begun or ended here.
			wholeRowAlreadyEdited = localDataRow.StorageRow.HasVersion((DataRowVersion.Proposed));

			if ( ! wholeRowAlreadyEdited)
			{
				this.rowset.CurrentSession.BeginRowEdit(localDataRow.StorageRow);
				try
				{
					localDataRow.StorageRow[this._storageOrdinal] = value;
				}
				finally
				{
					this.rowset.CurrentSession.EndRowEdit();
				}

				if (this._rowViews != null)
				{
					foreach (EventSink ci in _rowViews)
					{
						ci.Refresh(true);
					}
				}				
			}
			else
			{
				localDataRow.StorageRow[this._storageOrdinal] = value;
			}

			if (isNewValue)
			{
				// Inside an open whole-row edit, the change is announced only when the session's
				// notification mode lacks SuppressInEditMode. Outside an edit, it is always
				// announced for a new value.
				if ( ! wholeRowAlreadyEdited || (this.rowset.CurrentSession.NotificationMode & ListChangedFlags.SuppressInEditMode) == 0)
					this.rowset.RaiseListChanged(ListChangedType.ItemChanged, rowNoOrdinal, DependencyState.Administrative, editingRowset, editingSourceRow, editingSourceField, null);
			}
		}

		internal override		void SetRawValue(RowProxy localDataRow, object newValue)
		{
			localDataRow.StorageRow[this._storageOrdinal] = newValue;
		}

		internal override		string	GetText(RowProxy localDataRow)
		{
			return ReadText(localDataRow);
		}

		internal	void AddRowView(EventSink output)
		{
			if (this._rowViews == null)
			{
				this._rowViews = new ArrayList();
			}
			if (this._rowViews.IndexOf(output) == -1)
			{
				this._rowViews.Add(output);
			}

			bool	anyRequiredOutputMissing = true;
			// Keeps rescanning after each removal, because removing an item while enumerating the
			// ArrayList would invalidate the enumerator. Row views whose parent row is locked are
			// dropped.
			while (anyRequiredOutputMissing)
			{
				anyRequiredOutputMissing = false;
				foreach (EventSink requiredOutput in this._rowViews)
				{
					if (requiredOutput.ParentRow != null && requiredOutput.ParentRow.IsLocked)
					{
						this._rowViews.Remove(requiredOutput);
						anyRequiredOutputMissing = true;
						break;
					}
				}
			}
		}


		internal	void RemoveRowView(EventSink output)
		{
			if (this._rowViews == null)
			{
				return;
			}

			int index = this._rowViews.IndexOf(output);
			if (index != -1)
			{
				this._rowViews.RemoveAt(index);
			}
		}

		internal	int		StorageOrdinal
		{
			get {return this._storageOrdinal;}
		}

		internal	System.Collections.ICollection		RowViews
		{
			get {return this._rowViews;}
		}
	}

	internal class RelatedField : BaseField
	{
		private	RowsetRelation		_rowsetReference;
		private	BaseField		_foreignField;

		internal RelatedField(C1.Data.SchemaObjects.Field entityField, RowsetRelation rowsetReference, int referencedFieldNo) : base(entityField)
		{
			_rowsetReference = rowsetReference;
			this._foreignField = this._rowsetReference.ReferencedRowset.Columns[referencedFieldNo];
		}

		internal	int		GetReferencedRowNo(int parentRowNo)
		{
			return this._rowsetReference.GetReferencedRowNo(parentRowNo);
		}

		internal	override	bool HasVersion(int rowNo, DataRowVersionEnum version)
		{
			int		referencedRowNo;
			referencedRowNo = this._rowsetReference.GetReferencedRowNo(rowNo);
			// A row with no referenced row (-1) has no version of any kind.
			if (referencedRowNo == -1)
			{
				return false;
			}
			return this._foreignField.HasVersion(referencedRowNo, version);
		}

		internal	override	object GetValue(RowProxy localDataRow, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull)
		{
			return GetValueAt(localDataRow.RowIndex2, original, version, validateConstraints, returnEmptyStringRatherThanNull);
		}

		internal	override	object GetValueAt(int rowNoOrdinal, bool original, DataRowVersionEnum version, bool validateConstraints, bool returnEmptyStringRatherThanNull)
		{
			// Starts as DBNull, so a row with no referenced row reads as DBNull, or as "" when
			// null-to-empty conversion applies.
			object		value = System.Convert.DBNull;
			this.rowset.CurrentSession.EnterRead();
			try
			{
				if (validateConstraints)
				{
					this.RaiseWatchers(rowNoOrdinal);
				}

				int		referencedRowNo;
				referencedRowNo = this._rowsetReference.GetReferencedRowNo(rowNoOrdinal);

				if (referencedRowNo != -1)
				{
					value = this._foreignField.GetValueAt(referencedRowNo, original, version, validateConstraints, returnEmptyStringRatherThanNull);
				}
			}
			finally
			{
				this.rowset.CurrentSession.ExitRead();
			}
			if (value == null || value == System.Convert.DBNull)
			{
				if (this.dataType == typeof(string))
				{
					if (returnEmptyStringRatherThanNull && ConvertsNullToEmpty)
					{
						return "";
					}
				}
			}
			return value;
		}

		internal	override		void Set(int rowNoOrdinal, object value, BaseRowset editingRowset, RowProxy editingSourceRow, BaseField editingSourceField, bool isNewValue)
		{
			RowProxy		localDataRow;
			localDataRow = (RowProxy)this.rowset.Rows[rowNoOrdinal];

			if (isNewValue)
			{
				ValidateWrite(localDataRow, value);
				// A new value is refused when the relation forbids modification, even if the field
				// itself passed ValidateWrite.
				if (this._rowsetReference.IsModifyDisabled)
				{
					throw new DisabledOperationException(this.Table, this.DataField, OperationEnum.Modify);
				}
			}

			int		referencedRowNo;
			referencedRowNo = this._rowsetReference.GetReferencedRowNo(rowNoOrdinal);

			// Writes through a relation need a target row. A missing reference throws instead of
			// creating one.
			if (referencedRowNo == -1)
			{
				throw new InvalidDataOperationException(MessageStrings.NoTargetRowForOperation, this.Rowset.Table, this.DataField, (C1DataRow)null);
			}
			string s = value as string;
			if (value == null || s != null && s.Length == 0)
			{
				if (this.ConvertsEmptyToNull)
				{
					value = System.Convert.DBNull;
				}
			}
			// The referenced row in edit records the change as well, so that ending its edit keeps
			// the change rather than accepting the row as unchanged.
			((RowProxy)this._foreignField.Rowset.Rows[referencedRowNo]).TrackChangedIndex(this._foreignField.Ordinal);
			// Delegates the write to the referenced field, which may itself be a RelatedField, so
			// chains of lookups resolve down to a storage field.
			this._foreignField.Set(referencedRowNo, value, editingRowset, editingSourceRow, editingSourceField, isNewValue);
		}

		internal	override		void SetRawValue(RowProxy localDataRow, object newValue)
		{
			RowProxy		referencedDataRow;
			referencedDataRow = this._rowsetReference.GetRelatedRow(localDataRow);
			if (referencedDataRow != null)
			{
				this._foreignField.SetRawValue(referencedDataRow, newValue);
			}
		}

		internal	override		string	GetText(RowProxy localDataRow)
		{
			this.rowset.CurrentSession.EnterRead();
			try
			{
				string		value;
				// Error text stored for this row under the foreign field's ordinal takes
				// precedence. Only when it is empty is the referenced row's text used.
				value = this._foreignField.ReadText(localDataRow);
				if (value != null && value != "")
				{
					return value;
				}
				RowProxy		parentDataRow;
				parentDataRow = this._rowsetReference.GetRelatedRow(localDataRow);
				if (parentDataRow == null)
				{
					return "";
				}
			
				return this._foreignField.GetText(parentDataRow);
			}
			finally
			{
				this.rowset.CurrentSession.ExitRead();
			}
		}

		internal override void InterestingRowNosChanged(int previouslyCachedRowNo)
		{
			base.InterestingRowNosChanged(previouslyCachedRowNo);
			this._rowsetReference.InterestingRowNosChanged(previouslyCachedRowNo);
		}

		internal	RowsetRelation		Relation
		{
			get {return this._rowsetReference;}
		}

		internal	BaseRowset		ReferencingRowset
		{
			get {return this._rowsetReference.ReferencedRowset;}
		}

		internal	BaseField		ReferencedField
		{
			get {return this._foreignField;}
		}
		
		internal	override		BaseRowset		TargetRowset
		{
			get {return this._foreignField.TargetRowset;}
		}

		internal	override		BaseField		TargetField
		{
			get {return this._foreignField.TargetField;}
		}
	}

	/// <summary>
	///		Class representing one valid DataTable slot. Represents single column in a <see cref="C1DataTable">DataTable</see>.
	///		Provides access to field attributes.
	/// </summary>
	public class DataField
	{
		private	BaseField		_entityField;
		private	PropertyCollection		_extendedProperties	= new PropertyCollection();

		internal DataField(BaseField intField)
		{
			_entityField = intField;
		}

		internal	BaseField		Field
		{
			get {return _entityField;}
		}

		/// <summary>
		///		Returns the schema Field object on which the field is based.
		///		You rarely need to access this property.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("DataField.SchemaField", "Gets the schema Field object on which the field is based.")]
		public C1.Data.SchemaObjects.Field	SchemaField
		{
			get {return this._entityField.SchemaField;}
		}

		/// <summary>
		///		Returns the name of the field in the <see cref="DataFieldCollection">DataFieldCollection</see>.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("DataField.Name", "Gets the name of the field in the DataFieldCollection.")]
		public string Name
		{
			get {return _entityField.Name;}
		}

		/// <summary>
		///		Returns the type of field data.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("DataField.DataType", "Gets the type of field data.")]
		public System.Type DataType
		{
			get {return this._entityField.DataType;}
		}
		
		/// <summary>
		///		Returns the <see cref="C1DataTable">C1DataTable</see> to which 
		///		the field belongs.
		/// </summary>
		[C1.Util.Localization.LocalizedDescription("DataField.DataTable", "Gets the C1DataTable to which the field belongs.")]
		public C1DataTable DataTable
		{
			get { return _entityField.Rowset.Table;}
		}

		/// <summary>
		///		Returns the position of the field in the <see cref="DataFieldCollection">DataFieldCollection</see>.
		///		For storage purposes, the real column ordinal in the underlying storage datatable can be different.
		/// </summary>
		/// <value>Zero-based ordinal of the field, -1 if not available.</value>
		[C1.Util.Localization.LocalizedDescription("DataField.Ordinal", "Gets the position of the field in the DataFieldCollection.")]
		public int Ordinal
		{
			// Computed by name lookup on each call. It gives -1 when the name is no longer found.
			get { return _entityField.Rowset.Columns.IndexOfName(this._entityField.Name);}
		}

		/// <summary>
		///		Returns a collection of custom user information associated with the field.
		/// </summary>
		/// <value>
		///		A <see cref="System.Data.PropertyCollection">PropertyCollection</see> 
		///		that represents a collection of 
		///		custom user information on <see cref="System.Data.PropertyCollection">System.Data.PropertyCollection</see>.
		///		You can store custom information in the Properties collection.
		/// </value>
		[C1.Util.Localization.LocalizedDescription("DataField.ExtendedProperties", "Gets a collection of custom user information associated with the field.")]
		public System.Data.PropertyCollection	ExtendedProperties
		{
			get {return this._extendedProperties;}
		}
			
		/// <summary>
		///		Returns System.Data.DataColumn that is used as storage for this C1DataTable.
		///		For diagram-based rowsets it returns null.
		///		For command rowsets where there is one-to-one mapping between storage fields on the 
		///		one side (storage datatable) and user data fields on the other side (C1DataTable),
		///		it returns appropriate storage DataColumn.
		///		You can use this property for data source purposes only.
		///		Please do not modify the data in this column manually as it can damage 
		///		the underlying C1.Data.C1DataTable this column is a part of.
		/// </summary>
		public System.Data.DataColumn		StorageDataColumn
		{
			get
			{
				if ( ! (this._entityField.Rowset.Entity is C1.Data.SchemaObjects.SimpleTable))
				{
					return null;
				}
				StorageField		localField;
				// A storage column is returned only when the field resolves, through any chain of
				// related fields, to a StorageField of a SimpleTable rowset.
				localField = this._entityField.TargetField as StorageField;
				if (localField == null)
				{
					return null;
				}
				return localField.Rowset.Storage2.Columns[localField.StorageOrdinal];
			}
		}
	}

	internal class DataFieldEnumerator : System.Collections.IEnumerator
	{
		private DataFieldCollection _collection;
		private int			_index;
    
		internal DataFieldEnumerator(DataFieldCollection collection)
		{
			this._collection = collection;
			_index = -1;
		}
    
		public bool MoveNext()
		{
			// The index is advanced before the comparison, so the first MoveNext lands on 0.
			// Current is only valid after MoveNext returns true.
			return ++this._index < this._collection.Count;
		}
    
    
		public void Reset()
		{
			this._index = -1;
		}

		public object Current
		{
			get
			{
				return this._collection[this._index];
			}
		}
	}

	/// <summary>
	///		Represents the collection of <see cref="DataField">DataField</see> 
	///		objects for a <see cref="C1DataTable">DataTable</see>.
	/// </summary>
	public class DataFieldCollection : System.Collections.ICollection, System.Collections.IEnumerable
	{
		private BaseRowset		_rowset;

		internal DataFieldCollection(BaseRowset rowset)
		{
			_rowset = rowset;
		}

		/// <summary>
		///		Returns the number of items in the collection.
		/// </summary>
		/// <value>
		///		The number of fields in the collection.
		///		The default is 0.
		/// </value>
		public int Count
		{
			get { return _rowset.Columns.Count; }
		}


		public bool		IsSynchronized
		{
			get {return false;}
		}

		public object		SyncRoot
		{
			get {return this;}
		}

		public void		CopyTo(System.Array array, int index)
		{
			System.Collections.IEnumerator enumerator = GetEnumerator();
			while (enumerator.MoveNext())
				array.SetValue(enumerator.Current, index++);
		}

		/// <summary>
		///		Returns the index of the field in the collection given its name.
		/// </summary>
		/// <remarks>
		/// 	It returns -1 if no such field exist.
		/// </remarks>
		/// <param name="name">The name of the field.</param>
		public int IndexOf(string name)
		{
			return _rowset.Columns.IndexOfName(name);
		}

		/// <summary>
		///		Returns the enumerator for this collection.
		/// </summary>
		/// <returns>
		/// 	The enumerator for this collection.
		/// </returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return new DataFieldEnumerator(this);
		}

		/// <summary>
		///		Returns a specific <see cref="DataField">DataField</see>
		///		given its index in the collection.
		/// </summary>
		/// <param name="index">An integer indicating the position of the Field 
		///		in the collection. Ordinal position value is zero-based.</param>
		/// <returns>
		///		The <see cref="DataField">DataField</see> object at the index specified.
		/// </returns>
		public DataField this[int index] 
		{
			get { return _rowset.Columns[index].DataField; }
		}

		/// <summary>
		///		Returns a specific Field from the Fields collection.
		/// </summary>
		/// <param name="name">A String indicating the name of the Field of interest.</param>
		/// <returns>
		///		The <see cref="DataField">DataField</see> object with the case-sensitive name provided.
		/// </returns>
		public DataField this[string name]
		{
			get { return _rowset.Columns[name].DataField; }
		}
	}

	internal abstract class RowsetRelation {
		protected	BaseRowset		ownerRowset;
		protected	BaseRowset		referencedRowset;
		private		C1.Data.SchemaObjects.TableView		_diagramEntity;
		private string _label = "";
		
		internal RowsetRelation(BaseRowset ownerRowset, BaseRowset referencedRowset, C1.Data.SchemaObjects.TableView diagramEntity)
		{
			this.ownerRowset = ownerRowset;
			this.referencedRowset = referencedRowset;
			
			// Registers itself in the owner's child link list on construction, so the relation
			// chain walks in ResetRelation and related methods reach it.
			this.ownerRowset.ChildLinkList.Add(this);
			this._diagramEntity = diagramEntity;
		}

		internal	virtual		int		FindReferencedRowNo(int parentRowNo)
		{
			ArrayList		coll;
			coll = new ArrayList();
			this.CollectMatchingRows(coll, parentRowNo);
			// Returns the first matching row, or -1 when none match.
			if (coll.Count == 0)
			{
				return -1;}
			return (int)coll[0];
		}
		
		internal	abstract		int		GetReferencedRowNo(int parentRowNo);
		internal	abstract		void		CollectMatchingRows(ArrayList childRowNoesOut, int parentRowNo);

		internal	virtual		void		ResetRelation()
		{
			foreach (RowsetRelation rr in this.referencedRowset.ChildLinkList)
			{
				rr.ResetRelation();
			}
		}

		internal	abstract	void		AssignNewRow(StorageRow rsRow);

		internal	virtual void InterestingRowNosChanged(int previouslyCachedRowNo)
		{
			foreach (RowsetRelation rr in this.referencedRowset.ChildLinkList)
			{
				rr.InterestingRowNosChanged(previouslyCachedRowNo);
			}
		}

		internal	virtual bool HasChildChanges(RowProxy localDataRow)
		{
			bool anyOutput = false;
			foreach (RowsetRelation rr in this.referencedRowset.ChildLinkList)
			{
				if (rr.HasChildChanges(localDataRow))
				{
					anyOutput = true;}
			}
			return anyOutput;
		}

		internal	bool HasChanges()
		{
			return this.HasChildChanges(null);
		}

		internal virtual bool SetRelatedRow(RowProxy localDataRow, RowsetRelation fieldsLocatingRowsetReference, int rowNoAffectedInFieldsLocatingRowset)
		{
			RowProxy parentDataRow = this.GetRelatedRow(localDataRow);
			return parentDataRow != null && parentDataRow.HasRelatedChanges(fieldsLocatingRowsetReference, rowNoAffectedInFieldsLocatingRowset);
		}

		internal virtual bool SetRelatedRowByName(RowProxy localDataRow, string columnName, System.Type columnValueType, int rowNoAffectedInFieldsLocatingRowset, bool ignoreCase)
		{
			RowProxy parentDataRow = this.GetRelatedRow(localDataRow);
			return parentDataRow != null && parentDataRow.HasRelatedField(columnName, columnValueType, rowNoAffectedInFieldsLocatingRowset, ignoreCase);
		}

		internal virtual bool IsChangeAllowed(ActionItem inferenceArc)
		{
			if (inferenceArc is RowSnapshotAction)
				return false;
			return true;
		}

		internal virtual RowChange CreateChangeArgs(RowChange piggybackNotification)
		{
			return new RowChange(this.ownerRowset, null, DependencyState.Administrative, System.ComponentModel.ListChangedType.ItemChanged, null, null, null, null);
		}
		
		internal virtual		bool Required
		{
			get {return false;}

		}

		internal	RowProxy GetRow(int localRowSetRowNo)
		{
			int		referencedRowNo;
			referencedRowNo = this.GetReferencedRowNo(localRowSetRowNo);
			// Any out-of-range referenced row number, including -1, yields null rather than an
			// indexing exception.
			if (referencedRowNo < 0 || referencedRowNo >= this.referencedRowset.Rows.Count)
			{
				return null;
			}
			return (RowProxy)this.referencedRowset.Rows[referencedRowNo];
		}

		internal	RowProxy GetRelatedRow(RowProxy localDataRow)
		{
			return this.GetRow(localDataRow.RowIndex2);
		}

		internal	RowProxy FindRowVia(RowProxy localDataRow, RowsetRelation relation)
		{
			RowProxy parentDataRow = this.GetRelatedRow(localDataRow);
			if (parentDataRow == null)
			{
				return null;
			}
			if (this.IsSameRelation(relation))
			{
				return parentDataRow;
			}
			return parentDataRow.FindChildRow(relation);
		}

		internal	RowProxy FindRowByTable(RowProxy localDataRow, string columnName, System.Type columnValueType)
		{
			RowProxy parentDataRow = this.GetRelatedRow(localDataRow);
			if (parentDataRow == null)
			{
				return null;
			}
			if (this.referencedRowset.GetType() == columnValueType && string.Compare(this.referencedRowset.RowsetName, columnName) == 0)
			{
				return parentDataRow;
			}
			return parentDataRow.FindRowByName(columnName, columnValueType);
		}

		internal	bool		IsSameRelation(RowsetRelation rr)
		{
			// Relations are compared by the names of both rowsets and by the identity of the
			// diagram entity, not by object identity.
			return this.ownerRowset.RowsetName == rr.ownerRowset.RowsetName
				&& this.referencedRowset.RowsetName == rr.referencedRowset.RowsetName
				&& this._diagramEntity == rr._diagramEntity;
		}

		internal	BaseRowset OwnerRowset
		{
			get {return this.ownerRowset;}
		}

		internal	BaseRowset ReferencedRowset
		{
			get {return this.referencedRowset;}
		}

		internal	string Label
		{
			get {return _label;}
			set {_label = value;}
		}

		internal	bool IsModifyDisabled
		{
			get
			{
				if (this.referencedRowset.IsReadOnly)
				{
					return true;
				}
				if (this._diagramEntity != null && this._diagramEntity.EffectiveReadOnly)
				{
					return true;}
				return false;}
		}

		internal	bool AllowsAddNew
		{
			get
			{
				if ( ! this.referencedRowset.AllowAddNew)
				{
					return false;
				}
				if (this._diagramEntity != null && ! this._diagramEntity.EffectiveAllowAddNew)
				{
					return false;
				}
				// Adding and deleting both need the rowset permission, the diagram permission when
				// an entity is present, and modification to be allowed.
				return ! this.IsModifyDisabled;
			}
		}

		internal	bool AllowsDelete
		{
			get
			{
				if ( ! this.referencedRowset.AllowDelete)
				{
					return false;
				}
				if (this._diagramEntity != null && ! this._diagramEntity.EffectiveAllowDelete)
				{
					return false;
				}
				return ! this.IsModifyDisabled;
			}
		}
	}

	internal class ColumnRelation : RowsetRelation
	{
		protected	int		rowNoColumn;
		protected	bool		enabled = true;

		internal ColumnRelation(BaseRowset ownerRowset, BaseRowset referencedRowset, C1.Data.SchemaObjects.TableView diagramEntity, int rowNoOrdinal) : base(ownerRowset, referencedRowset, diagramEntity)
		{
			rowNoColumn = rowNoOrdinal;
		}
		
		internal	override		int		GetReferencedRowNo(int parentRowNo)
		{
			return (int)this.ownerRowset.GetDataRow(parentRowNo)[this.rowNoColumn];
		}
		
		internal	override		void		CollectMatchingRows(ArrayList childRowNoesOut, int parentRowNo)
		{
			string s;
			s = this.ownerRowset.Storage2.Columns[this.rowNoColumn].ColumnName;
			// Wraps the column name in brackets for the Select filter unless it already starts
			// with '['. For example, column RowNo and parent row 5 give "[RowNo]=5".
			if (s[0] != '[')
			{
				s = "[" + s + "]";
			}
			s = s + "=" + parentRowNo.ToString();
			DataRow[] localDataRows;
			localDataRows = this.ownerRowset.Storage2.Select(s);
			if (localDataRows == null)
			{
				return;}
			for (int i = 0; i < localDataRows.Length; i++)
			{
				StorageRow storageRow;
				storageRow = (StorageRow)localDataRows[i];
				// Only live storage rows are collected. The rest of the Select results are
				// skipped.
				if (storageRow.IsLive)
				{
					childRowNoesOut.Add(storageRow.RowIndex);
				}
			}
		}

		internal	override		void ResetRelation()
		{
			this.enabled = true;
			base.ResetRelation();
		}
		
		internal	override		void AssignNewRow(StorageRow rsRow)
		{
			RowProxy referencedDataRow = this.referencedRowset.AddNew();
			referencedDataRow.IsCommittingNew = true;
			// A new referenced row is created and marked as committing-new before its index is
			// stored in the link column of the storage row.
			rsRow[this.rowNoColumn] = referencedDataRow.RowIndex2;
		}
		
		internal	override		bool SetRelatedRow(RowProxy localDataRow, RowsetRelation fieldsLocatingRowsetReference, int rowNoAffectedInFieldsLocatingRowset)
		{
			if (this.IsSameRelation(fieldsLocatingRowsetReference))
			{
				// Both setters throw ArgumentException when the row number is at or past the end
				// of the referenced rowset's rows. A negative number is not rejected here.
				if (rowNoAffectedInFieldsLocatingRowset >= this.referencedRowset.Rows.Count)
				{
					throw new ArgumentException();
				}
				localDataRow.StorageRow[this.rowNoColumn] = rowNoAffectedInFieldsLocatingRowset;
				return true;
			}
			
			return base.SetRelatedRow(localDataRow, fieldsLocatingRowsetReference, rowNoAffectedInFieldsLocatingRowset);
		}

		internal	override		bool SetRelatedRowByName(RowProxy localDataRow, string columnName, System.Type columnValueType, int rowNoAffectedInFieldsLocatingRowset, bool ignoreCase)
		{
			if (this.referencedRowset.GetType() == columnValueType && string.Compare(this.referencedRowset.RowsetName, columnName, ignoreCase) == 0)
			{
				if (rowNoAffectedInFieldsLocatingRowset >= this.referencedRowset.Rows.Count)
				{
					throw new ArgumentException();
				}
				localDataRow.StorageRow[this.rowNoColumn] = rowNoAffectedInFieldsLocatingRowset;
				return true;
			}
			
			return base.SetRelatedRowByName(localDataRow, columnName, columnValueType, rowNoAffectedInFieldsLocatingRowset, ignoreCase);
		}

		internal	int RowNoOrdinal
		{
			get {return this.rowNoColumn;}
		}

		internal	bool Enabled
		{
			get {return this.enabled;}
			set {this.enabled = value;}
		}
	}

	internal class ParentRelation : ReferenceField
	{
		internal ParentRelation(BaseRowset ownerRowset, BaseRowset referencedRowset, C1.Data.SchemaObjects.TableView diagramEntity) : base(ownerRowset, referencedRowset, diagramEntity)
		{
			this.Label = MessageStrings.BaseRefName + ownerRowset.RowsetName;

		}
	}

	internal class ChildRelation : ReferenceField
	{
		internal ChildRelation(BaseRowset ownerRowset, BaseRowset referencedRowset, C1.Data.SchemaObjects.TableView diagramEntity) : base(ownerRowset, referencedRowset, diagramEntity)
		{
			this.Label = MessageStrings.ComplexDefRefName + ownerRowset.RowsetName;
		}
	}
}
