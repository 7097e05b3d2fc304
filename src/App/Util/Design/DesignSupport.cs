namespace App.Util.Design
{
	enum DesignViewMode
	{
		Mode0,
		Mode1,
		Mode2,
		Mode3,
		// The names the flag editors use for the four modes: shown in the drop-down list and as
		// a sub-property, as a sub-property only, in the drop-down list only, or hidden.
		exclusive = Mode0,
		Boolean_Exclusive = Mode0,
		include = Mode1,
		Boolean_Flags = Mode1,
		accept = Mode2,
		Boolean_Default = Mode2,
		GetByAdmin = Mode3,
		Forbiddable = Mode3
	}

	interface IValueComparer
	{
		/// <summary>True when newValue is a change from oldValue that is to be stored.</summary>
		bool IsChange(object oldValue, object newValue);
		/// <summary>
		/// Reset clears any state kept between comparisons.
		/// </summary>
		void Reset();
	}
}
