namespace C1.Data.SchemaObjects
{
	using System.ComponentModel;
	using System.Xml.Serialization;
	using System.Data;
	using System.Data.Common;
	using System.Data.OleDb;
	using App.Data;
	using ConstraintCollection = App.Data.ConstraintCollection;
	using C1.Util;
	using C1.Util.Localization;
	using C1.Util.Xml.Serialization;
	using System.Windows.Forms;
	using System.Xml;
	using System.Drawing.Design;

	/// <summary>
	/// Base class for Table and CompositeTable classes.
	/// </summary>
	public abstract class BaseTable
	{
		//--------------------------------------------
		//----- fields -------------------------------

		/// <summary>
		/// For internal use only: the schema the table belongs to.
		/// </summary>
		protected Schema			m_schema = null;
		/// <summary>
		/// A null prototype is allowed. The constructor that takes only a schema, and the
		/// parameterless one, both leave it null.
		/// </summary>
		private C1DataRow	m_userObjPrototype = null;					// prototype from which new objects are made
		
		private bool			m_allowAddNew = true;
		private bool			m_allowDelete = true;
		private bool			m_readOnly = false;
		
		private ConstraintCollection m_recordConstraints = new ConstraintCollection();
		private ConstraintCollection m_fieldConstraints = new ConstraintCollection();

		//---------------------------------------------
		//----- instance construction and destruction -

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="schema">Schema the BaseTable belongs to.</param>
		/// <param name="userObjPrototype">Prototype of row to be associated with this table.</param>
		protected BaseTable(Schema schema, C1DataRow userObjPrototype)
		{
			m_schema = schema;
			m_userObjPrototype = userObjPrototype;
		}

		/// <summary>
		/// Constructor (for the Schema Designer only).
		/// </summary>
		/// <param name="schema">Schema the BaseTable belongs to.</param>
		protected BaseTable(Schema schema)
		{
			m_schema = schema;
		}

		/// <summary>
		/// this constructor is only required for the designer serializer to build a table
		/// </summary>
		protected BaseTable()
		{
		}

		/// <summary>
		/// Unlike the property setters, this does not mark the schema dirty. It is used only to
		/// attach a schema.
		/// </summary>
		internal void SetSchema(Schema schema)
		{
			m_schema = schema;
		}

		#region Public instance properties

		//---------------------------------------------
		//----- table ADO.NET properties		--------

