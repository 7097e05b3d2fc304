/*
 * Describes an Oracle connection that uses the Oracle.DataAccess provider, loaded by partial name
 * through reflection. Init runs once and caches the connection, parameter, OracleDbType, adapter
 * and command types, the parameterless constructors and the OracleDbType property of the
 * parameter. Each provider-dependent member calls Init first. The constructors set up Oracle SQL
 * syntax, internal type names are converted to OracleDbType values through a lookup table, and SQL
 * parameters are named by position, as a colon followed by the number.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Reflection;
using C1.Util;
using App.Data;
using System.ComponentModel;
using System.Globalization;

namespace C1.Data.SchemaObjects
{
	//This class is definition of connection.
	public class C1OracleConnection: Connection
	{
		/// <summary>
		/// Connection string keyword names for this provider, available to the rest of the
		/// assembly.
		/// </summary>
		internal static string[] OracleConnectionKeywords= new string[]
		{
			"Connection Lifetime", "Connect Timeout", "Connection Timeout", "Data Source", "Enlist", "Max Pool Size", "Min Pool Size",
			"OS Authent", "Password", "Persist Security Info", "Pooling", "User ID"
		};

		/// <summary>
		/// Pairs an internal type name with an OracleDbType member name. Lookup compares without
		/// regard to case and stops at the first matching row.
		/// </summary>
		private static string[,] oleDbTypeNameToNativeTypeName = new string[,]
		{
			{"NUMBER", "Decimal"},
			{"FLOAT", "Double"},
			{"INTEGER", "Int64"},
			{"INTERVAL DAY TO SECOND", "IntervalDS"},
			{"INTERVAL YEAR TO MONTH", "IntervalYM"},
			{"LONG RAW", "LongRaw"},
			{"REF CURSOR", "RefCursor"},
			{"FLOAT", "Single"},
			{"TIMESTAMP WITH LOCAL TIME ZONE", "TimeStampLTZ"},
			{"TIMESTAMP WITH TIME ZONE", "TimeStampTZ"}
		};

		/// <summary>
		/// Filled by Init; a non-null connection constructor means loading is complete.
		/// </summary>
		private System.Reflection.ConstructorInfo _oraConnectionConstructor = null;
		private ConstructorInfo _oraParameterConstructor = null;
		private PropertyInfo _oraDbTypePropertyInfo;
		private Type _oraDbTypeType = null;
		private Type _oraDataAdapterType = null;
		private Type _oraCommandType = null;
		private Type _oraConnectionType = null;

		// Creates the instance of this class and sets custom information
		public C1OracleConnection(Schema schema): base(schema)
		{
			InitInitSqlInfo();
		}

		public C1OracleConnection(): base()
		{
			InitInitSqlInfo();
		}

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
			// Init throws when OracleDbType cannot be found, so the enum type is not null here.
			if (Enum.IsDefined(_oraDbTypeType, nativeDbType))
				nativeType = Enum.ToObject(_oraDbTypeType, nativeDbType);

			if (nativeType == null)
			{
				DbType dbType = FieldTypes.StdTypeToDbType(type);
				if (dbType != DbType.Object)
					param.DbType = dbType;
			}
			else _oraDbTypePropertyInfo.SetValue(param, nativeType, null);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override int GetNativeDbTypeFromInternalType(string intTypeName)
		{
			string oleDbTypeName = intTypeName;
			// A name missing from the table is passed through unchanged; for example, "LONG RAW"
			// becomes "LongRaw" and is then parsed without regard to case.
			for (int i = 0; i < oleDbTypeNameToNativeTypeName.GetLength(0); i++)
			{
				if (string.Compare(oleDbTypeNameToNativeTypeName[i, 0], intTypeName, true) == 0)
				{
					oleDbTypeName = oleDbTypeNameToNativeTypeName[i, 1];
					break;
				}
			}
			
			// Init runs inside the try, so a load failure and an unparsable name both give -1.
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

		protected override void InitSqlInfo() { }

		protected internal override string GetSqlParamName(int paramNum, string paramName)
		{
			// For example, paramNum 2 gives ":2"; the name is not used.
			return ":" + paramNum.ToString(CultureInfo.InvariantCulture);
		}

		#region Private methods
		private void InitInitSqlInfo()
		{
			// Called by both constructors so the Oracle dialect is set before the connection is
			// used.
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
			Assembly asm = Assembly.LoadWithPartialName("Oracle.DataAccess");
			if (asm == null)
				throw new DbAccessException(MessageStrings.OracleProviderCreateFailed);

			_oraConnectionType = asm.GetType("Oracle.DataAccess.Client.OracleConnection", false);
			Type oraParameterType = asm.GetType("Oracle.DataAccess.Client.OracleParameter", false);
			_oraDbTypeType = asm.GetType("Oracle.DataAccess.Client.OracleDbType", false);
			_oraDataAdapterType = asm.GetType("Oracle.DataAccess.Client.OracleDataAdapter", false);
			_oraCommandType = asm.GetType("Oracle.DataAccess.Client.OracleCommand", false);
			// The connection, parameter and enum types are required; throwing leaves the
			// constructor null, so a later call retries the load.
			if (_oraConnectionType == null || oraParameterType == null || _oraDbTypeType == null)
				throw new DbAccessException(MessageStrings.OracleProviderCreateFailed);

			_oraConnectionConstructor = _oraConnectionType.GetConstructor(Type.EmptyTypes);
			_oraParameterConstructor = oraParameterType.GetConstructor(Type.EmptyTypes);
			// Looked up by name on the parameter type and used by SetNativeDbType to assign the
			// native type.
			_oraDbTypePropertyInfo = oraParameterType.GetProperty("OracleDbType");
		}
		#endregion

		#region Public properties
		public override ConnectionTypeEnum ConnectionType
		{
			get { return ConnectionTypeEnum.Oracle; }
		}

		protected internal override string GetInitialOleDbConnectionString
		{
			// The initial OLE DB connection string comes from the message resources.
			get { return MessageStrings.OraOleDbConnectionString; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string ConnectionTypeName
		{
			get { return MessageStrings.OracleProviderName; }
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
