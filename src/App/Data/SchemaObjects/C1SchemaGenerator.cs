using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using C1.Util.Localization;
using C1.Util.Xml.Serialization;
using App.Data;


namespace C1.Data.SchemaObjects
{
    #region ** schema
    /// <summary>
    /// Base class for connection objects.
    /// </summary>
    public abstract class Connection : IDisposable, ICloneable
    {
        protected Schema m_schema;
        private bool m_memberInit;
        private SqlDialectInfo m_sqlInfo;

        /// <summary>
        /// Creates the underlying .NET connection object used by open operations.
        /// </summary>
        internal abstract IDbConnection CreateInternalDbConnection();

        /// <summary>
        /// Creates an IDbConnection object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract IDbConnection CreateDbConnection();

        /// <summary>
        /// Creates an IDbDataParameter object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract IDbDataParameter CreateParameter();

        /// <summary>
        /// Sets the native DB type for the given .NET parameter.
        /// </summary>
        /// <param name="param">Parameter object to set type to</param>
        /// <param name="nativeDbType">Native DB type value</param>
        /// <param name="type">.NET type to use in case native type value is not usable</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type);

        /// <summary>
        /// Gets the type of the connection.
        /// </summary>
        [Browsable(false)]
        public abstract ConnectionTypeEnum ConnectionType
        {
            get;
        }

        /// <summary>
        /// Gets the literal connection type name.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract string ConnectionTypeName
        {
            get;
        }

        /// <summary>
        /// Gets the type of the data adapter used with this connection type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public abstract Type DataAdapterType
        {
            get;
        }

        /// <summary>
        /// Gets the type of the command used with this connection type.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract Type CommandCompType
        {
            get;
        }

        /// <summary>
        /// Gets the type of the .NET connection used with this connection type.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract Type ConnectionCompType
        {
            get;
        }

        /// <summary>
        /// Creates a new instance of Connection class linked to specified Schema and initializes it with default values.
        /// </summary>
        /// <param name="schema"></param>
        public Connection(Schema schema)
        {
            // m_memberInit marks a schema-bound instance; only then does setting ConnectionString
            // call InitSqlInfo.
            m_memberInit = true;
            m_schema = schema;
            m_sqlInfo = new SqlDialectInfo(this);
            // m_schema and m_sqlInfo are set before this Add, because Add checks Schema against
            // the collection lock and the insert notification receives this object. Since Schema
            // is already non-null here, a locked collection makes this constructor throw.
            m_schema.Connections.Add(this);
        }

        /// <summary>
        /// Creates a new instance of the Connection class.
        /// </summary>
        public Connection()
        {
            // Without a schema, m_memberInit stays false, so ConnectionString changes do not
            // rederive the dialect until AttachToSchema.
            m_sqlInfo = new SqlDialectInfo(this);
        }

        private string m_name = "";
        /// <summary>
        /// Must stay equal to [DefaultValue(30)] on CommandTimeout, since a value equal to
        /// DefaultValue is treated as unchanged by designer serialization.
        /// </summary>
        private int m_commandTimeout = 30;
        protected string m_connectionString = "";
        protected int m_defaultTimeout = 15;
        /// <summary>
        /// Maps each Thread to its own ConnectionSession, so two threads never share a provider
        /// connection or transaction stack. Every access to the map takes lock(this). The session
        /// itself is used outside the lock, since only its own thread looks it up.
        /// </summary>
        private ListDictionary m_connListForThread = new ListDictionary();
        internal static readonly int NoOptions = 0;

        /// <summary>
        /// Returns the name of the connection object.
        /// </summary>
        /// <returns>Connection name</returns>
        public override string ToString()
        {
            return m_name;
        }

        /// <summary>
        /// Explicitly indicates that the class is used with the specified schema and initilizes its member objects.
        /// </summary>
        /// <param name="schema">Schema</param>
        internal virtual void AttachToSchema(Schema schema)
        {
            // Unlike the schema constructor, this does not add the connection to
            // schema.Connections.
            m_memberInit = true;
            m_schema = schema;
            m_sqlInfo.SetConnection(this);
        }

        /// <summary>
        /// Creates a copy of the connection object by serializing and deserializing it.
        /// </summary>
        /// <returns>Copy of the connection object.</returns>
        public object Clone()
        {
            MemoryStream stream = new MemoryStream();
            System.Xml.XmlTextWriter writer;
            Serializer serializer = new Serializer();
            serializer.Serialize(stream, this, (XmlSerializerNamespaces)null, out writer);
            Type type = GetType();
            // Serializing leaves the stream at its end, so it is rewound before the copy is read
            // back.
            stream.Position = 0;
            object copy = serializer.Deserialize(stream, type);
            // Closed only after Deserialize, since closing an XmlTextWriter also closes the stream
            // beneath it.
            writer.Close();
            return copy;
        }

        #region ** methods

        /// <summary>
        /// The Open method opens database connection.
        /// </summary>
        [LocalizedDescription("Connection.Open", "Opens database connection.")]
        [LocalizedCategory("Data")]
        public void Open()
        {
            ConnectionSession connData;
            // The lookup and insert happen under the lock, but the open does not, so a slow open
            // on one thread does not block other threads' lookups.
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
                if (connData == null)
                {
                    connData = new ConnectionSession(this);
                    m_connListForThread.Add(Thread.CurrentThread, connData);
                }
            }
            // The session stays in the map even if this open throws; the next Open on this thread
            // reuses it and tries again.
            connData.EnsureOpen();
        }

