/*
 * Defines a table built from other tables. Each instance created with a schema owns a
 * CompositeTableDef built around itself, and that definition receives the schema before the base
 * Table attaches its fields. Read-only state comes from the definition's table views. A static
 * type map lets definition types be encoded under short or namespace-qualified names. Three update
 * settings are overridden only to hide them from property grids and editors, while keeping the
 * base behaviour.
 */
namespace C1.Data.SchemaObjects
{
	using System;
	using System.Drawing.Design;    
	using C1.Util.Localization;
	using System.ComponentModel;
	using C1.Util.Xml.Serialization;
	using System.Xml.Serialization;
	using App.Data;

	public class CompositeTable : Table, IMemberTypeEncoder
	{		
		#region MemberTypeEncoderHelper
		/// <summary>
		/// Shared by all instances and filled once by the static constructor, which maps each
		/// definition type from two names: a short one and a namespace-qualified one.
		/// </summary>
		private static MemberTypeEncoderHelper _encoderHelper;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string TypeToString(object o)
		{
			return _encoderHelper.TypeToString(o);
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public Type StringToType(string str)
		{
			return _encoderHelper.StringToType(str);
		}
		#endregion
		
		private CompositeTableDef _compositeTableDef;
		private bool _allowMultipleConnections = false;

		public CompositeTable(Schema schema, C1DataRow userObjPrototype) : base(schema, userObjPrototype)
		{
			this._compositeTableDef = new CompositeTableDef(this);
		}

		public CompositeTable(Schema schema) : base(schema)
		{
			this._compositeTableDef = new CompositeTableDef(this);
		}

		/// <summary>
		/// Leaves the definition unset, so one must be assigned through CompositeTableDef before
		/// AttachToSchema or EffectiveReadOnly reads it.
		/// </summary>
		public CompositeTable()
		{
		}	
		
		internal override void AttachToSchema(Schema schema)
		{
			// The definition gets the schema first; the base then stores the schema and attaches
			// every field to this table.
			this._compositeTableDef.SetSchema(schema);
			base.AttachToSchema(schema);
		}

		[LocalizedDescription("CompositeTable.CompositeTableDef", "Gets the composite table definition diagram.")]
		[TypeSerialization(TypeSerialization.Custom)]
		[LocalizedCategory("Schema")]
		[Browsable(false)]
		public CompositeTableDef CompositeTableDef
		{
			get
			{
				return this._compositeTableDef;
			}
			set
			{
				this._compositeTableDef = value;
			}
		}
		
		[Browsable(false)]
		public override bool EffectiveReadOnly
		{
			get
			{
				// An explicit ReadOnly wins. Otherwise the table is writable as soon as one view
				// is writable. For example, view A read-only and view B writable gives false, and
				// with no views the loop is skipped and the result is true.
				if (this.ReadOnly)
					return true;

				foreach (TableView tv in _compositeTableDef.TableViews)
				{
					if (!tv.EffectiveReadOnly)
						return false;
				}
				return true;
			}
		}
		
		[LocalizedCategory("Data")]
		[DefaultValue(false)]
		[LocalizedDescription("CompositeTable.AllowMultipleConnections", "Gets or sets a value indicating whether constituent tables are allowed to use different connections.")]
		[XmlAttribute]
		public bool AllowMultipleConnections
		{
			get
			{
				return _allowMultipleConnections;
			}
			set
			{
				_allowMultipleConnections = value;
			}
		}

		/// <summary>
		/// These overrides only forward to Table; they change the attributes so the setting is
		/// hidden from the property grid and from editors.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(TableUpdateLocateModeEnum.PrimaryKeyAndChangedFields)]
		[XmlAttribute]
		public override TableUpdateLocateModeEnum UpdateLocateMode
		{
			get
			{
				return base.UpdateLocateMode;
			}
			set
			{
				base.UpdateLocateMode = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(TableUpdateRefreshModeEnum.IfPossible)]
		[XmlAttribute]
		public override TableUpdateRefreshModeEnum UpdateRefreshMode
		{
			get
			{
				return base.UpdateRefreshMode;
			}
			set
			{
				base.UpdateRefreshMode = value;
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(true)]
		[XmlAttribute]
		public override bool IgnoreDeleteError
		{
			get
			{
				return base.IgnoreDeleteError;
			}
			set
			{
				base.IgnoreDeleteError = value;
			}
		}

		static CompositeTable()
		{
			_encoderHelper = new MemberTypeEncoderHelper(new object[,]{
					{typeof(DataSetDef), "DataSetDef"},
					{typeof(DataSetDef), "C1.Data.DataSetDef"},
					{typeof(CompositeTableDef), "CompositeTableDef"},
					{typeof(CompositeTableDef), "C1.Data.CompositeTableDef"}
			});
		}
	}
}