		/// <summary>
		/// Gets or sets a value indicating whether modifying table data is allowed.
		/// </summary>
		[LocalizedDescription("BaseTable.ReadOnly", "Gets or sets a value indicating whether modifying table data is allowed.")]
		[LocalizedCategory("Data")]
		[DefaultValue(false)]
		[XmlAttribute()]
		public bool ReadOnly
		{
			get
			{
				return m_readOnly;
			}
			set
			{
				m_readOnly = value;
				// Every setter marks the owning schema dirty after storing the value. Before
				// SetSchema runs, m_schema is null, and null is what gets passed.
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		/// Gets the effective value of the ReadOnly property at run time.
		/// </summary>
		[Browsable(false)]
		[LocalizedDescription("BaseTable.EffectiveReadOnly", "Gets the effective value of the ReadOnly property at run time.")]
		[LocalizedCategory("Misc")]
		public virtual bool EffectiveReadOnly
		{
			get
			{
				return ReadOnly;
			}
		}

		/// <summary>
		///	Gets or sets a value indicating whether adding new rows to the table is allowed.
		/// </summary>
		[XmlAttribute()]
		[LocalizedDescription("BaseTable.AllowAddNew", "Gets or sets a value indicating whether adding new rows to the table is allowed.")]
		[LocalizedCategory("Data")]
		[DefaultValue(true)]
		public virtual bool AllowAddNew
		{
			get
			{
				return m_allowAddNew;
			}
			set
			{
				m_allowAddNew = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		///	Gets the effective value of the AllowAddNew property at run time.
		/// </summary>
		[Browsable(false)]
		[LocalizedDescription("BaseTable.EffectiveAllowAddNew", "Gets the effective value of the AllowAddNew property at run time.")]
		[LocalizedCategory("Misc")]
		public virtual bool EffectiveAllowAddNew
		{
			get
			{
				// ReadOnly overrides the permission. A read-only table reports false here even
				// when AllowAddNew is true. Subclasses that override EffectiveReadOnly change this
				// result as well.
				return AllowAddNew && !EffectiveReadOnly;
			}
		}

		/// <summary>
		///	Gets or sets a value indicating whether deleting rows from the table is allowed.
		/// </summary>
		[XmlAttribute()]
		[LocalizedDescription("BaseTable.AllowDelete", "Gets or sets a value indicating whether deleting rows from the table is allowed.")]
		[LocalizedCategory("Data")]
		[DefaultValue(true)]
		public virtual bool AllowDelete
		{
			get
			{
				return m_allowDelete;
			}
			set
			{
				m_allowDelete = value;
				SchemaManager.NotifySchemaDirty(m_schema);
			}
		}

		/// <summary>
		///	Gets the effective value of the AllowDelete property at run time.
		/// </summary>
		[Browsable(false)]
		[LocalizedDescription("BaseTable.EffectiveAllowDelete", "Gets the effective value of the AllowDelete property at run time.")]
		[LocalizedCategory("Misc")]
		public virtual bool EffectiveAllowDelete
		{
			get
			{
				// Uses the same rule as EffectiveAllowAddNew: deletion is allowed only when
				// AllowDelete is true and the table is not effectively read-only.
				return AllowDelete && !EffectiveReadOnly;
			}
		}

		/// <summary>
		///	Gets a collection of record level constraints.
		/// </summary>
		[CollectionElementType(typeof(ConstraintInfo))]
		[LocalizedDescription("BaseTable.ConstraintsRecordLevel", "Gets the collection of record level constraints.")]
		[LocalizedCategory("Data")]
		[Editor(typeof(C1.Data.Designer.ConstraintCollectionEditor), typeof(UITypeEditor))]
		public virtual ConstraintCollection ConstraintsRecordLevel
		{
			get
			{
				return m_recordConstraints;
			}
		}

		/// <summary>
		///	Gets a collection of field level constraints.
		/// </summary>
		[CollectionElementType(typeof(ConstraintInfo))]
		[LocalizedDescription("BaseTable.ConstraintsFieldLevel", "Gets the collection of field level constraints.")]
		[LocalizedCategory("Data")]
		[Editor(typeof(C1.Data.Designer.ConstraintCollectionEditor), typeof(UITypeEditor))]
		public virtual ConstraintCollection ConstraintsFieldLevel
		{
			get
			{
				return m_fieldConstraints;
			}
		}

		#endregion

		#region Public static and instance properties

		/// <summary>
		///	Gets or sets the table name.
		/// </summary>
		[XmlAttribute()]
		[LocalizedDescription("BaseTable.Name", "Gets or sets the table name.")]
		[LocalizedCategory("Data")]
		public abstract string Name
		{
			get;
			set;
		}
		#endregion

		#region Internal static and instance properties

		internal C1DataRow UserDataRow
		{
			get
			{
				return m_userObjPrototype;
			}
			set
			{
				m_userObjPrototype = value;
			}
		}

		internal virtual bool EffectiveAutoEndAddNew
		{
			get 
			{ 
				// The base class always reports false. Only an override can turn this on.
				return false;
			}
		}

		#endregion

		#region Primary key

		/// <summary>
		/// Gets the name(s) of the table primary key field(s).
		/// </summary>
		[LocalizedDescription("BaseTable.PrimaryKey", "Gets the name(s) of the table primary key field(s).")]
		[LocalizedCategory("Data")]
		public abstract string PrimaryKey
		{
			get;
		}
		#endregion
	}
}
