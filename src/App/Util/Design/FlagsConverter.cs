/*
 * Provides design-time editing for enum properties: a standard-value list and per-flag
 * sub-properties, both shaped by an optional table that pairs each enum value with a
 * DesignViewMode. GetUpdateValidator creates a FlagsPropertyHost and stores it in the static
 * enumHash under a CalcHashKey key. GetProperties later finds the host under that same key, so the
 * validator must be created first or an empty collection comes back. On the first lookup, the host
 * takes the table and sorts its flag properties once.
 */
namespace App.Util.Design
{
    using System;
    using System.Reflection;
    using System.ComponentModel;
    using System.Collections;

    internal class FlagsConverter : EnumConverter
    {
        /// <summary>
        /// Shared by every converter and design-time object; nothing shown here removes entries.
        /// </summary>
        internal static Hashtable enumHash = new Hashtable();
        /// <summary>
        /// Read as four entries per row: column 0 holds an enum value, column 1 its DesignViewMode;
        /// null with the one-argument constructor.
        /// </summary>
        private object[,] _valueInfo = null;
        private TypeConverter.StandardValuesCollection _standardValues = null;

        public FlagsConverter(Type type)
            : base(type)
        {
        }

        public FlagsConverter(Type type, object[,] valueInfo)
            : base(type)
        {
            _valueInfo = valueInfo;
        }

        internal static string CalcHashKey(object instance, PropertyDescriptor pd)
        {
            // Joins the decimal hash code and the property name, so hash 42 and property Flags
            // give the key 42Flags.
            return String.Concat(instance.GetHashCode().ToString(), pd.Name);
        }

        internal static IValueComparer GetUpdateValidator(object instance, string propertyName)
        {
            object cpObj = instance as object;

            // Only properties marked with FlagsAttribute are searched, and the name match below is
            // case-sensitive.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(cpObj, new Attribute[1] { new FlagsAttribute() }, false);

            PropertyDescriptor pd = pdc.Find(propertyName, false);

            if (pd != null)
            {
                FlagsPropertyHost enumCtrl = new FlagsPropertyHost(instance, pd);

                // A key already there belongs to a dead instance that had the same hash code (its
                // host was never reset), so the new host replaces it.
                enumHash[CalcHashKey(instance, pd)] = enumCtrl;

                return enumCtrl;
            }
            throw new Exception(String.Format("Property {0} is not found in the control.", propertyName));
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                // With no table every flag can be expanded; with a table, at least one row must be
                // exclusive or include.
                if (_valueInfo == null)
                {
                    return true;
                }
                else
                {
                    int len = _valueInfo.Length / 4;

                    for (int i = 0; i < len; i++)
                    {
                        DesignViewMode state = (DesignViewMode)_valueInfo[i, 1];
                        if (state == DesignViewMode.exclusive || state == DesignViewMode.include)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (context != null)
            {
                object obj = context.Instance;

                if (obj != null && !(obj is object[]))
                {
                    PropertyDescriptor pd = context.PropertyDescriptor;

                    // Contains is true only when the descriptor carries every attribute the caller
                    // filters on.
                    if (pd.Attributes.Contains(attributes))
                    {
                        FlagsPropertyHost enumControl = enumHash[CalcHashKey(obj, pd)] as FlagsPropertyHost;

                        if (enumControl != null)
                        {
                            // The copy and sort happen only on the first lookup; later calls
                            // return the cached flagProperties unchanged.
                            if (!enumControl.suppressUpdates)
                            {
                                if (_valueInfo != null)
                                {
                                    enumControl.flagTable = _valueInfo;
                                    enumControl.SortFlagProperties();
                                }
                                enumControl.suppressUpdates = true;
                            }
                            return enumControl.flagProperties;
                        }
                    }
                }
            }
            return PropertyDescriptorCollection.Empty;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // Exclusive and accept rows are the ones that enable a drop-down; without a context or
            // table none is offered.
            if (context != null && _valueInfo != null)
            {
                int len = _valueInfo.Length / 4;

                for (int i = 0; i < len; i++)
                {
                    DesignViewMode state = (DesignViewMode)_valueInfo[i, 1];
                    if (state == DesignViewMode.exclusive || state == DesignViewMode.accept)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False lets the user enter combinations that are not in the standard list.
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The list is built once and cached, then returned even for another property; without
            // a table the result stays null.
            if (_standardValues == null && context != null && _valueInfo != null)
            {
                // Values come from the property's own type, which Enum.GetValues requires to be an
                // enum.
                Type tp = context.PropertyDescriptor.PropertyType;

                Array orgValues = Enum.GetValues(tp);

                int len1 = orgValues.Length;

                ArrayList newValues = new ArrayList(len1);

                // Runs parallel to newValues, holding each kept value's table row index as its
                // sort key.
                int[] indexTemp = new int[len1];

                int len2 = _valueInfo.Length / 4;

                for (int i = 0; i < len1; i++)
                {
                    object obj = orgValues.GetValue(i);

                    for (int j = 0; j < len2; j++)
                    {
                        // The first matching row decides: exclusive or accept keeps the value,
                        // while any other state or no match drops it.
                        if (obj.Equals(_valueInfo[j, 0]))
                        {
                            DesignViewMode state = (DesignViewMode)_valueInfo[j, 1];
                            if (state == DesignViewMode.exclusive || state == DesignViewMode.accept)
                            {
                                indexTemp[newValues.Count] = j;

                                newValues.Add(obj);
                                break;
                            }
                            break;
                        }
                    }
                }
                len2 = newValues.Count;

                //sort
                for (int i = len2 >> 1; i > 0; i--)
                {
                    int j = 0;

                    for (int k = i; k < len2; k++)
                    {
                        if (indexTemp[j] > indexTemp[k])
                        {
                            object objTemp = newValues[j];
                            int idx = indexTemp[j];

                            newValues[j] = newValues[k];
                            indexTemp[j] = indexTemp[k];

                            newValues[k] = objTemp;
                            indexTemp[k] = idx;
                        }
                        j++;
                    }
                }
                _standardValues = new TypeConverter.StandardValuesCollection(newValues);
            }
            return _standardValues;
        }
    }
}
