namespace App.Util.Design
{
	enum DesignViewMode
	{
		Mode0,
		Mode1,
		Mode2,
		Mode3
	}

	interface IValueComparer
	{
		/// <summary>
		/// Reset clears any state kept between comparisons.
		/// </summary>
		bool AreEquivalent(object p0, object p1);
		void Reset();
	}
}
