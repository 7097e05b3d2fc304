namespace App.Data
{
	/// <summary>Handles the row events of a data table source.</summary>
	public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);
	/// <summary>Handles the before and after field change events.</summary>
	public delegate void FieldChangeEventHandler(object sender, FieldChangeEventArgs e);
	/// <summary>Handles the data set events of a data set and its logic components.</summary>
	public delegate void DataSetEventHandler(object sender, DataSetEventArgs e);
	/// <summary>Handles the BeforeUpdateRow and AfterUpdateRow events of the logic components.</summary>
	public delegate void RowUpdateEventHandler(object sender, RowUpdateEventArgs e);
	/// <summary>Handles the BeforeFill and AfterFill events.</summary>
	public delegate void FillEventHandler(object sender, FillEventArgs e);
	/// <summary>Handles the BeforeFetch and AfterFetch events.</summary>
	public delegate void FetchEventHandler(object sender, FetchEventArgs e);
	/// <summary>Handles the BeforeGenerateSql and AfterGenerateSql events.</summary>
	public delegate void GenerateSqlEventHandler(object sender, GenerateSqlEventArgs e);
	/// <summary>Handles the events that supply child or parent rows.</summary>
	public delegate void GetListEventHandler(object sender, GetListEventArgs e);
	/// <summary>Handles the PositionChanged event.</summary>
	public delegate void PositionChangeEventHandler(object sender, PositionChangeEventArgs e);
	/// <summary>Handles the Error event.</summary>
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
