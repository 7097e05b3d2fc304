using System;

namespace App.Data
{
	/// <summary>Status a data set event handler returns or receives.</summary>
	public enum DataSetEventStatusEnum
	{
		Continue,
		Skip,
		ErrorsOccured
	}

	/// <summary>Status of a row-level update event.</summary>
	public enum RowEventStatusEnum
	{
		Continue,
		SkipAllRemainingRows,
		ErrorsOccured
	}

	/// <summary>Outcome of the SQL statement that wrote a row.</summary>
	public enum SqlResultStatusEnum
	{
		Succeeded,
		InsertFailed,
		UpdateFailed,
		DeleteFailed,
		SelectFailed,
		ConcurrencyConflict
	}

	/// <summary>Operation that a data set, table or view performs or refuses.</summary>
	public enum OperationEnum
	{
		None,
		Initialization,
		Fill,
		Update,
		AddNew,
		Modify,
		Delete
	}

	/// <summary>State of a row; the values are those of System.Data.DataRowState.</summary>
	[Flags]
	public enum DataRowStateEnum
	{
		Detached = 1,
		Unchanged = 2,
		Added = 4,
		Deleted = 8,
		Modified = 16
	}

	/// <summary>Version of a row's field value.</summary>
	public enum DataRowVersionEnum
	{
		Current,
		Original,
		Proposed,
		Default
	}

	/// <summary>Rows that a view shows; the values are those of System.Data.DataViewRowState, which DataEnumMapper casts to.</summary>
	[Flags]
	public enum DataViewRowStateEnum
	{
		Unchanged = 2,
		Added = 4,
		Deleted = 8,
		ModifiedCurrent = 16,
		CurrentRows = 22,
		ModifiedOriginal = 32
	}

	/// <summary>Row action that a row event reports.</summary>
	public enum DataRowActionEnum
	{
		AddNew,
		BeginEdit,
		FirstChange,
		EndEdit,
		CancelEdit,
		EndAddNew,
		AfterChanges,
		Delete
	}

	/// <summary>Where the data library runs.</summary>
	public enum RunsAtEnum
	{
		DirectClient,
		TwoTierClient,
		ThreeTierClient,
		ThreeTierServer,
		WebForms
	}

	/// <summary>When changes made in logic handlers are carried out.</summary>
	public enum ExecutionModeEnum
	{
		Immediate,
		Deferred
	}

	/// <summary>How list change notifications are sent to bound controls.</summary>
	[Flags, System.ComponentModel.TypeConverter(typeof(Design.ListChangedFlagsTypeConverter))]
	public enum ListChangedFlags
	{
		None = 0,
		SuppressInEditMode = 1,
		NotifyEndEdit = 2,
		NotifyAddNewTwice = 4,
		AdoNet = 8
	}

	/// <summary>Flags affecting the classes generated in the data objects assembly.</summary>
	[Flags, System.ComponentModel.TypeConverter(typeof(Design.DataObjectsAssemblyFlagsTypeConverter))]
	public enum DataObjectsAssemblyFlags
	{
		None = 0,
		DataSetNamespaces = 1,
		StaticNameFields = 2,
		All = DataSetNamespaces | StaticNameFields
	}

	/// <summary>Aggregate function or row version of a term in a calculation expression; Sum to Original are scanned in order.</summary>
	public enum DataTypeCode
	{
		None,
		Sum,
		Avg,
		Min,
		Max,
		Count,
		StDev,
		Var,
		Current,
		BeforeChange,
		Original
	}

	/// <summary>Stage of an action item in the action queue: a root item (Default and its other names) spawns Before, Execute and After.</summary>
	internal enum ActionPhase
	{
		Default,
		Before,
		Execute,
		After,
		All = Default, Complete = Default, Immediate = Default, Suggested = Default, LeaveRow = Default, EndPositionChange = Default, eCellvalue = Default,
		WhereCurrent = Before, DuringValidation = Before,
		Perform = Execute, WhereOldchanged = Execute, VerifyingChanges = Execute,
		WhereNewchanged = After, DuringUpdate = After
	}

	/// <summary>Where an action item is queued, or the execution mode of a context.</summary>
	internal enum EditMode
	{
		Nested,
		AfterCurrent,
		Append,
		RootAfterCurrent,
		RootAppend,
		None = Nested, Cascade = Nested, Immediate = Nested, Deferred = Append,
		AutoCommit = RootAppend, PositionChange = RootAppend, BatchUpdate = RootAppend
	}

	/// <summary>Which rows a row change affects.</summary>
	internal enum DependencyState
	{
		None,
		NoOp = None,
		Pending,
		Changed,
		all = Changed,
		ModificationCanceled,
		LocalRow,
		OnlyLocal = LocalRow,
		Dependent,
		Administrative
	}

	/// <summary>
	/// State of a calculated value. Stored in the same long column as the rowset timestamps
	/// (0 and up), so the states are negative; an empty cell reads as Invalid (-2).
	/// </summary>
	internal enum ValidationState
	{
		ValidValue = -1,
		Invalid = -2,
		Initializing = -3,
		WaitingUpdate = -4
	}
}
