/*
 * Type converter for expandable properties: it refuses conversion from string and displays any
 * object as its short type name in parentheses. HasSerializableProperties reports whether the
 * designer would write at least one property of an object.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace C1.Data.Design
{
	/// <include file='Doc/GenericExpandableConverter.uex' path='docs/doc[@for="GenericExpandableConverter"]'/>
	public class GenericExpandableConverter : ExpandableObjectConverter
	{

		/// <include file='Doc/GenericExpandableConverter.uex' path='docs/doc[@for="GenericExpandableConverter.CanConvertFrom"]'/>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are refused outright, so the label shown cannot be typed back in; every
			// other source type is left to the base converter.
			return !(sourceType == typeof(string))
				&& base.CanConvertFrom(context, sourceType);
		}

		/// <include file='Doc/GenericExpandableConverter.uex' path='docs/doc[@for="GenericExpandableConverter.ConvertTo"]'/>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}

			if (destinationType.Equals(typeof(string)) && value != null)
			{
				// The text after the last dot is wrapped in parentheses, so a value of type
				// A.B.Widget is shown as "(Widget)". A type name with no dot is returned as is,
				// without parentheses.
				string typeName = value.GetType().ToString();
				int dotIdx = typeName.LastIndexOf('.');
				if (dotIdx != -1)
				{
					return "(" + typeName.Substring(dotIdx + 1) + ")";
				}
				else
				{
					return typeName;
				}
			}
			// A null value, or any destination other than string, goes to the base conversion.
			return base.ConvertTo(context, culture, value, destinationType);
		}

		/// <summary>
		/// Determines whether the given object has properties that would be serialized.
		/// </summary>
		/// <param name="obj">Object instance.</param>
		/// <returns>TRUE if the object has properties to serialize. FALSE otherwise.</returns>
		internal static bool HasSerializableProperties(object obj)
		{
			// Returns true on the first property that is not hidden from serialization and reports
			// a value worth saving. An object with no properties, or only default or hidden ones,
			// gives false.
			PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(obj);
			foreach (PropertyDescriptor property in properties)
			{
				if ((property.SerializationVisibility != DesignerSerializationVisibility.Hidden) &&
					(property.ShouldSerializeValue(obj)))
					return true;	
			}
			return false;
		}
	}
}
