/*
 * Describes an Oracle connection that uses the System.Data.OracleClient provider, loaded by
 * partial name through reflection. Init loads once and caches the connection, parameter,
 * OracleType, adapter and command types, the parameterless constructors and the OracleType
 * property of the parameter. The constructors set up Oracle SQL syntax: double-quoted names,
 * identity values read from a sequence's CURRVAL, and defaults placed in INSERT values. Internal
 * type names are converted to OracleType values through a small lookup table, and SQL parameters
 * are written as a colon followed by the parameter name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using C1.Util;
using App.Data;

namespace C1.Data.SchemaObjects
{
	//This class is definition of connection.
	public class C1MSOracleConnection: Connection
	{
		#region Fields
		/// <summary>
		/// Connection string keyword names for this provider, available to the rest of the
		/// assembly.
		/// </summary>
		internal static string[] MsOracleConnectionKeywords = new string[]
		{
			"Data Source", "Server", "Integrated Security", "Password", "Persist Security Info", "Unicode",
			"User ID", "Connection Lifetime", "Enlist", "Max Pool Size", "Min Pool Size", "Pooling"
		};

		/// <summary>
		/// Pairs an internal type name with an OracleType member name for
		/// GetNativeDbTypeFromInternalType; the first column is compared without regard to case.
		/// </summary>
		private static string[,] oleDbTypeNameToNativeTypeName = new string[,]
		{
			{"DATE", "DateTime"},
			{"FLOAT", "Double"},
			{"INTEGER", "Number"},
			{"INTERVAL DAY TO SECOND", "IntervalDayToSecond"},
			{"INTERVAL YEAR TO MONTH", "IntervalYearToMonth"},
			{"LONG", "LongVarChar"},
			{"LONG RAW", "LongRaw"},
			{"NVARCHAR2", "NVarChar"},
			{"REF CURSOR", "Cursor"},
			{"TIMESTAMP WITH LOCAL TIME ZONE", "TimestampLocal"},
			{"TIMESTAMP WITH TIME ZONE", "TimestampWithTz"},
			{"UNSIGEND INTEGER", "Number"}
		};

		private System.Reflection.ConstructorInfo _oraConnectionConstructor = null;
		private ConstructorInfo _oraParameterConstructor = null;
		private PropertyInfo _oraDbTypePropertyInfo;
		private Type _oraDbTypeType = null;
		private Type _oraDataAdapterType = null;
		private Type _oraCommandType = null;
		private Type _oraConnectionType = null;
		#endregion

		#region Construction
		public C1MSOracleConnection(Schema schema): base(schema)
		{
			InitInitSqlInfo();
		}

		public C1MSOracleConnection(): base()
		{
			InitInitSqlInfo();
		}
		#endregion

		#region Overridden methods of extended class (ADODB.Connection)
		internal override IDbConnection CreateInternalDbConnection()
		{
			Init();
			return _oraConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbConnection CreateDbConnection()
		{
			Init();
			return _oraConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbDataParameter CreateParameter()
		{
			Init();
			return _oraParameterConstructor.Invoke(null) as IDbDataParameter;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type GetNativeDbTypeEnum()
		{
			Init();
			return _oraDbTypeType;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type)
		{
			Init();
			object nativeType = null;
			// Init throws when the enum type is missing, so _oraDbTypeType is not null here.
			if (Enum.IsDefined(_oraDbTypeType, nativeDbType))
				nativeType = Enum.ToObject(_oraDbTypeType, nativeDbType);

			if (nativeType == null)
			{
				DbType dbType = FieldTypes.StdTypeToDbType(type);
				if (dbType != DbType.Object)
					param.DbType = dbType;
			}
			else
				_oraDbTypePropertyInfo.SetValue(param, nativeType, null);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override int GetNativeDbTypeFromInternalType(string intTypeName)
		{
			string oleDbTypeName = intTypeName;
			// Linear scan where the first match wins; a name missing from the table is parsed
			// unchanged. For example, "nvarchar2" becomes "NVarChar" before the case-insensitive
			// Enum.Parse.
			for (int i = 0; i < oleDbTypeNameToNativeTypeName.GetLength(0); i++)
			{
				if (string.Compare(oleDbTypeNameToNativeTypeName[i, 0], intTypeName, true) == 0)
				{
					oleDbTypeName = oleDbTypeNameToNativeTypeName[i, 1];
					break;
				}
			}

			// The try also covers Init, so a failed provider load and an unknown type name both
			// give -1.
			try
			{
				Init();
				return (int)Enum.Parse(_oraDbTypeType, oleDbTypeName, true);
			}
			catch
			{
				return -1;
			}
		}

		protected override void InitSqlInfo()
		{
		}

		protected internal override string GetSqlParamName(int paramNum, string paramName)
		{
			// For example, paramName "Id" gives ":Id"; the number is ignored.
			return ":" + paramName;
		}
		#endregion

		#region Private methods
		private void InitInitSqlInfo()
		{
			// Called by both constructors so the Oracle dialect is set before the connection is
			// used; the identity query keeps a sequence-name token in its text.
			SqlInfo.Syntax = SqlSyntaxEnum.Oracle;
			SqlInfo.NameQuote = SqlQuoteEnum.DoubleQuote;
			SqlInfo.IdentityColumnLastValueSelect = "SELECT %AUTOINCREMENTSEQUENCENAME%.CURRVAL FROM DUAL";
			SqlInfo.DefaultInInsertValues = true;
		}

		private void Init()
		{
			if (_oraConnectionConstructor != null)
				return;

			// Reached only on the first call, because a cached constructor makes Init return at
			// once.
			Assembly asm = Assembly.LoadWithPartialName("System.Data.OracleClient");
			if (asm == null)
				throw new DbAccessException(MessageStrings.MicrosoftOracleProviderCreateFailed);

			_oraConnectionType = asm.GetType("System.Data.OracleClient.OracleConnection", false);
			Type oraParameterType = asm.GetType("System.Data.OracleClient.OracleParameter", false);
			_oraDbTypeType = asm.GetType("System.Data.OracleClient.OracleType", false);
			_oraDataAdapterType = asm.GetType("System.Data.OracleClient.OracleDataAdapter", false);
			_oraCommandType = asm.GetType("System.Data.OracleClient.OracleCommand", false);
			// The adapter and command types may be null without an error; only these three types
			// are required.
			if (_oraConnectionType == null || oraParameterType == null || _oraDbTypeType == null)
				throw new DbAccessException(MessageStrings.MicrosoftOracleProviderCreateFailed);

			_oraConnectionConstructor = _oraConnectionType.GetConstructor(Type.EmptyTypes);
			_oraParameterConstructor = oraParameterType.GetConstructor(Type.EmptyTypes);
			_oraDbTypePropertyInfo = oraParameterType.GetProperty("OracleType");
		}
		#endregion

		#region Public properties
		public override ConnectionTypeEnum ConnectionType
		{
			get { return ConnectionTypeEnum.MSOracle; }
		}

		protected internal override string GetInitialOleDbConnectionString
		{
			// The initial OLE DB connection string comes from the message resources.
			get { return MessageStrings.OraOleDbConnectionString; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string ConnectionTypeName
		{
			get { return MessageStrings.MsOracleProviderName; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type DataAdapterType
		{
			get { Init(); return _oraDataAdapterType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type CommandCompType
		{
			get { Init(); return _oraCommandType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type ConnectionCompType
		{
			get { Init(); return _oraConnectionType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string NewSelectCommandName
		{
			get { return "oracleSelectCommand"; }
		}
		#endregion
	}
}
