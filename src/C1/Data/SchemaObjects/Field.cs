using System;
using System.Data;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using C1.Util.Localization;
using C1.Data.Designer;
using App.Data;
using ConstraintCollection = App.Data.ConstraintCollection;
using C1.Util.Xml.Serialization;

namespace C1.Data.SchemaObjects
{
	/// <summary>
	/// Abstract base class for all the Field classes.
	/// </summary>
	#region ** abstract class Field
	public abstract class Field
	{
		/// <summary>
		/// Protected constructor.
		/// </summary>
		/// <param name="table">The table to which the field is added.</param>
		public Field(BaseTable table)
		{
			m_baseEntity = table;
		}

		/// <summary>
		/// Protected empty constructor.
		/// </summary>
		public Field()
		{
		}

		#region ** implementation

		/// <summary>
		/// The entity (TableView or Cursor) to which the field is added.
		/// </summary>
		protected BaseTable m_baseEntity;

		/// <summary>
		/// The schema to which the field belongs.
		/// </summary>
		protected Schema m_schema;

		/// <summary>
		/// Reference field.
		/// </summary>
		protected Field m_refField;

		/// <summary>
		/// Internal flag to disable usage of m_refField.
		/// </summary>
		protected bool m_allowSetRefField = false;

		/// <summary>
		/// The implementation of the name property.
		/// </summary>
		private string m_name = "";

		/// <summary>
		/// The implementation of private nativeDbType property.
		/// </summary>
		private int m_nativeDbType = -1;

		/// <summary>
		/// The implementation of private type property.
		/// </summary>
		private System.Type m_type = null;

		/// <summary>
		/// The implementation of private caption property.
		/// </summary>
		private string m_caption = "";

		/// <summary>
		/// The implementation of private AllowDbNull property.
		/// </summary>
		private bool m_allowDbNull = true;

		/// <summary>
		/// The implementation of private Unique property.
		/// </summary>
		private bool m_unique = false;

		/// <summary>
		/// The implementation of private AutoIncrement property.
		/// </summary>
		private AutoIncrementEnum m_autoIncrement = AutoIncrementEnum.None;

		/// <summary>
		/// The implementation of private AutoIncrementSeed property.
		/// </summary>
		private long m_autoIncrementSeed = 1;

		/// <summary>
		/// The implementation of private AutoIncrementStep property.
		/// </summary>
		private long m_autoIncrementStep = 1;

		/// <summary>
		/// The implementation of private AutoIncrementSequenceName property.
		/// </summary>
		private string m_autoIncrementSequenceName = "";

		/// <summary>
		/// The implementation of private MaxLength property.
		/// </summary>
		private int m_maxLength = 0;

		/// <summary>
		/// The implementation of private Precision property.
		/// </summary>
		private byte m_precision = 0;

		/// <summary>
		/// The implementation of private Scale property.
		/// </summary>
		private byte m_scale = 0;

		/// <summary>
		/// The implementation of private DefaultValue property.
		/// </summary>
		private object m_defaultValue = null;

		/// <summary>
		/// The implementation of private readOnly property.
		/// </summary>
		private bool m_readOnly = false;

		/// <summary>
		/// The implementation of private readOnlyUnlessNew property.
		/// </summary>
		private bool m_readOnlyUnlessNew = false;

		/// <summary>
		/// The implementation of the calculations collection.
		/// </summary>
		private FieldCalculationCollection m_calculations = new FieldCalculationCollection();

		/// <summary>
		/// The implementation of private Constraints property.
		/// </summary>
		private ConstraintCollection m_constraints = new ConstraintCollection();

		/// <summary>
		/// The implementation of the convertNullToEmpty property.
		/// </summary>
		private YesNoDefaultEnum m_convertNullToEmpty = YesNoDefaultEnum.Default;

		/// <summary>
		/// The implementation of the convertEmptyToNull property.
		/// </summary>
		private YesNoDefaultEnum m_convertEmptyToNull = YesNoDefaultEnum.Default;

		/// <summary>
		/// Gets a value indicating whether the field is bound to a table field.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		#region ** property Bound
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public abstract bool Bound { get; }
		#endregion

		/// <summary>
		/// Returns the name of the field to describe the object.
		/// </summary>
		/// <returns>The name of the field.</returns>
		public override string ToString()
		{
			return m_name;
		}

		private FieldCalculationInfo GetFirstFieldCalculationInfo(bool create)
		{
			// When forwarding is enabled the lookup and any creation happen on the reference
			// field, and this field's own list is left untouched.
			if (m_allowSetRefField && m_refField != null)
				return m_refField.GetFirstFieldCalculationInfo(create);

			if (m_calculations.Count == 0)
			{
				// With create set, an empty list gets one blank entry, so setters always have an
				// entry to write to. The Remove...IfEmpty call after each write takes it away
				// again if it stayed blank.
				if (create)
					m_calculations.Add(new FieldCalculationInfo());
				else
					return null;
			}
			return m_calculations[0];
		}

