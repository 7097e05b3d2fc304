/*
 * Describes a connection to any .NET data provider whose assembly and type names are supplied at
 * run time through a CustomProviderInfo object. Init reads those names, loads the assembly by
 * partial name and caches the provider's connection, command, adapter and native-type-enum types,
 * plus the parameterless constructors and the native type property. Every member that needs a
 * provider type calls Init first, and loading happens once. CustomProviderInfo holds the names and
 * the parameter-name format strings, points back to its owning connection, and marks that
 * connection's schema dirty whenever one of its properties changes.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using C1.Util;
using C1.Util.Localization;
using App.Data;

namespace C1.Data.SchemaObjects
{
	//This class is definition of connection.
	public class C1CustomConnection : Connection
	{
		#region Fields
		#region Local cached copies of information from CustomProviderInfo object
		/// <summary>
		/// Filled by Init from CustomProviderInfo; a non-null connection constructor means loading
		/// is complete.
		/// </summary>
		private ConstructorInfo _customConnectionConstructor = null;
		private ConstructorInfo _customParameterConstructor = null;
		private PropertyInfo _nativeTypePropertyInfo;
		private Type _nativeTypeType;
		private Type _dataAdapterType;
		private Type _commandType;
		private Type _connectionType;
		#endregion

		/// <summary>
		/// The provider description this connection owns; the constructors and the
		/// CustomProviderInfo setter link it back to this connection.
		/// </summary>
		private CustomProviderInfo _customProviderInfo;
		#endregion

		#region Construction
		public C1CustomConnection(Schema schema) : base(schema)
		{
			// Passing this lets the info's property setters find the schema they have to mark
			// dirty.
			_customProviderInfo = new CustomProviderInfo(this);
		}

		public C1CustomConnection() : base()
		{
			_customProviderInfo = new CustomProviderInfo(this);
		}
		#endregion

		#region Overriden methods of extended class (ADODB.Connection)
		internal override IDbConnection CreateInternalDbConnection()
		{
			Init();
			return _customConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbConnection CreateDbConnection()
		{
			Init();
			return _customConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbDataParameter CreateParameter()
		{
			Init();
			return _customParameterConstructor.Invoke(null) as IDbDataParameter;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type GetNativeDbTypeEnum()
		{
			Init();
			return _nativeTypeType;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type)
		{
			Init();
			object nativeType = null;
			// Enum.IsDefined checks that the number is a declared member of the provider's enum;
			// for example 5 is converted to the member with value 5 only if the enum declares it.
			if (_nativeTypeType != null && Enum.IsDefined(_nativeTypeType, nativeDbType))
				nativeType = Enum.ToObject(_nativeTypeType, nativeDbType);

			// The fallback covers three cases: there is no native enum, the value is not defined,
			// or the native type property was not found. It maps the CLR type to a DbType and
			// leaves the parameter untouched when the result is DbType.Object.
			if (nativeType == null || _nativeTypePropertyInfo == null)
			{
				DbType dbType = FieldTypes.StdTypeToDbType(type);
				if (dbType != DbType.Object)
					param.DbType = dbType;
			}
			else
				_nativeTypePropertyInfo.SetValue(param, nativeType, null);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override int GetNativeDbTypeFromInternalType(string intTypeName)
		{
			// Custom providers have no mapping from internal type names, so -1 is returned for
			// every name.
			return -1;
		}

		protected override void InitSqlInfo() { }

		protected internal override string GetSqlParamName(int paramNum, string paramName)
		{
			// The format receives the number as an invariant string in {0} and the name in {1}.
			// With "@{1}" and name "Id" the result is "@Id"; with the default "?" every parameter
			// becomes "?". An empty format uses the base naming.
			string format = this.CustomProviderInfo.SqlParameterNameFormat;
			if (format.Length > 0)
				return string.Format(format, paramNum.ToString(System.Globalization.CultureInfo.InvariantCulture), paramName);

			return base.GetSqlParamName(paramNum, paramName);
		}

		protected internal override string GetFullParamName(int paramNum, string paramName)
		{
			// For example, the default "Param{0}" with paramNum 3 gives "Param3".
			string format = this.CustomProviderInfo.ParameterNameFormat;
			if (format.Length > 0)
				return string.Format(format, paramNum.ToString(System.Globalization.CultureInfo.InvariantCulture), paramName);

			return base.GetFullParamName(paramNum, paramName);
		}

		#endregion

		#region Private methods
		void Init()
		{
			if (_customConnectionConstructor != null)
				return;

			CustomProviderInfo info = this.CustomProviderInfo;
			// Without provider info, Init returns without loading, so the cached fields stay null.
			if (info == null)
				return;
			if (info.AssemblyName.Length == 0)
				throw new DbAccessException(MessageStrings.DataProviderDllNameMissing);

			// LoadWithPartialName returns null when no assembly matches, which is reported
			// together with the requested name.
			Assembly asm = Assembly.LoadWithPartialName(info.AssemblyName);
			if (asm == null)
				throw new DbAccessException(MessageStrings.DataProviderDllNotFound + info.AssemblyName);

			_connectionType = asm.GetType(info.ConnectionTypeName, false);
			Type parameterType = asm.GetType(info.ParameterTypeName, false);
			// The native type enum and adapter are optional; a null enum makes SetNativeDbType
			// fall back to DbType.
			_nativeTypeType = asm.GetType(info.NativeTypeTypeName, false);
			_dataAdapterType = asm.GetType(info.DataAdapterTypeName, false);
			_commandType = asm.GetType(info.CommandTypeName, false);

			// The connection, command and parameter types are required. An exception here leaves
			// the connection constructor null, so a later call retries the load.
			if (_connectionType == null)
				throw new DbAccessException(MessageStrings.ConnectionTypeNotFound + info.ConnectionTypeName);
			if (_commandType == null)
				throw new DbAccessException(MessageStrings.CommandTypeNotFound + info.CommandTypeName);
			if (parameterType == null)
				throw new DbAccessException(MessageStrings.ParameterTypeNotFound + info.ParameterTypeName);

			_customConnectionConstructor = _connectionType.GetConstructor(Type.EmptyTypes);
			_customParameterConstructor = parameterType.GetConstructor(Type.EmptyTypes);
			// GetProperty gives null when the parameter type has no property with this name, and
			// SetNativeDbType then falls back to DbType.
			_nativeTypePropertyInfo = parameterType.GetProperty(info.ParameterNativeTypeProperty);
		}
		#endregion

		#region Public properties
		[LocalizedCategory("Data")]
		[LocalizedDescription("C1CustomConnection.CustomProviderInfo", "Gets the CustomProviderInfo object containing information necessary to access a generic .NET data provider.")]
		public CustomProviderInfo CustomProviderInfo
		{
			get { return _customProviderInfo; }
			set
			{
				// Init does not run again after a successful load, so types cached from an earlier
				// info object stay in use after the info is replaced.
				_customProviderInfo = value;
				if (_customProviderInfo != null)
					_customProviderInfo.OwningConnection = this;
			}
		}

		public override ConnectionTypeEnum ConnectionType
		{
			get { return ConnectionTypeEnum.Custom; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string ConnectionTypeName
		{
			get { return MessageStrings.CustomProviderName; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type DataAdapterType
		{
			// May be null, because the adapter type name is optional in Init.
			get { Init(); return _dataAdapterType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type CommandCompType
		{
			get { Init(); return _commandType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type ConnectionCompType
		{
			get { Init(); return _connectionType; }
		}
		#endregion
	}

	// This class is used to hold information necessary to connect to generic .NET data provider.
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class CustomProviderInfo
	{
		/// <summary>
		/// Back-reference to the owner; it stays null for instances made by the parameterless
		/// constructor until OwningConnection is set.
		/// </summary>
		Connection _connection;
		#region Fields
		/// <summary>
		/// These initial values match each property's DefaultValue attribute.
		/// </summary>
		private string _assemblyName = "";
		private string _connectionTypeName = "";
		private string _nativeTypeTypeName = "";
		private string _commandTypeName = "";
		private string _parameterTypeName = "";
		private string _dataAdapterTypeName = "";
		private string _parameterNativeTypeProperty = "";

		/// <summary>
		/// Because "?" is not empty, GetSqlParamName uses this format for every parameter unless
		/// the format is set to an empty string.
		/// </summary>
		private string _sqlParameterFormat = "?";
		private string _parameterNameFormat = "Param{0}";
		#endregion

		#region Construction
		public CustomProviderInfo() { } //Used by serialization
		public CustomProviderInfo(Connection connection)
		{
			_connection = connection;
		}
		#endregion

		#region Internal properties
		internal Schema OwnerSchema
		{
			get
			{
				// Null when the info is not attached to a connection.
				return _connection == null ? null : _connection.Schema;
			}
		}

		internal Connection OwningConnection
		{
			get { return _connection; }
			set { _connection = value; }
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the name of the assembly implementing the .NET data provider.
		/// </summary>
		[LocalizedDescription("CustomProviderInfo.AssemblyName", "Gets or sets the name of the assembly implementing the .NET data provider.")]
		[LocalizedCategory("Data")]
		[DefaultValue("")]
		[XmlAttribute]
		public string AssemblyName
		{
			get { return _assemblyName; }
			set
			{
				_assemblyName = value;
				// Each setter stores the value and then tells SchemaManager the owner schema
				// changed, passing null when the info is detached.
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the full name of the type implementing the IDbConnection interface.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.ConnectionTypeName", "Gets or sets the full name of the type implementing the IDbConnection interface.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string ConnectionTypeName
		{
			get { return _connectionTypeName; }
			set
			{
				_connectionTypeName = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the full name of the type implementing the IDbCommand interface.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.CommandTypeName", "Gets or sets the full name of the type implementing the IDbCommand interface.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string CommandTypeName
		{
			get { return _commandTypeName; }
			set
			{
				_commandTypeName = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the full name of the type implementing the IDbDataParameter interface.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.ParameterTypeName", "Gets or sets the full name of the type implementing the IDbDataParameter interface.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string ParameterTypeName
		{
			get { return _parameterTypeName; }
			set
			{
				_parameterTypeName = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the full type name of the native database type enumeration.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.NativeTypeTypeName", "Gets or sets the full type name of the native database type enumeration.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string NativeTypeTypeName
		{
			get { return _nativeTypeTypeName; }
			set
			{
				_nativeTypeTypeName = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the full name of the type implementing the IDbDataAdapter interface.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.DataAdapterTypeName", "Gets or sets the full name of the type implementing the IDbDataAdapter interface.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string DataAdapterTypeName
		{
			get { return _dataAdapterTypeName; }
			set
			{
				_dataAdapterTypeName = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets the name of the property of the parameter class specifying parameter native data type.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("CustomProviderInfo.ParameterNativeTypeProperty", "Gets or sets the name of the property of the parameter class specifying parameter native data type.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string ParameterNativeTypeProperty
		{
			get { return _parameterNativeTypeProperty; }
			set
			{
				_parameterNativeTypeProperty = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets a format string used to generate parameter names in SQL statements from parameter number {0} and name {1}.
		/// </summary>
		[DefaultValue("?")]
		[LocalizedDescription("CustomProviderInfo.SqlParameterNameFormat", "Gets or sets a format string used to generate parameter names in SQL statements from parameter number {0} and name {1}.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string SqlParameterNameFormat
		{
			get { return _sqlParameterFormat; }
			set
			{
				// GetSqlParamName reads this value; an empty string makes it fall back to the base
				// connection's naming.
				_sqlParameterFormat = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}

		/// <summary>
		/// Gets or sets a format string used to generate the value of 
		/// parameter.ParameterName from parameter number {1} and name {2}.
		/// </summary>
		[DefaultValue("Param{0}")]
		[LocalizedDescription("CustomProviderInfo.ParameterNameFormat", "Gets or sets a format string used to generate the value of parameter.ParameterName from parameter number {1} and name {2}.")]
		[LocalizedCategory("Data")]
		[XmlAttribute]
		public string ParameterNameFormat
		{
			get { return _parameterNameFormat; }
			set
			{
				// GetFullParamName passes the parameter number as {0} and the name as {1} to this
				// format.
				_parameterNameFormat = value;
				SchemaManager.NotifySchemaDirty(this.OwnerSchema);
			}
		}
		#endregion
	}
}
