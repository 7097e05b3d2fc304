/*
 * Provides two property-grid helpers for field types. FieldTypeEditorBase opens a list of type
 * names drawn from a FieldTypes set supplied by a subclass; FieldTypeEditor supplies the .NET
 * types. The chosen name string is returned as the new value. FieldNativeDbTypeConverter shows an
 * integer native database type as "Name(value)", parses that text back, and offers standard
 * values. It learns the enum to use from the Connection property of the edited object, found by
 * reflection.
 */
using System;
using System.Data;
using C1.Data.SchemaObjects;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Collections;
using System.Globalization;
using C1.Data.Designer.GUI;
using System.Reflection;

namespace C1.Data.Designer
{
	/// <summary>
	/// Summary description for FieldTypeEditor.
	/// </summary>
	//------------------FieldTypeEditor-----------------
	public abstract class FieldTypeEditorBase : System.Drawing.Design.UITypeEditor{

        /// <summary>
        /// Saved by EditValue so that the list's click handler can close the drop-down.
        /// </summary>
        private IWindowsFormsEditorService _EditorService = null;

        protected abstract FieldTypes Types {get;}
		//----------public---------
		public FieldTypeEditorBase(){}
		//----UITypeEditor Overrides----
		public override  UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if(context != null && context.Instance != null)
			{
				return UITypeEditorEditStyle.DropDown;
			}
            return base.GetEditStyle(context);
		}

        public void OnListBoxClick(object sender, EventArgs e)
        {
            _EditorService.CloseDropDown();
        }

		public override object EditValue(ITypeDescriptorContext context,IServiceProvider provider,object value)
		{
			// The current value must be a string type name, because it is cast directly.
			if(context != null && context.Instance != null && provider !=null)
			{
                _EditorService =(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if(_EditorService != null)
                {
                    ListBox ctrl = new ListBox();
                    ctrl.Click += new EventHandler(this.OnListBoxClick);
                    ctrl.BorderStyle = BorderStyle.None;
                    int i;
                    for(i = 0; i < Types.Count; i++ )
                    {
                        ctrl.Items.Add(Types.GetTypeNameAt(i));
                    }

                    int index = Types.GetIndexOfTypeName((string)value);
                    if(index > -1)
                    {
                        ctrl.SelectedIndex = index;
                    }

                    // This call blocks until the drop-down closes; a click on the list closes it.
                    _EditorService.DropDownControl(ctrl);

                    object result = ctrl.SelectedItem;

                    // If nothing was selected, the original value is returned unchanged.
                    if(result == null)
                    {
                        return value;
                    }
                    else
                    {
                        return Types.GetTypeNameAt(ctrl.SelectedIndex);
                    }
                }
			}
			return value;
		}
	}

	//------------------FieldTypeEditor-----------------
	public class FieldTypeEditor : FieldTypeEditorBase
	{
        //----------public---------
        public FieldTypeEditor()
        { }
        protected override FieldTypes Types { get { return FieldTypes.DotNetFieldTypes; } }
    }

    public class FieldNativeDbTypeConverter : Int32Converter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("destinationType");
            }

            // -1 is shown as "Any". Example: 3 becomes "Name(3)" when an enum is known and "?(3)"
            // when it is not. A number the enum does not define gets a null name, giving just
            // "(3)".
            if (destinationType == typeof(string) && (value is int))
            {
                if (((int)value).Equals(-1))
                    return "Any(-1)";

                Type enumType = GetNativeDbTypeEnum(context);
                if (enumType == null)
                    return "?(" + value.ToString() + ")";
                else
                    return System.Enum.GetName(enumType, value) + "(" + value.ToString() + ")";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Text of the form "Name(5)" is reduced to the number inside the parentheses; for example
        /// "Any(-1)" yields "-1". That text is parsed by the Int32 base. A bare name is parsed
        /// against the enum with Enum.Parse, which throws on an unknown name.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = value as string;
            if (str != null)
            {
                str = str.Trim();
                int idx = str.IndexOf('(');
                if (idx != -1 && str.Length > 2 && str[str.Length - 1] == ')')
                {
                    str = str.Substring(idx + 1, str.Length - idx - 2);
                }
                else
                {
                    Type enumType = GetNativeDbTypeEnum(context);
                    if (enumType != null)
                    {
                        return System.Enum.Parse(enumType, str);
                    }
                }
            }
            return base.ConvertFrom(context, culture, str);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // The list is exclusive only when an enum is known. Without one, typed numbers are
            // still accepted.
            return GetNativeDbTypeEnum(context) != null;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList values = new ArrayList();
            // -1 always comes first, followed by every value of the enum if there is one.
            values.Add(-1);// add 'Any'
            Type nativeDbTypeEnum = GetNativeDbTypeEnum(context);
            if (nativeDbTypeEnum != null)
            {
                values.AddRange(Enum.GetValues(nativeDbTypeEnum));// add native NativeDbType values
            }
            return new StandardValuesCollection(values);
        }

        private Type GetNativeDbTypeEnum(ITypeDescriptorContext context)
        {
            if (context == null || context.Instance == null)
                return null;

            // find "Connection" property on component
            PropertyInfo propInfo = context.Instance.GetType().GetProperty("Connection"); // public
            if (propInfo == null)
                propInfo = context.Instance.GetType().GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic);

            // get "Connection.NativeDbTypeEnum" value (tricky; the Connection may have broken class reference)
            if (propInfo == null)
                return null;
            Connection connection = propInfo.GetValue(context.Instance, null) as Connection; 
            if (connection == null)
                return null;
            // Any exception from the connection is swallowed and reported as no enum, which falls
            // back to plain numbers.
            try
            {
                return connection.GetNativeDbTypeEnum();
            }
            catch { }
            return null;
        }
    }
}