		private ConstraintInfo GetFirstConstraintInfo(bool create)
		{
			// When forwarding is enabled the lookup and any creation happen on the reference
			// field, and this field's own list is left untouched.
			if (m_allowSetRefField && m_refField != null)
				return m_refField.GetFirstConstraintInfo(create);

			if (m_constraints.Count == 0)
			{
				// With create set, an empty list gets one blank entry, so setters always have an
				// entry to write to.
				if (create)
					m_constraints.Add(new ConstraintInfo());
				else
					return null;
			}
			return m_constraints[0];
		}

		private void RemoveFieldCalculationInfoIfEmpty()
		{
			// Cleanup runs only when exactly one calculation exists. Entries added through the
			// Calculations collection are never removed here.
			if (m_calculations.Count == 1)
			{
				FieldCalculationInfo ci = m_calculations[0];
				if ((ci.Expression == null || ci.Expression.Trim().Length == 0) &&
					(ci.Condition == null || ci.Condition.Trim().Length == 0))
				{
					// An entry with FireEvent set is kept even when blank, so CalculationFireEvent
					// = true survives with no expression.
					if (ci.FireEvent == false)
						m_calculations.RemoveAt(0);
				}
			}
		}

		private void RemoveConstraintInfoIfEmpty()
		{
			if (m_constraints.Count == 1)
			{
				ConstraintInfo ci = m_constraints[0];
				// The constraint entry is removed only when expression, condition and error
				// description are all blank or whitespace.
				if ((ci.Expression == null || ci.Expression.Trim().Length == 0) &&
					(ci.Condition == null || ci.Condition.Trim().Length == 0) &&
					(ci.ErrorDescription == null || ci.ErrorDescription.Trim().Length == 0))
				{
					m_constraints.RemoveAt(0);
				}
			}
		}
		#endregion

