/*
 * Converter that accepts every destination type and turns any value into that type's default from
 * DefaultValues.GetDefaultValue, ignoring the input value and culture.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using App.Data;

namespace C1.Data.Design
{
	using System;
	using System.ComponentModel;

	/// <include file='Doc/UniversalNullValueConverter.uex' path='docs/doc[@for="UniversalNullValueConverter"]'/>
	public class UniversalNullValueConverter : TypeConverter
	{
		/// <include file='Doc/UniversalNullValueConverter.uex' path='docs/doc[@for="UniversalNullValueConverter.CanConvertTo"]'/>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// Always true, so ConvertTo is reached for any requested type.
			return true;
		}

		/// <include file='Doc/UniversalNullValueConverter.uex' path='docs/doc[@for="UniversalNullValueConverter.ConvertTo"]'/>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return DefaultValues.GetDefaultValue(destinationType);
		}
	}

}