        /// <summary>
        /// The Close method closes database connection.
        /// </summary>
        [LocalizedDescription("Connection.Close", "Closes database connection.")]
        [LocalizedCategory("Data")]
        public void Close()
        {
            ConnectionSession connData;
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            // The thread's entry is removed only when its open count returns to 0, so nested
            // Open/Close pairs share one provider connection.
            if (connData.ReleaseConnection())
            {
                lock (this)
                {
                    m_connListForThread.Remove(Thread.CurrentThread);
                }
            }
        }

        /// <summary>
        /// Disposes database connection.
        /// </summary>
        void IDisposable.Dispose()
        {
            ConnectionSession connData;
            lock (this)
            {
                // Disposes only the calling thread's session and leaves it in the map; a later
                // Open on this thread reopens through the reset count.
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            if (connData != null)
                ((IDisposable)connData).Dispose();
        }

        protected virtual void InitSqlInfo()
		{
			// base implementation does nothing
		}

        #region ** query "parameter" names generation

        /// <summary>
        /// Creates .ToString()-able "parameter" object for the given DB parameter number and name.
        /// </summary>
        /// <param name="paramNum">parameter index, starting from 0, or -1 if a name
        /// is immediately available</param>
        /// <param name="paramName">parameter name</param>
        /// <returns>.ToString()-able object for the given parameter number and name</returns>
        protected internal virtual string GetSqlParamName(int paramNum, string paramName)
        {
            // Positional '?' placeholder, which C1OleDbConnection keeps, so its parameters are
            // bound by order rather than by name.
            return "?";
        }

        /// <summary>
        /// Returns fully formatted parameter name for the given parameter.
        /// This function may return either .NET ADO parameter name, or OLE DB
        /// parameter name when using OLE DB provider.
        /// </summary>
        /// <param name="paramNum">parameter index, starting from 0, or -1 if a name
        /// is immediately available</param>
        /// <param name="paramName">parameter name</param>
        /// <returns>.ToString()-able object for the given parameter number and name</returns>
        protected internal virtual string GetFullParamName(int paramNum, string paramName)
        {
            return paramName;
        }

        #endregion

        /// <summary>
        /// Returns a class enclosing the DB-specific type enumeration.
        /// </summary>
        /// <returns>Type of the class enclosing the DB-specific type enumeration,
        /// or null if dynamically typed or typeless.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual Type GetNativeDbTypeEnum()
        {
            return null;
        }

        /// <summary>
        /// Converts the given hard-coded type name to native DB type.
        /// </summary>
        /// <param name="intTypeName">Internal type name</param>
        /// <returns>DB enumerator type value, or -1 if conversion is impossible</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int GetNativeDbTypeFromInternalType(string intTypeName)
        {
            // -1 means no mapping. The SetNativeDbType overrides treat it as undefined and fall
            // back to the .NET type.
            return -1;
        }

        /// <summary>
        /// Sets the given maximum parameter data length if the size attribute is
        /// available (overridden in <see cref="C1OleDbConnection"/>).
        /// </summary>
        /// <param name="param">SQL query parameter to set maximum size for</param>
        /// <param name="size">maximum length to set</param>
        protected internal virtual void TrimParameterSize(IDbDataParameter param, int size)
        {
            // base implementation does nothing
        }

        /// <summary>
        /// The BeginTransaction method starts a transaction on the connection object.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("Connection.BeginTransaction", "Starts a transaction on the connection object.")]
        public virtual void BeginTransaction()
        {
            ConnectionSession connData;
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            // No session means this thread never called Open, or has closed every Open it made.
            if (connData == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, this);

            connData.BeginTransaction();
        }

        /// <summary>
        /// Commits the current transaction for the connection object.
        /// </summary>
        [LocalizedDescription("Connection.CommitTransaction", "Commits the current transaction.")]
        [LocalizedCategory("Data")]
        public virtual void CommitTransaction()
        {
            ConnectionSession connData;
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            if (connData == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, this);

            connData.CommitTransaction();
        }

        /// <summary>
        /// Rolls back a transaction for the connection.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("Connection.RollbackTransaction", "Rolls back the current transaction.")]
        public virtual void RollbackTransaction()
        {
            ConnectionSession connData;
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            if (connData == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, this);

            connData.RollbackTransaction();
        }

        /// <summary>
        /// Creates the .NET command object for the given command type, SQL or command text and timeout flag.
        /// </summary>
        /// <param name="commandType">Type of .NET command object to create</param>
        /// <param name="sql">SQL or command text to embed into .NET command</param>
        /// <param name="withTimeout">true if using command timeout</param>
        /// <returns>IDbCommand object.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IDbCommand CreateCommand(CommandTypeEnum commandType, string sql, bool withTimeout)
        {
            ConnectionSession connData;
            lock (this)
            {
                connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
            }
            if (connData == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, this);

            return connData.BuildCommand(commandType, sql, withTimeout);
        }

        #region ** Connection objects creation
        /// <summary>
        /// Creates a connection of the given type.
        /// </summary>
        /// <param name="schema">Schema in which connection is created</param>
        /// <param name="connectionType">Type of connection. Value can be one of <see cref="ConnectionTypeEnum"/> constants.</param>
        /// <returns>Newly created connection object.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Connection CreateConnection(Schema schema, ConnectionTypeEnum connectionType)
        {
            // Any value not listed here, OleDb included, yields an OLE DB connection.
            switch (connectionType)
            {
                case ConnectionTypeEnum.SqlServer:
                    return new C1SqlServerConnection(schema);
                case ConnectionTypeEnum.Oracle:
                    return new C1OracleConnection(schema);
                case ConnectionTypeEnum.MSOracle:
                    return new C1MSOracleConnection(schema);
                default:
                    return new C1OleDbConnection(schema);
            }
        }
        #endregion

		#region ** reverse engineering support functions

        /// <summary>
        /// Connection types without a keyword list get a null list, so their string is returned
        /// unchanged.
        /// </summary>
        internal static string FilterByConnectionType(string str, ConnectionTypeEnum ctk)
        {
            string[] dels = null;
            switch (ctk)
            {
            case ConnectionTypeEnum.SqlServer: dels = C1SqlServerConnection.sqlServerKeywords; break;
            case ConnectionTypeEnum.Oracle: dels = C1OracleConnection.OracleConnectionKeywords; break;
            case ConnectionTypeEnum.MSOracle: dels = C1MSOracleConnection.MsOracleConnectionKeywords; break;
            }
            return FilterConnectionString(str, dels, false);
        }

        /// <summary>
        /// Drops the Password and Pwd parameters, with their values, and keeps the rest as written;
        /// the list is the same for every connection type. A ';' inside a quoted value does not end
        /// a parameter. Example: "User ID=sa;Password='a;b';Data Source=x" becomes
        /// "User ID=sa;Data Source=x".
        /// </summary>
        internal static string StripPasswordFromConnectionString(string str, ConnectionTypeEnum ctk)
        {
            StringBuilder result = new StringBuilder(str.Length);
            bool isInSQ = false, isInDQ = false;
            int start = 0;
            for (int i = 0; i <= str.Length; i++)
            {
                // The end of the string closes the last parameter like a ';'.
                char chr = i < str.Length ? str[i] : ';';
                if (chr == '\'' && !isInDQ) isInSQ = !isInSQ;
                else if (chr == '"' && !isInSQ) isInDQ = !isInDQ;
                else if (chr == ';' && !isInSQ && !isInDQ)
                {
                    string param = str.Substring(start, i - start);
                    int eq = param.IndexOf('=');
                    string name = (eq < 0 ? param : param.Substring(0, eq)).Trim();
                    if (String.Compare(name, "Password", true) != 0 && String.Compare(name, "Pwd", true) != 0)
                    {
                        if (result.Length > 0) result.Append(';');
                        result.Append(param);
                    }
                    start = i + 1;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Keeps only the parameters whose name appears in dels, writing each name as spelled in
        /// dels; every other parameter is dropped together with its value. A null dels returns the
        /// input unchanged. Example with the SQL Server list and removeValues false: "server = x;
        /// foo=1" becomes "Server= x;". The blank after '=' is copied as part of the value, and
        /// "foo" is not a keyword.
        /// </summary>
        internal static string FilterConnectionString(string str, string[] dels, bool removeValues)
        {
            if (dels == null) return str;
            StringBuilder result = new StringBuilder(str.Length);
            // isInParam is true while the loop waits for the first non-blank character of a
            // parameter name. paramMatched is true while the current parameter's value is being
            // copied.
            bool isInSQ = false, isInDQ = false, isInParam = true, paramMatched = false;
            for (int i = 0; i < str.Length; i++)
            {
                // A quote character only toggles the quoted state (a single quote inside double
                // quotes does not, and the reverse). It then falls through and is copied when the
                // parameter matched.
                char chr = str[i];
                int ci;

                // handle quoting
                if (chr == '\'' && !isInDQ) isInSQ = !isInSQ;
                else if (chr == '"' && !isInSQ) isInDQ = !isInDQ;

                // handle splitting parameters
                else if (!isInSQ && !isInDQ)
                {
                    // Reached only outside quotes, so a ';' inside a quoted value such as
                    // Password='a;b' does not end the parameter.
                    if (chr == ';')
                    {
                        // A ';' after a dropped parameter is not written, so dropped parameters
                        // leave no empty entries. Names and delimiters are written only when
                        // removeValues is false.
                        if (paramMatched && !removeValues) // keep parameter delimiter
                            result.Append(chr);
                        isInParam = true;
                        paramMatched = false;
                        continue;
                    }
                    else if (isInParam && !Char.IsWhiteSpace(chr))
                    {
                        // The first non-blank character after a ';', or at the start, begins a
                        // name. A name that matches no keyword leaves paramMatched false, so
                        // everything up to the next unquoted ';' is dropped.
                        isInParam = false;
                        paramMatched = false;
                        // The first keyword in dels that matches wins, and its spelling rather
                        // than the input's is what gets written.
                        foreach (string s in dels)
                        {
                            if (String.Compare(str, i, s, 0, s.Length, true) == 0)
                            {
                                // A keyword counts only when it is followed by optional white
                                // space and '='. So "Net" does not match inside "Network
                                // Library=", and the next keyword is tried. The comparison is
                                // case-insensitive, but inner spacing must be exact.
                                for (ci = i + s.Length; ci < str.Length; ci++)
                                {
                                    char chrEq = str[ci];
                                    if (chrEq == '=')
                                    {
                                        paramMatched = true;
                                        i = ci; // skip space before '='
                                        break;
                                    }
                                    else if (!Char.IsWhiteSpace(chrEq))
                                        break;
                                }
                                if (paramMatched)
                                {
                                    if (!removeValues)
                                    {
                                        // append canonic parameter name
                                        result.Append(s); result.Append('=');
                                    }
                                    isInParam = false; // skip until next ';'
                                    break;
                                }
                            }
                        }
                        if (paramMatched)
                            continue; // skip space after '='
                    }
                }

                // keep the value of a matched parameter
                if (paramMatched)
                    result.Append(chr);
            }
            return result.ToString();
        }

        #endregion

        #endregion

        #region ** object model

        /// <summary>
        /// Gets the schema to which the connection object belongs.
        /// </summary>
        [LocalizedDescription("Connection.Schema", "Gets the schema to which the connection object belongs.")]
        [LocalizedCategory("Schema")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Schema Schema
        {
            get { return m_schema; }
        }

        /// <summary>
        /// Gets or sets the name of the connection object.
        /// </summary>
        [LocalizedCategory("Data")]
        [LocalizedDescription("Connection.Name", "Gets or sets the name of the connection object.")]
        [Browsable(false)]
        [XmlAttribute]
        public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
                // Notifies on every assignment, even when the name is unchanged.
                SchemaManager.NotifyConnectionRenamed(this);
			}
        }

        /// <summary>
        /// Gets or sets the wait time (in seconds) before terminating an attempt to execute a command and generating an error.
        /// </summary>
        [XmlAttribute]
        [LocalizedCategory("Data")]
        [DefaultValue(30)]
        [LocalizedDescription("Connection.CommandTimeout", "Gets or sets the wait time before terminating an attempt to execute a command and generating an error.")]
        public int CommandTimeout
		{
			get
			{
				return m_commandTimeout;
			}
			set
			{
				m_commandTimeout = value;
			}
		}

		/// <summary>
		/// Gets the SqlDialectInfo object containing information about SQL dialect
		/// (either specified or inferred from the connection type) supported by the connection.
		/// </summary>
		[LocalizedCategory("Schema")]
		[LocalizedDescription("Connection.SqlInfo", "Gets the SqlDialectInfo object containing information about SQL dialect supported by the connection.")]
        public SqlDialectInfo SqlInfo
        {
            get { return m_sqlInfo; }
            set
            {
                m_sqlInfo = value;
                if (m_sqlInfo != null)
                    m_sqlInfo.SetConnection(this);
            }
        }

        /// <summary>
        /// Gets .NET IDbConnection object representing open connection.
        /// </summary>
        [LocalizedDescription("Connection.DbConnection", "Gets .NET IDbConnection object representing open connection.")]
        [LocalizedCategory("Data")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDbConnection DbConnection
        {
            // Returns only the calling thread's connection, or null if this thread has no open
            // session.
            get 
            {
                ConnectionSession connData;
                lock(this)
                {
                    connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
                }
                if (connData == null)
                    return null;
                return connData.DbConnection;
            }
        }

        /// <summary>
        /// Gets .NET IDbTransaction object representing current transaction.
        /// </summary>
        [Browsable(false)]
        [LocalizedDescription("Connection.DbTransaction", "Gets .NET IDbTransaction object representing current transaction.]")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [LocalizedCategory("Data")]
        public IDbTransaction DbTransaction
        {
            get 
            {
                ConnectionSession connData;
                lock (this)
                {
                    connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
                }
                if (connData == null)
                    return null;
                return connData.DbTransaction;
            }
        }

        /// <summary>
        /// Gets or sets the connection string which is cloned and then used in actual connections.
        /// </summary>
        [Browsable(false)]
        [LocalizedDescription("Connection.ConnectionString", "Information used to connect to a data source.")]
        [LocalizedCategory("Data")]
        public string ConnectionString
		{
			get
			{
                return m_connectionString;
			}
			set
			{
				m_connectionString = value;
				// The dialect is rederived only for schema-bound instances whose SqlInfo the user
				// has not changed. IsChanged is cleared afterwards, so whatever InitSqlInfo
				// assigns does not count as a user change, and later connection string changes
				// keep rederiving.
				if (m_memberInit && !SqlInfo.IsChanged)
				{
					InitSqlInfo();
					SqlInfo.IsChanged = false;
				}
                SchemaManager.NotifySchemaDirty(m_schema);
            }
		}

		/// <summary>
		/// Returns OLE DB connection string that would be successfully used to open a connection.
		/// </summary>
		protected internal virtual string GetInitialOleDbConnectionString
		{
			get
			{
				return "";
			}
		}

        /// <summary>
        /// Returns the initial name of the dynamically created select command
        /// that should be attached to the adapter corresponding to this connection type.
        /// (The command may be renamed later. The value returned by this property
        /// may change with connection type changes.)
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public virtual string NewSelectCommandName
        {
            get { return "selectCommand"; }
        }

        /// <summary>
        /// <c>true</c> if transaction was started (and not committed) by the underlying connection object, <c>false</c> otherwise.
        /// </summary>
        internal bool InTransaction
        {
            // Per thread: false on a thread without a session, even while another thread holds a
            // transaction.
            get
            {
                ConnectionSession connData;
                lock (this)
                {
                    connData = m_connListForThread[Thread.CurrentThread] as ConnectionSession;
                }
                if (connData == null)
                    return false;
                return connData.HasTransaction;
            }
        }
        #endregion
    }
    #endregion

    #region ** Connection Implementation functions

    /// <summary>
    /// The ConnectionSession class actually establishes connection defined by the Connection class and keeps track of DB transactions.
    /// </summary>
    internal class ConnectionSession : IDisposable
    {
        private Connection m_connection;
        private Thread m_connectionThread;
        private IDbConnection m_dbConnection;
        private long m_connectionCount;
        /// <summary>
        /// Holds one entry per successful Begin; an entry repeats when a nested Begin reused the
        /// outer transaction.
        /// </summary>
        private Stack m_stackTransactions = new Stack();

        /// <summary>
        /// Creates the ConnectionSession object that corresponds to the given connection object.
        /// </summary>
        /// <param name="connection">Connection object to create instance for</param>
        internal ConnectionSession(Connection connection)
        {
            m_connection = connection;
            m_connectionThread = Thread.CurrentThread;
        }

        /// <summary>
        /// Disposes connection and closes DB connection object.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_dbConnection != null)
            {
				// Failures while closing are swallowed. The count is then reset, so a later
				// EnsureOpen opens a new connection even though the session is still in the
				// owner's map.
				try
				{
					m_dbConnection.Close();
					m_dbConnection.Dispose();
				}
				catch
				{}
            }
            m_dbConnection = null;
            m_connectionCount = 0;
        }

        /// <summary>
        /// The EnsureOpen method opens database connection.
        /// </summary>
        internal void EnsureOpen()
        {
            // Reference count: only the first open on this thread creates and opens a provider
            // connection, and later calls just count. If Open throws, the count stays 0, so the
            // next EnsureOpen builds a fresh connection.
            if (m_connectionCount == 0)
            {
                m_dbConnection = m_connection.CreateInternalDbConnection();
                m_dbConnection.ConnectionString = m_connection.ConnectionString;
                m_dbConnection.Open();
            }
            ++m_connectionCount;
        }

        /// <summary>
        /// The ReleaseConnection method closes database connection.
        /// </summary>
        /// <returns>true if the connection is closed, false otherwise.</returns>
        internal bool ReleaseConnection()
        {
            IDbConnection oldConnection;
            // Each ReleaseConnection undoes one EnsureOpen, and the provider connection is closed
            // only when the count reaches 0. Example: two opens and one release leave the count at
            // 1 with the connection still open; the second release brings it to 0 and closes it.
            // The field is cleared before Close, so a Close that throws leaves no stale object
            // behind.
            if (--m_connectionCount == 0)
            {
                oldConnection = m_dbConnection;
                m_dbConnection = null;
                oldConnection.Close();
                oldConnection.Dispose();
            }
            return m_connectionCount == 0;
        }
        #region ** Transactions support

        /// <summary>
        /// Starts a transaction on the underlying connection object.
        /// </summary>
        public virtual void BeginTransaction()
        {
            if (m_dbConnection == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, m_connection);
            IDbTransaction tran = null;
            // A provider that rejects a nested transaction throws here, and the open outer
            // transaction is pushed again so that each Begin still pairs with one Commit or
            // Rollback. For example, a Begin followed by a failed nested Begin leaves the stack as
            // [T1, T1]. The first Commit pops one entry and finds T1 still on top, so it does not
            // commit. The second Commit empties the stack and commits T1. If no transaction exists
            // yet, the exception is rethrown to the caller and nothing is pushed.
            try
            {
                tran = m_dbConnection.BeginTransaction();
            }
            catch
            {
                if (HasTransaction)
                    tran = DbTransaction;
                else
                    throw;
            }
            if (tran != null)
                m_stackTransactions.Push(tran);
        }

        /// <summary>
        /// Commits the current transaction for the connection object.
        /// </summary>
        public virtual void CommitTransaction()
        {
            // With an empty stack, commit does nothing rather than throw; RollbackTransaction
            // behaves the same.
            if (!HasTransaction)
                return;

            IDbTransaction tran = (IDbTransaction)m_stackTransactions.Pop();
            // the same transaction is pushed again when the provider rejects a nested one;
            // it is committed only when its last entry is removed
            if (!HasTransaction || DbTransaction != tran)
                tran.Commit();
        }

        /// <summary>
        /// Rolls back the current transaction for the connection.
        /// </summary>
        public virtual void RollbackTransaction()
        {
            if (!HasTransaction)
                return;

            IDbTransaction tran = (IDbTransaction)m_stackTransactions.Pop();
            // the same transaction is pushed again when the provider rejects a nested one;
            // it is rolled back only when its last entry is removed
            if (!HasTransaction || DbTransaction != tran)
                tran.Rollback();
        }

        #endregion
        /// <summary>
        /// Creates an IDbCommand object for the current .NET connection given .NET command type, SQL query
        /// or command text, and command timeout flag.
        /// </summary>
        /// <param name="commandType">Type of .NET command object to create</param>
        /// <param name="sql">SQL or command text to embed into .NET command</param>
        /// <param name="withTimeout">true if using command timeout</param>
        /// <returns>IDbCommand object.</returns>
        protected internal IDbCommand BuildCommand(CommandTypeEnum commandType, string sql, bool withTimeout)
        {
            if (m_dbConnection == null)
                throw new DbAccessException(MessageStrings.OperationNotAllowedWhenClosed, m_connection);
            IDbCommand cmd = m_dbConnection.CreateCommand();
            // The connection is assigned only if CreateCommand did not already bind it.
            if (cmd.Connection != m_dbConnection)
                cmd.Connection = m_dbConnection;
            // Any command type other than StoredProcedure is sent as text.
            cmd.CommandType = commandType == CommandTypeEnum.StoredProcedure ? System.Data.CommandType.StoredProcedure : System.Data.CommandType.Text;
            cmd.CommandText = sql;
            // The command gets the transaction on top of the stack. SqlClient refuses to run a
            // command on a connection with a pending transaction unless the command's Transaction
            // is set.
            IDbTransaction tran = DbTransaction;
            if (tran != null)
                cmd.Transaction = tran;
            // A CommandTimeout of 0 makes ADO.NET wait without limit.
            if (withTimeout)
                cmd.CommandTimeout = m_connection.CommandTimeout;
            else
                cmd.CommandTimeout = 0;
            return cmd;
        }

        /// <summary>
        /// Gets the IDbConnection object that corresponds to this connection object.
        /// It is assigned when open operation succeeds.
        /// </summary>
        internal IDbConnection DbConnection
        {
            get { return m_dbConnection; }
        }

        /// <summary>
        /// Gets the IDbTransaction object corresponding to the active transaction on this connection object.
        /// </summary>
        internal IDbTransaction DbTransaction
        {
            get
            {
                if (!HasTransaction)
                    return null;

                return m_stackTransactions.Peek() as IDbTransaction;
            }
        }

        /// <summary>
        /// Indicates whether there is an active transaction in the underlying connection object.
        /// </summary>
        internal bool HasTransaction
        {
            get { return !(m_stackTransactions.Count == 0); }
        }
    }
	#endregion

    #region * ConnectionCollection

    /// <summary>
    /// Collection of connection objects belonging to a schema.
    /// </summary>
    public class ConnectionCollection : CollectionBase, IMemberTypeEncoder
    {
        private Schema m_schema;
        private bool m_isLocked;
        private static MemberTypeEncoderHelper m_typeEncoder;

        static ConnectionCollection()
        {
            // Each type is listed under a short name and under its full type name, so either
            // stored form resolves to the same type.
            object[,] typeNames = new object[,]
            {
                { typeof(C1OleDbConnection), "oledb" },
                { typeof(C1OleDbConnection), "C1.Data.C1OleDbConnection" },
                { typeof(C1OracleConnection), "oracle" },
                { typeof(C1OracleConnection), "C1.Data.C1OracleConnection" },
                { typeof(C1MSOracleConnection), "msoracle" },
                { typeof(C1MSOracleConnection), "C1.Data.C1MSOracleConnection" },
                { typeof(C1SqlServerConnection), "sqlserver" },
                { typeof(C1SqlServerConnection), "C1.Data.C1SqlServerConnection" },
                { typeof(C1BorlandDPConnection), "borland" },
                { typeof(C1BorlandDPConnection), "C1.Data.C1BorlandDPConnection" },
                { typeof(C1CustomConnection), "custom" },
                { typeof(C1CustomConnection), "C1.Data.C1CustomConnection" }
            };
            m_typeEncoder = new MemberTypeEncoderHelper(typeNames);
        }

        /// <summary>
        /// Creates a new collection for the specified schema.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ConnectionCollection(Schema schema)
        {
            m_schema = schema;
        }

        /// <summary>
        /// Returns the stored name of the type of the given connection object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TypeToString(object o)
        {
            return m_typeEncoder.TypeToString(o);
        }

        /// <summary>
        /// Returns the connection type for the given stored name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Type StringToType(string str)
        {
            return m_typeEncoder.StringToType(str);
        }

        /// <summary>
        /// Gets the connection at the specified index.
        /// </summary>
        public Connection this[int index]
        {
            get { return (Connection)List[index]; }
        }

        /// <summary>
        /// Gets the connection with the specified name, or null if there is none.
        /// </summary>
        public Connection this[string name]
        {
            get
            {
                int index = IndexOf(name);
                if (index == -1)
                    return null;
                return this[index];
            }
        }

        /// <summary>
        /// Returns the index of the connection with the specified name (case-insensitive), or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < Count; i++)
            {
                // Case-insensitive, and with duplicate names the first wins. IndexOfReference
                // finds a specific instance instead.
                if (String.Compare(this[i].Name, name, true) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares by reference, so two connections with the same name are told apart.
        /// </summary>
        internal int IndexOfReference(Connection connection)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == connection)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Adds a connection to the collection.
        /// </summary>
        public void Add(Connection obj)
        {
            // While the collection is locked, only connections not yet bound to a schema can be
            // added.
            if (m_isLocked && obj.Schema != null)
                throw new InvalidOperationException(MessageStrings.DynamicConnectionsInvalid);
            List.Add(obj);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            SchemaManager.NotifyConnectionInserted((Connection)value);
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            SchemaManager.NotifyConnectionRemoved((Connection)value);
        }

        /// <summary>
        /// Replacing slots by index raises no insert or remove notification, so a swap reports only
        /// that the schema is dirty.
        /// </summary>
        internal void SwapItems(int index1, int index2)
        {
            object item = List[index1];
            List[index1] = List[index2];
            List[index2] = item;
            SchemaManager.NotifySchemaDirty(m_schema);
        }

        internal bool IsLocked
        {
            get { return m_isLocked; }
            set { m_isLocked = value; }
        }
    }

    #endregion

	#region * C1OleDbConnection

	/// <summary>
	/// The C1OleDbConnection type supports all OLE DB compliant databases.
	/// </summary>
	public class C1OleDbConnection : Connection
	{
		/// <summary>
		/// Creates a new instance with the specified schema.
		/// </summary>
		public C1OleDbConnection(Schema schema) : base(schema)
		{
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public C1OleDbConnection() : base()
		{
		}

        internal override IDbConnection CreateInternalDbConnection()
        {
            return new OleDbConnection();
        }

		#region ** object model
        /// <summary>
        /// Creates an IDbConnection object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override System.Data.IDbConnection CreateDbConnection()
        {
            return new OleDbConnection();
        }

        /// <summary>
        /// Creates an IDbDataParameter object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override IDbDataParameter CreateParameter()
        {
            return new OleDbParameter();
        }

        /// <summary>
        /// Returns the <see cref="OleDbType"/> enumeration class.
        /// </summary>
        /// <returns>
        /// <see cref="OleDbType"/> class.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type GetNativeDbTypeEnum()
        {
            return typeof(OleDbType);
        }

        /// <summary>
        /// Sets the native DB type for the given .NET parameter.
        /// </summary>
        /// <param name="param">Parameter object to set type to</param>
        /// <param name="nativeDbType">Native DB type value of <see cref="OleDbType"/> enumeration</param>
        /// <param name="type">.NET type to use in case value is invalid or is <see cref="OleDbType.Variant"/></param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type)
		{
            OleDbType dbType = OleDbType.Variant;
            // Undefined values, such as the -1 returned when no mapping exists, stay Variant.
            // Variant itself also means no native type, so the parameter type then comes from the
            // .NET type.
            if (Enum.IsDefined(typeof(OleDbType), nativeDbType))
                dbType = (OleDbType)Enum.ToObject(typeof(OleDbType), nativeDbType);
            if (dbType == OleDbType.Variant)
                dbType = FieldTypes.StdTypeToOleDbType(type);
            ((OleDbParameter)param).OleDbType = dbType;
		}

        /// <summary>
        /// Sets size (maximum data length) for the given field type by explicitly setting the size attribute.
        /// </summary>
        /// <param name="param">SQL query parameter to set maximum size for</param>
        /// <param name="size">maximum value</param>
        protected internal override void TrimParameterSize(IDbDataParameter param, int size)
        {
            // Overrides the base no-op so OLE DB parameters get an explicit size.
            param.Size = size;
        }
        #endregion

		#region ** overrides

		/// <summary>
		/// Initializes information about the SQL dialect for the given connection, according to the connection string.
		/// </summary>
		/// <remarks>
		/// The function resets the dialect information to its defaults and then adjusts it for
		/// SQL Server, Jet and Oracle OLE DB providers.
		/// </remarks>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        protected override void InitSqlInfo()
        {
            // Reset first so that switching providers drops the previous provider's settings. A
            // missing or unrecognized provider keeps the defaults.
            SqlInfo.ResetDefaults();
            bool isSQLServer, isJet, isMSDASQL, isOracle;
            // Upper-cased so provider names match regardless of case.
            string cstr = m_connectionString.ToUpper();

            int pName = cstr.IndexOf("PROVIDER");
            if (pName == -1)
                return;

            cstr = cstr.Trim() ;
            pName = cstr.IndexOf("=");    // "Provider =" or "Provider="
            if (pName == -1)
                return;

            cstr = cstr.Trim() ;

            // Tested in this order, and the first provider name found anywhere in the string
            // decides.
            if (cstr.IndexOf("SQLOLEDB") != -1)
            {
                isSQLServer = true;
                isJet = false; isMSDASQL = false; isOracle = false;
            }
            else if (cstr.IndexOf("MICROSOFT.JET.OLEDB") != -1)
            {
                isJet = true;
                isSQLServer = false; isMSDASQL = false; isOracle = false;
            }
            else if (cstr.IndexOf("MSDASQL") != -1)
            {
                isMSDASQL = true;
                isSQLServer = false; isJet = false; isOracle = false;
            }
            else if (cstr.IndexOf("MSDAORA") != -1 || cstr.IndexOf("ORAOLEDB") != -1)
            {
                isOracle = true;
                isSQLServer = false; isJet = false; isMSDASQL = false;
            }
            else
                return;

            // setting compatibility mode with provider functioning
            if (isOracle)
            {
                SqlInfo.Syntax = SqlSyntaxEnum.Oracle;
                SqlInfo.NameQuote = SqlQuoteEnum.DoubleQuote;
                SqlInfo.IdentityColumnLastValueSelect =
                    "SELECT %AUTOINCREMENTSEQUENCENAME%.CURRVAL FROM DUAL";
                SqlInfo.DefaultInInsertValues = true;
            }
            else
            {
                if (isSQLServer)
                {
                    SqlInfo.IdentityColumnLastValueSelect = "SELECT @@IDENTITY";
                    SqlInfo.DefaultInInsertValues = true;
                }
                else if (isJet)
                {
                    SqlInfo.IdentityColumnLastValueSelect = "SELECT @@IDENTITY";
                }
                // can't say anything for MSDASQL & MSDASQL.1
            }
        }

        /// <summary>
        /// Gets fixed value of the of the ConnectionType property.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType
        {
            get
            {
                return ConnectionTypeEnum.OleDb;
            }
        }

        /// <summary>
		/// Returns OLE DB connection string that would be successfully used to open a connection.
		/// </summary>
		protected internal override string GetInitialOleDbConnectionString
		{
			get
			{
				return MessageStrings.JetOleDbConnectionString;
			}
		}

        /// <summary>
        /// Returns the literal connection type is returned as the default connection name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string ConnectionTypeName
        {
            get 
            {
                return MessageStrings.OleDbProviderName;
            }
        }

        /// <summary>
        /// Gets the type, System.Data.OleDb.OleDbDataAdapter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type DataAdapterType
        {
            get { return typeof(OleDbDataAdapter); }
        }

        /// <summary>
        /// Gets the type, System.Data.OleDb.OleDbCommand.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type CommandCompType
        {
            get { return typeof(OleDbCommand); }
        }

        /// <summary>
        /// Gets the type, System.Data.OleDb.OleDbConnection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type ConnectionCompType
        {
            get { return typeof(OleDbConnection); }
        }

        /// <summary>
        /// Select command of C1OleDbConnection has oleDbSelectCommand name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string NewSelectCommandName
        {
            get { return "oleDbSelectCommand"; }
        }
		#endregion
	}

	#endregion

	#region * C1SqlServerConnection

	/// <summary>
	/// The C1SqlServerConnection support Microsoft SQL Server databases.
	/// </summary>
	public class C1SqlServerConnection : Connection
	{
		#region ** constructors

		/// <summary>
		/// Creates a new instance with the specified schema.
		/// </summary>
		public C1SqlServerConnection(Schema schema) : base(schema)
		{
			// These values are set only in the constructors. This class does not override
			// InitSqlInfo, so changing ConnectionString keeps them. The base constructor has
			// already added the connection to the schema by this point.
			InitSqlInfoForSqlServer();
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public C1SqlServerConnection() : base()
		{
			InitSqlInfoForSqlServer();
		}
		#endregion

        internal override IDbConnection CreateInternalDbConnection()
        {
            return new SqlConnection();
        }

        #region ** object model

        /// <summary>
        /// Creates an IDbConnection object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override IDbConnection CreateDbConnection()
        {
            return new SqlConnection();
        }

        /// <summary>
        /// Creates an IDbDataParameter object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override IDbDataParameter CreateParameter()
        {
            return new SqlParameter();
        }

        /// <summary>
        /// Returns the <see cref="SqlDbType"/> enumeration class.
        /// </summary>
        /// <returns>
        /// <see cref="SqlDbType"/> class.
        /// </returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type GetNativeDbTypeEnum()
        {
            return typeof(SqlDbType);
        }

		/// <summary>
		/// Sets the native DB type for the parameter object.
		/// </summary>
		/// <param name="param">Parameter object to set type to</param>
		/// <param name="nativeDbType">Native DB type value of <see cref="SqlDbType"/> enumeration</param>
		/// <param name="type">.NET type to use in case value is invalid or is <see cref="SqlDbType.Variant"/></param>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override void SetNativeDbType(IDbDataParameter param, int nativeDbType, Type type)
		{
			SqlParameter p = (SqlParameter)param;
            SqlDbType dataType = SqlDbType.Variant;
            if (Enum.IsDefined(typeof(SqlDbType), nativeDbType))
                dataType = (SqlDbType)Enum.ToObject(typeof(SqlDbType), nativeDbType);
            // Variant or an undefined value falls back to the .NET type. When that maps to
            // DbType.Object, the parameter's type is left untouched.
            if (dataType == SqlDbType.Variant)
            {
                DbType dbType = FieldTypes.StdTypeToDbType(type);
                if (dbType != DbType.Object)
                    p.DbType = dbType;
            }
            else
                p.SqlDbType = dataType;
		}

        /// <summary>
        /// Returns the native type value of for the internal type name given.
        /// </summary>
        /// <param name="intTypeName">internal type name to convert</param>
        /// <returns><see cref="SqlDbType"/> value or -1</returns>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override int GetNativeDbTypeFromInternalType(string intTypeName)
        {
            try
            {
                // Case-insensitive, so "nvarchar" gives SqlDbType.NVarChar. Null, empty or unknown
                // names throw and yield -1. A numeric string parses to that number even if
                // SqlDbType does not define it; SetNativeDbType then treats the value as Variant.
                return (int)Enum.Parse(typeof(SqlDbType), intTypeName, true);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns parameter name prefixed with @.
        /// </summary>
        /// <param name="paramNum">Parameter number valid in the current query (0-based).</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns>An object that can be easily converted to string, containing the parameter name.</returns>
        protected internal override string GetSqlParamName(int paramNum, string paramName)
        {
            // Example: paramName "id" gives "@id"; paramNum is ignored.
            return "@" + paramName;
        }

        /// <summary>
        /// Returns parameter name prefixed with @.
        /// </summary>
        /// <param name="paramNum">Parameter number valid in the current query (0-based).</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns>An object that can be easily converted to string, containing the parameter name.</returns>
        protected internal override string GetFullParamName(int paramNum, string paramName)
        {
            return "@" + paramName;
        }
        #endregion

        #region ** helper functions

        private void InitSqlInfoForSqlServer()
        {
            SqlInfo.IdentityColumnLastValueSelect = "SELECT @@IDENTITY";
            SqlInfo.DefaultInInsertValues = true;
        }
        #endregion

        #region ** overrides

        /// <summary>
        /// Gets fixed value of the of the ConnectionType property.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType
        {
            get
            {
                return ConnectionTypeEnum.SqlServer;
            }
        }

		/// <summary>
		/// Returns OLE DB connection string that would be successfully used to open a connection.
		/// </summary>
		protected internal override string GetInitialOleDbConnectionString
		{
			get
			{
				return MessageStrings.SqlOleDbConnectionString;
			}
		}

        /// <summary>
        /// Returns the literal connection type is returned as the default connection name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string ConnectionTypeName
        {
            get 
            {
                return MessageStrings.SqlServerProviderName;
            }
        }

        /// <summary>
        /// Gets the type, representing a Microsoft SQL Server .NET data provider adapter.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type DataAdapterType
        {
            get { return typeof(SqlDataAdapter); }
        }
        /// <summary>
        /// Gets the type, representing a Microsoft SQL Server .NET data provider command.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type CommandCompType
        {
            get { return typeof(SqlCommand); }
        }
        /// <summary>
        /// Gets the type, representing a Microsoft SQL Server .NET data provider connection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override Type ConnectionCompType
        {
            get { return typeof(SqlConnection); }
        }

        /// <summary>
        /// Select command of C1SqlServerConnection has sqlSelectCommand name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public override string NewSelectCommandName
        {
            get { return "sqlSelectCommand"; }
        }
        #endregion

        #region == Reverse engineering support

        /// <summary>
        /// Keywords kept by FilterByConnectionType for SQL Server. Because a match needs a
        /// following '=', the order of names sharing a prefix, such as "Net" and "Network Library",
        /// does not change the result.
        /// </summary>
        internal static string[] sqlServerKeywords =
{
	"Application Name",
	"AttachDBFilename", "Extended Properties", "Initial File Name",
	"Connect Timeout", "Connection Timeout",
	"Connection Lifetime", "Connection Reset", "Current Language",
	"Data Source", "Server", "Address", "Addr", "Network Address",
	"Enlist", "Initial Catalog", "Database",
	"Integrated Security", "Trusted_Connection",
	"Max Pool Size", "Min Pool Size", "Network Library", "Net", "Packet Size", "Password", "Pwd",
	"Persist Security Info", "Pooling", "User ID", "Workstation ID"
};
        #endregion
    }

    #endregion
}