		#region ** public properties
		/// <summary>
		/// Gets or sets the name of the field.
		/// </summary>
		[XmlAttribute]
		[LocalizedDescription("Field.Name", "Gets or sets the name of the field.")]
		[LocalizedCategory("Data")]
		[Browsable(false)]
		#region ** property Name
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				// The reference field is renamed as well, and the local name is then set
				// regardless, so both end up with the same name.
				if (m_allowSetRefField && m_refField != null)
					m_refField.Name = value;
				m_name = value;
				// Notification comes after the new name is stored, so listeners see the updated
				// name.
				SchemaManager.NotifyFieldRenamed(this);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the type of field data.
		/// </summary>
		[LocalizedDescription("Field.Type", "Gets or sets the type of field data.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Data")]
		#region ** property Type
		public System.Type Type
		{
			get
			{
				// The getter follows the reference field even when m_allowSetRefField is false, so
				// a referencing field always shows the referenced field's type.
				if (m_refField != null)
					return m_refField.Type;
				return m_type;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.Type = value;
				// The local type is written only when there is no reference field, so setting it
				// on a referencing field never changes what the getter returns.
				if (m_refField == null)
				{
					m_type = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion
		[XmlAttribute]
		[Editor(typeof(FieldTypeEditor), typeof(UITypeEditor))]
		[LocalizedCategory("Data")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[LocalizedDescription("Field.Type", "Gets or sets the type of field data.")]
		#region ** property DataType
		/// <summary>
		/// Gets or sets a DataType associated with the field.
		/// </summary>
		public string DataType
		{
			get
			{
				return FieldTypes.DotNetFieldTypes.GetTypeNameFor(Type);
			}
			set
			{
				// A name the type list does not know sets Type to null instead of throwing.
				object type = FieldTypes.DotNetFieldTypes.GetTypeByName(value);
				Type = type == null ? null : (System.Type)type;
			}
		}
		#endregion

		/// <summary>
		/// For internal use by the component.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(string), "Variant")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		#region ** property OleDbDataType
		public virtual string OleDbDataType
		{
			get
			{
				// A value of -1, or any number that is not an OleDbType member, is shown as
				// "Variant".
				if (!Enum.IsDefined(typeof(System.Data.OleDb.OleDbType), m_nativeDbType))
					return "Variant";
				else
					return FieldTypes.OleDbFieldTypes.GetTypeNameFor(
						Enum.ToObject(typeof(System.Data.OleDb.OleDbType), m_nativeDbType)
					);
			}
			set
			{
				object dt = FieldTypes.OleDbFieldTypes.GetTypeByName(value);
				// A name the OleDb type list does not recognise resets the native type to -1,
				// which reads back as "Variant".
				m_nativeDbType = dt == null ? -1 : (int)(System.Data.OleDb.OleDbType)dt;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the field data type as a native data type of the underlying database.
		/// </summary>
		[LocalizedDescription("Field.NativeDbType", "Gets or sets the field data type as a native data type of the underlying database.")]
		[XmlAttribute]
		[TypeConverter(typeof(FieldNativeDbTypeConverter))]
		[DefaultValue(-1)]
		[LocalizedCategory("Misc")]
		#region ** property NativeDbType
		public virtual int NativeDbType
		{
			get
			{
				return m_nativeDbType;
			}
			set
			{
				m_nativeDbType = value;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the field belongs to the table’s primary key.
		/// </summary>
		[LocalizedDescription("Field.PrimaryKey", "Gets or sets a value indicating whether the field belongs to the table’s primary key.")]
		[XmlAttribute]
		[DefaultValue(false)]
		[LocalizedCategory("Data")]
		#region ** property PrimaryKey
		public virtual bool PrimaryKey
		{
			get
			{
				// In the base class the key flag lives only on the reference field. With no
				// reference field, or with forwarding disabled, this is always false and
				// assignments are discarded.
				return m_allowSetRefField && m_refField != null &&
					m_refField.PrimaryKey;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.PrimaryKey = value;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the caption of the field.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[XmlAttribute]
		[DefaultValue(typeof(string), "")]
		[Browsable(false)]
		#region ** property Caption
		public string Caption
		{
			get
			{
				return m_caption;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.Caption = value;
				m_caption = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether null or empty string values are allowed in this field.
		/// </summary>
		[DefaultValue(true)]
		[XmlAttribute]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.AllowDbNull", "Gets or sets a value indicating whether null or empty string values are allowed in this field.")]
		#region ** property AllowDbNull
		public virtual bool AllowDbNull
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.AllowDbNull;
				return m_allowDbNull;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.AllowDbNull = value;
				m_allowDbNull = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets the effective value of the AllowDbNull property at run time.
		/// </summary>
		[LocalizedDescription("Field.EffectiveAllowDbNull", "Gets the effective value of the AllowDbNull property at run time.")]
		[Browsable(false)]
		[LocalizedCategory("Misc")]
		#region ** property EffectiveAllowDbNull
		public bool EffectiveAllowDbNull
		{
			get
			{
				// A reference field that disallows nulls wins, even when forwarding is disabled.
				// The check recurses through the whole chain of reference fields.
				if (m_refField != null && !m_refField.EffectiveAllowDbNull)
					return false;
				return AllowDbNull;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the values of this field in each row must be unique.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.Unique", "Gets or sets a value indicating whether the values of this field in each row must be unique.")]
		#region ** property Unique
		public virtual bool Unique
		{
			get
			{
				if (m_refField != null)
					return m_refField.Unique;
				return m_unique;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.Unique = value;
				if (m_refField == null)
				{
					m_unique = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the field automatically receives an incremented value for a new row added to the table.
		/// </summary>
		[DefaultValue(AutoIncrementEnum.None)]
		[XmlAttribute]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.AutoIncrement", "Gets or sets a value indicating whether the field automatically receives an incremented value for a new row added to the table.")]
		#region ** property AutoIncrement
		public virtual AutoIncrementEnum AutoIncrement
		{
			get
			{
				if (m_refField != null)
					return m_refField.AutoIncrement;
				return m_autoIncrement;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.AutoIncrement = value;
				if (m_refField == null)
				{
					m_autoIncrement = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the starting value for a field with AutoIncrement value other than None.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(1L)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.AutoIncrementSeed", "Gets or sets the starting value for a field with AutoIncrement value other than None.")]
		#region ** property AutoIncrementSeed
		public virtual long AutoIncrementSeed
		{
			get
			{
				if (m_refField != null)
					return m_refField.AutoIncrementSeed;
				// A ClientAndServer field reports -1 here whatever seed was stored, and the stored
				// seed is kept, so switching the mode back brings the earlier value back.
				if (m_autoIncrement == AutoIncrementEnum.ClientAndServer)
					return -1;
				return m_autoIncrementSeed;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.AutoIncrementSeed = value;
				if (m_refField == null)
				{
					m_autoIncrementSeed = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the name of a sequence database object used (with Oracle) for autoincrement on the server.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof(string), "")]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.AutoIncrementSequenceName", "Gets or sets the name of a sequence database object used (with Oracle) for autoincrement on the server.")]
		#region ** property AutoIncrementSequenceName
		public virtual string AutoIncrementSequenceName
		{
			get
			{
				if (m_refField != null)
					return m_refField.AutoIncrementSequenceName;
				return m_autoIncrementSequenceName;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.AutoIncrementSequenceName = value;
				if (m_refField == null)
				{
					m_autoIncrementSequenceName = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the increment for a field with AutoIncrement value other than None.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(1L)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.AutoIncrementStep", "Gets or sets the increment for a field with AutoIncrement value other than None.")]
		#region ** property AutoIncrementStep
		public virtual long AutoIncrementStep
		{
			get
			{
				if (m_refField != null)
					return m_refField.AutoIncrementStep;
				// A ClientAndServer field reports -1 here whatever step was stored, and the stored
				// step is kept, so switching the mode back brings the earlier value back.
				if (m_autoIncrement == AutoIncrementEnum.ClientAndServer)
					return -1;
				return m_autoIncrementStep;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.AutoIncrementStep = value;
				if (m_refField == null)
				{
					m_autoIncrementStep = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the maximum length of a string field, in characters.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(0)]
		[LocalizedCategory("Misc")]
		[LocalizedDescription("Field.MaxLength", "Gets or sets the maximum length of a string field, in characters.")]
		#region ** property MaxLength
		public virtual int MaxLength
		{
			get
			{
				if (m_refField != null)
					return m_refField.MaxLength;
				return m_maxLength;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.MaxLength = value;
				if (m_refField == null)
				{
					m_maxLength = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the maximum number of digits used to represent the field value.
		/// </summary>
		[XmlAttribute]
		[DefaultValue((byte)0)]
		[LocalizedCategory("Misc")]
		[LocalizedDescription("Field.Precision", "Gets or sets the maximum number of digits used to represent the field value.")]
		#region ** property Precision
		public virtual byte Precision
		{
			get
			{
				if (m_refField != null)
					return m_refField.Precision;
				return m_precision;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.Precision = value;
				if (m_refField == null)
				{
					m_precision = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the number of decimal places to in the field value.
		/// </summary>
		[LocalizedDescription("Field.Scale", "Gets or sets the number of decimal places to in the field value.")]
		[XmlAttribute]
		[DefaultValue((byte)0)]
		[LocalizedCategory("Misc")]
		#region ** property Scale
		public virtual byte Scale
		{
			get
			{
				if (m_refField != null)
					return m_refField.Scale;
				return m_scale;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.Scale = value;
				if (m_refField == null)
				{
					m_scale = value;
					SchemaManager.NotifySchemaDirty(m_schema);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the default value for the field when creating new rows.
		/// </summary>
		[TypeConverter(typeof(StringConverter))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("Field.DefaultValue", "Gets or sets the default value for the field when creating new rows.")]
		[LocalizedCategory("Data")]
		#region ** property DefaultValue
		public object DefaultValue
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.DefaultValue;
				// The stored default is converted lazily to the field's current type and the
				// result is cached back into the field, so a getter call can change state. If the
				// conversion throws, the default is dropped to null rather than passed on.
				// Example: a default of "5" on an Int32 field becomes the boxed int 5 on first
				// read.
				if (m_type != null && m_defaultValue != null && m_defaultValue.GetType() != m_type)
				{
					try
					{
						m_defaultValue = System.Convert.ChangeType(m_defaultValue, m_type);
					}
					catch
					{
						m_defaultValue = null;
					}
				}
				return m_defaultValue;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.DefaultValue = value;
				m_defaultValue = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the default value for this field.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(typeof(string), "")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[XmlAttribute]
		#region ** property DefaultValueString
		public string DefaultValueString
		{
			get
			{
				// This reads the raw stored value, so it may not yet reflect the conversion that
				// the DefaultValue getter performs.
				if (m_defaultValue == null)
					return "";
				else
					return m_defaultValue.ToString();
			}
			set
			{
				try
				{
					if (m_allowSetRefField && m_refField != null)
						m_refField.DefaultValue = value;
					// An empty string clears the default. Otherwise the text is converted to the
					// field type when that type is known. A failed conversion is swallowed and
					// leaves the previous default in place.
					if (value == "")
						m_defaultValue = null;
					else if (m_type != null)
						m_defaultValue = System.Convert.ChangeType(value, m_type);
					else
						m_defaultValue = value;
				}
				catch
				{ }
			}
		}
		#endregion

		/// <summary>
		/// For internal use by the designer.
		/// </summary>
		/// <internal />
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		#region ** internal property Connection
		public virtual Connection Connection
		{
			get
			{
				return null;
			}
		}
		#endregion

		internal virtual TableViewField TargetDEntityField
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether modifications to field values are allowed.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		[LocalizedDescription("Field.ReadOnly", "Gets or sets a value indicating whether modifications to field values are allowed.")]
		[LocalizedCategory("Data")]
		#region ** property ReadOnly
		public virtual bool ReadOnly
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.ReadOnly;
				return m_readOnly;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.ReadOnly = value;
				m_readOnly = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets the effective value of the ReadOnly property at run time.
		/// </summary>
		[LocalizedDescription("Field.EffectiveReadOnly", "Gets the effective value of the ReadOnly property at run time.")]
		[Browsable(false)]
		[LocalizedCategory("Misc")]
		#region ** property EffectiveReadOnly
		public virtual bool EffectiveReadOnly
		{
			get
			{
				// This requires m_baseEntity, so it can only be used on a field created with a
				// table or attached to one.
				return ReadOnly || m_baseEntity.EffectiveReadOnly;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether modifications to field values are allowed only in newly added rows.
		/// </summary>
		[LocalizedDescription("Field.ReadOnlyUnlessNew", "Gets or sets a value indicating whether modifications to field values are allowed only in newly added rows.")]
		[XmlAttribute]
		[DefaultValue(false)]
		[LocalizedCategory("Data")]
		#region ** property ReadOnlyUnlessNew
		public virtual bool ReadOnlyUnlessNew
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.ReadOnlyUnlessNew;
				return m_readOnlyUnlessNew;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.ReadOnlyUnlessNew = value;
				m_readOnlyUnlessNew = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets the effective value of the ReadOnlyUnlessNew property at run time.
		/// </summary>
		[Browsable(false)]
		[LocalizedDescription("Field.EffectiveReadOnlyUnlessNew", "Gets the effective value of the ReadOnlyUnlessNew property at run time.")]
		[LocalizedCategory("Misc")]
		#region ** property EffectiveReadOnlyUnlessNew
		public virtual bool EffectiveReadOnlyUnlessNew
		{
			get
			{
				// This uses the local flag, not the ReadOnlyUnlessNew getter, so a reference
				// field's setting is not consulted here.
				return EffectiveReadOnly || m_readOnlyUnlessNew;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the expression producing the result of a calculation.
		/// </summary>
		[DefaultValue(typeof(string), "")]
		[LocalizedDescription("Field.CalculationExpression", "Gets or sets the expression producing the result of a calculation.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedCategory("Data")]
		#region ** property CalculationExpression
		public string CalculationExpression
		{
			get
			{
				// With no calculation entry this reads as an empty string rather than null, and no
				// entry is created.
				if (GetFirstFieldCalculationInfo(false) != null)
					return GetFirstFieldCalculationInfo(false).Expression;
				return "";
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.CalculationExpression = value;
				// This runs after the forwarded assignment, so with forwarding enabled the write
				// lands on the reference field's entry a second time and any cleanup then applies
				// to this field's own list.
				GetFirstFieldCalculationInfo(true).Expression = value;
				RemoveFieldCalculationInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets an optional boolean expression defining applicability of a calculation.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(typeof(string), "")]
		[LocalizedDescription("Field.CalculationCondition", "Gets or sets an optional boolean expression defining applicability of a calculation.")]
		[LocalizedCategory("Data")]
		#region ** property CalculationCondition
		public string CalculationCondition
		{
			get
			{
				if (GetFirstFieldCalculationInfo(false) != null)
					return GetFirstFieldCalculationInfo(false).Condition;
				return "";
			}
			set
			{
				GetFirstFieldCalculationInfo(true).Condition = value;
				RemoveFieldCalculationInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether calculation triggers the same events as field modification by the user.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(false)]
		[BrowsableAttribute(false)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("Field.CalculationFireEvent", "Gets or sets a value indicating whether calculation triggers the same events as field modification by the user.")]
		#region ** property CalculationFireEvent
		public bool CalculationFireEvent
		{
			get
			{
				// With no calculation entry this is false, and no entry is created.
				return GetFirstFieldCalculationInfo(false) != null &&
					GetFirstFieldCalculationInfo(false).FireEvent;
			}
			set
			{
				GetFirstFieldCalculationInfo(true).FireEvent = value;
				RemoveFieldCalculationInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the boolean expression used to test a constraint.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(typeof(string), "")]
		[LocalizedDescription("Field.ConstraintExpression", "Gets or sets the boolean expression used to test a constraint.")]
		[LocalizedCategory("Data")]
		#region ** property ConstraintExpression
		public string ConstraintExpression
		{
			get
			{
				// With no constraint entry this reads as an empty string rather than null, and no
				// entry is created.
				if (GetFirstConstraintInfo(false) != null)
					return GetFirstConstraintInfo(false).Expression;
				return "";
			}
			set
			{
				GetFirstConstraintInfo(true).Expression = value;
				RemoveConstraintInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets an optional boolean expression defining applicability of a constraint.
		/// </summary>
		[DefaultValue(typeof(string), "")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("Field.ConstraintCondition", "Gets or sets an optional boolean expression defining applicability of a constraint.")]
		[Browsable(false)]
		[LocalizedCategory("Data")]
		#region ** property ConstraintCondition
		public string ConstraintCondition
		{
			get
			{
				if (GetFirstConstraintInfo(false) != null)
					return GetFirstConstraintInfo(false).Condition;
				return "";
			}
			set
			{
				GetFirstConstraintInfo(true).Condition = value;
				RemoveConstraintInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the string used as the error description in the exception thrown when a constraint is not satisfied.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("Field.ConstraintErrorDescription", "Gets or sets the string used as the error description in the exception thrown when a constraint is not satisfied.")]
		[DefaultValue(typeof(string), "")]
		[Browsable(false)]
		[LocalizedCategory("Data")]
		#region ** property ConstraintErrorDescription
		public string ConstraintErrorDescription
		{
			get
			{
				if (GetFirstConstraintInfo(false) != null)
					return GetFirstConstraintInfo(false).ErrorDescription;
				return "";
			}
			set
			{
				GetFirstConstraintInfo(true).ErrorDescription = value;
				RemoveConstraintInfoIfEmpty();
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets the collection of field constraints, ConstraintInfo objects.
		/// </summary>
		[CollectionElementType(typeof(ConstraintInfo))]
		[LocalizedDescription("Field.Constraints", "Gets the collection of field constraints, ConstraintInfo objects.")]
		[Editor(typeof(ConstraintCollectionEditor), typeof(UITypeEditor))]
		[LocalizedCategory("Data")]
		#region ** property Constraints
		public ConstraintCollection Constraints
		{
			get
			{
				// With forwarding enabled, the reference field's collection is returned, so edits
				// through it change the reference field.
				if (m_allowSetRefField && m_refField != null)
					return m_refField.Constraints;
				return m_constraints;
			}
		}
		#endregion

		/// <summary>
		/// Gets the collection of field calculations, FieldCalculationInfo objects.
		/// </summary>
		[CollectionElementType(typeof(FieldCalculationInfo))]
		[LocalizedDescription("Field.Calculations", "Gets the collection of field calculations, FieldCalculationInfo objects.")]
		[Editor(typeof(CalculationCollectionEditor), typeof(UITypeEditor))]
		[LocalizedCategory("Data")]
		#region ** property Calculations
		public FieldCalculationCollection Calculations
		{
			get
			{
				// With forwarding enabled, the reference field's collection is returned, so edits
				// through it change the reference field.
				if (m_allowSetRefField && m_refField != null)
					return m_refField.Calculations;
				return m_calculations;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether DbNull values of a string field are returned as empty strings.
		/// </summary>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(YesNoDefaultEnum.Default)]
		[LocalizedDescription("Field.ConvertNullToEmpty", "Gets or sets a value indicating whether DbNull values of a string field are returned as empty strings.")]
		#region ** property ConvertNullToEmpty
		public virtual YesNoDefaultEnum ConvertNullToEmpty
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.ConvertNullToEmpty;
				return m_convertNullToEmpty;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.ConvertNullToEmpty = value;
				m_convertNullToEmpty = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether empty strings are stored as DbNull values.
		/// </summary>
		[LocalizedCategory("Data")]
		[XmlAttribute]
		[DefaultValue(YesNoDefaultEnum.Default)]
		[LocalizedDescription("Field.ConvertEmptyToNull", "Gets or sets a value indicating whether empty strings are stored as DbNull values.")]
		#region ** property ConvertEmptyToNull
		public virtual YesNoDefaultEnum ConvertEmptyToNull
		{
			get
			{
				if (m_allowSetRefField && m_refField != null)
					return m_refField.ConvertEmptyToNull;
				return m_convertEmptyToNull;
			}
			set
			{
				if (m_allowSetRefField && m_refField != null)
					m_refField.ConvertEmptyToNull = value;
				m_convertEmptyToNull = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion
		#endregion
	}
	#endregion

	/// <summary>
	/// Abstract base class for fields which belong to a table, e.g. DbTableField.
	/// </summary>
	#region ** abstract class TableField
	public abstract class TableField : Field
	{
		/// <summary>
		/// The table to which the field belongs.
		/// </summary>
		protected Table m_entity;

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="table"></param>
		public TableField(Table table):base(table)
		{
			// Going through AssignTableReference sets the schema and adds the field to the table's
			// Fields during construction.
			AssignTableReference( table);
		}

		/// <summary>
		/// Public empty constructor.
		/// </summary>
		public TableField()
		{
		}

		internal TableField(Table table, string fieldName):base(table)
		{
			// The name is assigned before the table is attached, so the rename notification fires
			// while m_schema is still unset.
			Name = fieldName;
			AssignTableReference( table);
		}

		private void AssignTableReference(Table m_table)
		{
			this.m_entity = m_table;
			// A field built with a null table stays detached: it has no schema, and its change
			// notifications get a null schema.
			if (this.m_entity != null)
			{
				this.m_schema = this.m_entity.Schema;
				// Constructing a field with a table adds it to that table's Fields, so callers
				// must not add it again.
				m_entity.Fields.Add(this);
			}
		}

		internal void SetEntity(Table m_table)
		{
			// Unlike AssignTableReference, this only sets the references and never adds the field
			// to the table's Fields.
			this.m_entity = m_table;
			this.m_baseEntity = m_entity;
			if (this.m_entity != null)
			{
				this.m_schema = this.m_entity.Schema;
			}
		}

		internal TableField CloneForTable(Table tbl)
		{
			// The clone is made by an XML round trip, so only serialized members are copied.
			// Hidden members and references such as the table, the schema and the reference field
			// are not carried over.
			System.IO.MemoryStream writer = new System.IO.MemoryStream();
			System.Xml.XmlTextWriter tempWriter;
			Serializer serializer = new Serializer();
			serializer.Serialize(writer, this, null, out tempWriter);
			// The stream must be rewound before reading, or deserialization would start at the end
			// of what was just written.
			writer.Position = 0;
			TableField temp = (TableField)serializer.Deserialize(writer, GetType());
			tempWriter.Close();
			// The deserialized field is built with the empty constructor, which never adds it to a
			// table. Attaching first sets its table and schema, and the explicit Add then
			// registers it exactly once.
			temp.AttachToTable(tbl);
			tbl.Fields.Add(temp);
			return temp;
		}

		/// <summary>
		/// Returns the name of the field, preceded by the name of its parent table.
		/// </summary>
		/// <returns>The name of the field.</returns>
		public override string ToString()
		{
			// A field attached to a table is shown qualified, for example "Orders.Amount". A
			// detached field shows its bare name.
			if (m_entity != null)
				return m_entity.Name + "." + Name;
			return Name;
		}

		#region ** implementation
		internal virtual void AttachToTable(Table tbl)
		{ 
			// Derived fields override this to do extra setup when attached. The base only sets the
			// table and schema references.
			SetEntity(tbl);
		}

		#endregion

		#region ** public properties
		/// <summary>
		/// Gets the table to which the field belongs.
		/// </summary>
		[Browsable(false)]
		[LocalizedCategory("Data")]
		[LocalizedDescription("TableField.Table", "Gets the table to which the field belongs.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		#region ** property Table
		public Table Table
		{
			get
			{
				return m_entity;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the values of this column are table primary key.
		/// </summary>
		#region ** property PrimaryKey
		[
		DefaultValue(false),
		XmlAttribute
		]
		public override bool PrimaryKey
		{
			get
			{
				return m_primaryKey;
			}
			set
			{
				// With forwarding enabled the reference field's key flag changes too. A key change
				// is reported separately from general schema changes.
				if (m_allowSetRefField && m_refField != null)
					m_refField.PrimaryKey = value;
				m_primaryKey = value;
				SchemaManager.NotifyPrimaryKeyChanged(this);
			}
		}
		#endregion

		#region ** property AllowDbNull
		/// <summary>
		/// Gets or sets a value indicating whether a column allows null values.
		/// </summary>
		[
		DefaultValue(true),
		XmlAttribute
		]
		public override bool AllowDbNull
		{
			get
			{
				// Primary key fields never allow nulls, whatever the stored AllowDbNull value is.
				// The stored value is kept and comes back if the field leaves the key.
				if (m_primaryKey)
					return false;
				return base.AllowDbNull;
			}
			set
			{
				// The stored value is set even for a key field, but the getter keeps reporting
				// false while the field is in the key.
				base.AllowDbNull = value;
			}
		}
		#endregion

		#region ** property Connection
		/// <summary>
		/// For internal use by the designer.
		/// </summary>
		/// <value></value>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Connection Connection
		{
			get
			{
				// Only fields of a DbTable have a connection; all other tables give null.
				DbTable dbEntity = m_entity as DbTable;
				if (dbEntity != null)
					return dbEntity.Connection;
				return null;
			}
		}
		#endregion
		#endregion

		#region Primitives
		private bool m_primaryKey = false;
		#endregion
	}
	#endregion

	#region ** class DbTableField
	/// <summary>
	/// Represents a field of a DbTable which is connected to a database field.
	/// </summary>
	/// <example>
	/// The following sample shows how to add a DbTableField to a DbTable and how to specify the database field which is associated with the table field:
	/// <code>
	/// DbTableField tblField = (DbTableField)dbtblOrders.Fields.AddField("OrderAmount", typeof(double));
	/// tblField.DbFieldName = "[OrderDetail.Quantity]*[OrderDetail.UnitPrice]";
	/// </code>
	/// </example>
	public class DbTableField : TableField
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="table">The table that the field belongs to.</param>
		public DbTableField(Table table) : base(table)
		{
		}

		/// <summary>
		/// Empty constructor.
		/// </summary>
		public DbTableField()
		{
		}

		#region ** public interface
		/// <summary>
		/// Gets a value indicating whether the field is bound to a table field.
		/// </summary>
		public override bool Bound
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the name of the database field this field is based on.
		/// </summary>
		/// <remarks>
		/// The form "[table name.]field name" is expected, where "table name" is the same name as returned by the <see cref="DbTable.TableName"></see> property.
		/// </remarks>
		[LocalizedDescription("DbTableField.DbFieldName", "Gets or sets the name of the database field this field is based on.")]
		[XmlAttribute]
		[Editor(typeof(DbFieldNameEditor), typeof(UITypeEditor))]
		[LocalizedCategory("Data")]
		#region ** property DbFieldName
		public string DbFieldName
		{
			get
			{
				return m_dbFieldName;
			}
			set
			{
				m_dbFieldName = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the value indicating whether the field value in the database can be changed.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		[LocalizedDescription("DbTableField.DataSourceReadOnly", "Gets or sets the value indicating whether the field value in the database can be changed.")]
		[LocalizedCategory("Data")]
		#region ** property DataSourceReadOnly
		public bool DataSourceReadOnly
		{
			get
			{
				return m_dataSourceReadOnly;
			}
			set
			{
				m_dataSourceReadOnly = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets a value indicating whether the field is read only.
		/// </summary>
		[Browsable(false)]
		public override bool EffectiveReadOnlyUnlessNew
		{
			get
			{
				// Values set by the server, or read-only at the source, can never be edited, not
				// even in new rows.
				if (DataSourceReadOnly
					|| AutoIncrement == AutoIncrementEnum.Server
					|| AutoIncrement == AutoIncrementEnum.ClientAndServer)
					return true;
				return base.EffectiveReadOnlyUnlessNew;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the field value is sent to the database (to the server) for update.
		/// </summary>
		[LocalizedDescription("DbTableField.UpdateIgnore", "Gets or sets a value indicating whether the field value is sent to the database (to the server) for update.")]
		[DefaultValue(false)]
		[XmlAttribute]
		[LocalizedCategory("Update")]
		#region ** property UpdateIgnore
		public bool UpdateIgnore
		{
			get
			{
				return m_updateIgnore;
			}
			set
			{
				m_updateIgnore = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the field value is used to locate the database record that is going to be updated.
		/// </summary>
		[LocalizedDescription("DbTableField.UpdateLocate", "Gets or sets a value indicating whether the field value is used to locate the database record that is going to be updated.")]
		[DefaultValue(true)]
		[XmlAttribute]
		[LocalizedCategory("Update")]
		#region ** property UpdateLocate
		public bool UpdateLocate
		{
			get
			{
				return m_updateLocate;
			}
			set
			{
				m_updateLocate = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the field value is set in the database record.
		/// </summary>
		[DefaultValue(FieldUpdateSetModeEnum.IfChanged)]
		[LocalizedCategory("Update")]
		[LocalizedDescription("DbTableField.UpdateSet", "Gets or sets a value indicating whether the field value is set in the database record.")]
		[XmlAttribute]
		#region ** property UpdateSet
		public FieldUpdateSetModeEnum UpdateSet
		{
			get
			{
				return m_updateSet;
			}
			set
			{
				m_updateSet = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the field value is refreshed, retrieved from the database after updating the database record.
		/// </summary>
		[DefaultValue(true)]
		[XmlAttribute]
		[LocalizedCategory("Update")]
		[LocalizedDescription("DbTableField.UpdateRefresh", "Gets or sets a value indicating whether the field value is refreshed, retrieved from the database after updating the database record.")]
		#region ** property UpdateRefresh
		public bool UpdateRefresh
		{
			get
			{
				return m_updateRefresh;
			}
			set
			{
				m_updateRefresh = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}
		#endregion
		#endregion

		#region ** implementation
		/// <summary>
		/// The implementation of the DbFieldName property.
		/// </summary>
		private string m_dbFieldName = "";

		/// <summary>
		/// The implementation of the DataSourceReadOnly property.
		/// </summary>
		private bool m_dataSourceReadOnly = false;

		/// <summary>
		/// The implementation of the UpdateIgnore property.
		/// </summary>
		private bool m_updateIgnore = false;

		/// <summary>
		/// The implementation of the UpdateLocate property.
		/// </summary>
		private bool m_updateLocate = true;

		/// <summary>
		/// The implementation of the UpdateSet property.
		/// </summary>
		private FieldUpdateSetModeEnum m_updateSet = FieldUpdateSetModeEnum.IfChanged;

		/// <summary>
		/// The implementation of the UpdateRefresh property.
		/// </summary>
		private bool m_updateRefresh = true;
		#endregion
	}
	#endregion
}
