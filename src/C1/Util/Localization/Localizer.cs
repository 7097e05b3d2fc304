using System;
using System.ComponentModel;

namespace C1.Util.Localization
{
	/// <summary>
	/// Passes user-visible texts through one place, so that they can be localized; this build
	/// carries no translations, so each text is returned as it is.
	/// </summary>
	public sealed class Localizer
	{
		private Localizer() {}

		public static string Text(string text)
		{
			return text;
		}
	}

	/// <summary>Description of a component member: a key and its text.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class C1DescriptionAttribute : DescriptionAttribute
	{
		public C1DescriptionAttribute(string key, string description) : base(Localizer.Text(description)) {}
	}

	/// <summary>Category of a component member.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class C1CategoryAttribute : CategoryAttribute
	{
		public C1CategoryAttribute(string category) : base(Localizer.Text(category)) {}
	}

	/// <summary>Description of a data source member or schema object property: a key and its text.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string key, string description) : base(Localizer.Text(description)) {}
	}

	/// <summary>Category of a data source member or schema object property.</summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LocalizedCategoryAttribute : CategoryAttribute
	{
		public LocalizedCategoryAttribute(string category) : base(Localizer.Text(category)) {}
	}
}
