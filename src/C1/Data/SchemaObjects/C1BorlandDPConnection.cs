/*
 * Describes a connection whose provider types come from an assembly loaded by reflection from a
 * fixed file path. Init loads the assembly once and caches the connection type, the command type
 * and the connection's parameterless constructor, and each member that needs provider types calls
 * it first. Parameter creation, the native type enum and the data adapter type all return null,
 * native type lookups return -1, and SetNativeDbType leaves the parameter unchanged. SQL
 * parameters are written as a colon followed by the parameter name, and ConnectionType reports
 * OleDb.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using App.Data;

namespace C1.Data.SchemaObjects
{
	//This class is definition of connection.
	public class C1BorlandDPConnection : Connection
	{
		#region Fields
		/// <summary>
		/// Stays null until Init finishes, and Init uses this null check to decide whether loading
		/// is still needed.
		/// </summary>
		private System.Reflection.ConstructorInfo _borlandConnectionConstructor = null;
		private Type _borlandConnectionType;
		private Type _borlandCommandType;
		#endregion

		#region Construction
		public C1BorlandDPConnection(Schema schema): base(schema)
		{
			InitInitSqlInfo();
		}

		public C1BorlandDPConnection(): base()
		{
			InitInitSqlInfo();
		}
		#endregion

		#region Overriden methods of extended class (ADODB.Connection)
		internal override IDbConnection CreateInternalDbConnection()
		{
			Init();
			// Invoke(null) calls the cached parameterless constructor; the `as` cast gives null if
			// the created object is not an IDbConnection.
			return _borlandConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbConnection CreateDbConnection()
		{
			Init();
			return _borlandConnectionConstructor.Invoke(null) as IDbConnection;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IDbDataParameter CreateParameter()
		{
			Init();
			return null;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type GetNativeDbTypeEnum()
		{
			Init();
			return null;
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type)
		{
			// Only triggers loading; the parameter's type is not set here.
			Init();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override int GetNativeDbTypeFromInternalType(string intTypeName)
		{
			return -1;
		}

		protected override void InitSqlInfo() { }

		protected internal override string GetSqlParamName(int paramNum, string paramName)
		{
			// For example, paramName "CustId" gives ":CustId"; paramNum is not used.
			return ":" + paramName;
		}

		#endregion

		#region Private methods
		private void InitInitSqlInfo()
		{
		}

		private void Init()
		{
			if (_borlandConnectionConstructor != null)
				return;

			Assembly asm = Assembly.LoadFrom(@"c:\Program Files\Borland\Sidewinder\Bin\Borland.Data.Provider.dll");
			if (asm == null)
				throw new DbAccessException(MessageStrings.BorlandProviderCreateFailed);

			_borlandConnectionType = asm.GetType("Borland.Data.Provider.bdpConnection", false);
			_borlandCommandType = asm.GetType("Borland.Data.Provider.bdpCommand", false);
			// Both types are required; throwing here leaves the constructor field null, so the
			// next call tries the load again.
			if (_borlandConnectionType == null || _borlandCommandType == null)
				throw new DbAccessException(MessageStrings.BorlandProviderCreateFailed);

			_borlandConnectionConstructor = _borlandConnectionType.GetConstructor(Type.EmptyTypes);
		}
		#endregion

		#region Public properties
		public override ConnectionTypeEnum ConnectionType
		{
			get { return ConnectionTypeEnum.OleDb; }
		}

		protected internal override string GetInitialOleDbConnectionString
		{	get	{ return "";}}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string ConnectionTypeName
		{
			get { return MessageStrings.BorlandProviderName; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type DataAdapterType
		{
			get { Init(); return null; }
	}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type CommandCompType
		{
			get { Init(); return _borlandCommandType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override Type ConnectionCompType
		{
			get { Init(); return _borlandConnectionType; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override string NewSelectCommandName
		{
			get { return "selectCommand"; }
		}
		#endregion
	}
}
