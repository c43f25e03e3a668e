/*
 * Implements an ADO.NET DbConnection that turns a connection string into option tables and opens a
 * HanaInternalConnection, either from a process-wide pool manager or as a new session. The
 * ConnectionString setter must run before Open. It splits the string into ADO-level options
 * (_connOpts), server-level options (_connOptsHana) and a rewritten server string (_hanaConnStr),
 * and caches all of these in static tables keyed by the raw string. After the session exists, Open
 * runs setup statements (current schema, init string, isolation level) through HanaCommand and may
 * enlist in the ambient System.Transactions transaction. Close and Dispose either leave an
 * enlisted session to its transaction, return a pooled one, or disconnect it. Static regex helpers
 * remove and extract key=value pairs, understanding braced, single-quoted and double-quoted
 * values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.EnterpriseServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Each instance wraps at most one HanaInternalConnection in _conn, assigned by Open and
    /// cleared by Dispose; _state tracks the wrapper, not the server session.
    /// </summary>
    public sealed class HanaConnection : DbConnection
    {
        /// <summary>
        /// Re-read from the pooling option at every Open. UnPool clears it, but Dispose decides by
        /// _conn.Pooled, not by this flag.
        /// </summary>
        private bool _isPooled;
        /// <summary>
        /// Set only by ChangePassword. Open then returns as soon as the session exists, skipping
        /// schema, init string, isolation level, enlistment and the StateChange event.
        /// </summary>
        private bool _openForChangePassword;
        /// <summary>
        /// Raw string as last assigned: null before any assignment, "" after an empty or whitespace
        /// assignment.
        /// </summary>
        private string _connStr;
        /// <summary>
        /// Output of AdaptToHanaConnectionString: ADO-only options are removed and ADO key names
        /// are renamed to server names. This is the string the internal connection receives.
        /// </summary>
        private string _hanaConnStr;
        /// <summary>
        /// Raw string with user and password keys stripped by RemoveSensitiveKeys. It is passed to
        /// the pool manager and copied onto the internal connection in Open.
        /// </summary>
        private string _safeConnStr;
        /// <summary>
        /// When non-null, this property value overrides the init-string option; GetInitString trims
        /// it and strips one pair of wrapping braces or quotes.
        /// </summary>
        private string _initString;
        /// <summary>
        /// Every connection assigned the same raw string receives this same Hashtable instance from
        /// s_connOptsCached, so a change made through one wrapper would be seen by all of them.
        /// </summary>
        private Hashtable _connOpts;
        /// <summary>
        /// Server-level key/value table built by ParseConnectionString; used for non-pooled opens
        /// and read by ChangePassword for the user name.
        /// </summary>
        private Hashtable _connOptsHana;
        private HanaInternalConnection _conn;
        private HanaCommand _asyncCmd;
        private bool _showConnFormOnFail = true;
        /// <summary>
        /// Defaults to true and is refreshed from the options on each full Open; exposed through
        /// ReturnHanaDecimal.
        /// </summary>
        private bool _returnHanaDecimal = true;
        private ConnectionState _state;
        private HanaMetaDataCollectionNames _metaDataInfo;
        /// <summary>
        /// Created lazily by GetDatabaseInfo and dropped in Dispose, so after a reopen the values
        /// come from the new session.
        /// </summary>
        private HanaDatabaseInfo _dbInfo;
        /// <summary>
        /// Copied from s_currentId in Init and passed to every trace call to tell instances apart.
        /// </summary>
        private int _objectId;
        /// <summary>
        /// Four caches keyed by the exact raw connection string; the ConnectionString setter fills
        /// all four together under the lock on s_connOptsCached.SyncRoot.
        /// </summary>
        private static Hashtable s_connOptsCached;
        private static Hashtable s_connOptsCachedHana;
        private static Hashtable s_hanaConnStrCached;
        private static Hashtable s_safeConnStrCached;

        /// <summary>
        /// Shared by all instances; pooled opens allocate from it, and Dispose hands pooled
        /// sessions back to it.
        /// </summary>
        private static HanaConnectionPoolManager s_poolManager;
        private static HanaUnmanagedDll s_unmanagedDll;

        /// <summary>
        /// True when the current process is named devenv, compared case-insensitively. It makes the
        /// ConnectionString getter return the full string and allows ShowConnectionForm.
        /// </summary>
        private static bool s_isHostedByVisualStudio;

        /// <summary>
        /// s_currentId supplies _objectId, s_openCount is bumped by every Open call including
        /// failed ones, and s_reuseCount is bumped only through AddReuseCount.
        /// </summary>
        private static int s_currentId;
        private static int s_openCount;
        private static int s_reuseCount;

        /// <summary>
        /// Backing delegates for the public InfoMessage and StateChange events; only the
        /// synchronized accessors near the end of the class add or remove handlers.
        /// </summary>
        event HanaInfoMessageEventHandler _InfoMessage;

        event StateChangeEventHandler _StateChange;

        /// <summary>
        /// Runs once before first use, so s_keyValuePatterns exists before any GetRegExPattern call
        /// made by the ConnectionString setter.
        /// </summary>
        static HanaConnection()
        {
            s_unmanagedDll = HanaUnmanagedDll.Instance;
            s_currentId = 0;
            s_openCount = 0;
            s_reuseCount = 0;
            // {0} is the key. The four alternatives cover a {braced} value, a single-quoted value
            // with '' escapes, a double-quoted value with "" escapes, and a plain value running to
            // the next ';'. Doubled braces are String.Format escapes for literal braces. Each
            // pattern starts at the string start or a ';', so a match includes its leading
            // separator.
            s_keyValuePatterns = new String[]
            {
                @"((;|^)(\s)*{0}(\s)*=(\s)*{{(\s|\S)*}}(\s)*([^;])*)",
                @"((;|^)(\s)*{0}(\s)*=(\s)*'(('')|[^'])*'(\s)*([^;])*)",
                @"((;|^)(\s)*{0}(\s)*=(\s)*""(("""")|[^""])*""(\s)*([^;])*)",
                @"((;|^)(\s)*{0}(\s)*=([^;])*([^;])*)"
            };

            s_poolManager = new HanaConnectionPoolManager();
            s_connOptsCached = new Hashtable();
            s_connOptsCachedHana = new Hashtable();
            s_hanaConnStrCached = new Hashtable();
            s_safeConnStrCached = new Hashtable();

            String processName = Process.GetCurrentProcess().ProcessName;
            s_isHostedByVisualStudio = (0 == String.Compare("devenv", processName, StringComparison.InvariantCultureIgnoreCase));
        }

        public HanaConnection()
        {
            Init();
        }

        /// <summary>
        /// Wraps the setter so that parse errors are reported against this constructor's
        /// connectionString parameter.
        /// </summary>
        public HanaConnection(String connectionString)
        {
            Init();
            try
            {
                ConnectionString = connectionString;
            }
            catch (ArgumentException e)
            {
                // Cuts the message at the first CRLF, dropping the parameter-name line that
                // ArgumentException appends. For example, "Bad option\r\nParameter name: value"
                // becomes "Bad option" before the exception is rethrown naming connectionString.
                string marker = "\r\n";

                int markerIndex = e.Message.IndexOf(marker);
                int msgEnd = markerIndex >= 0 ? markerIndex : e.Message.Length;

                throw new ArgumentException(e.Message.Substring(0, msgEnd), "connectionString");
            }
        }

        #region private methods

        /// <summary>
        /// Returns the count as it was before the increment.
        /// </summary>
        static internal int AddReuseCount()
        {
            return s_reuseCount++;
        }

        private void CheckConnStrForCredential(object credential) { }

        internal object GetCredential()
        {
            return _credential;
        }

        private static int GetPoolCount()
        {
            return s_poolManager.GetPoolCount();
        }

        private static int GetPooledConnectionCount()
        {
            return s_poolManager.GetConnectionCount();
        }

        /// <summary>
        /// Native callback target. The char* is read as UTF-8 bytes, and the byte is cast straight
        /// to HanaMessageType. Nothing is raised when there are no InfoMessage subscribers at call
        /// time.
        /// </summary>
        unsafe private void MessageHandler(byte msgType, int code, char* msg)
        {
            if (_InfoMessage != null)
            {
                HanaMessageType type ;
                type = (HanaMessageType)msgType;
                HanaInfoMessageEventArgs args = new HanaInfoMessageEventArgs(type, code, HanaUtility.GetStringFromUtf8((byte*)msg));
                _InfoMessage(this, args);
            }
        }

        /// <summary>
        /// Same path as Dispose(true); on a connection that is not open it does nothing, so it may
        /// be called repeatedly.
        /// </summary>
        public override void Close()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.Close|API>", _objectId);
                Dispose(/*disposing*/true);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Acts only on an open connection. When disposing is false, the session is just detached
        /// from the message callback and _state stays Open.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_state == ConnectionState.Open)
            {
                // Detaches the callback first, so the session being released can no longer raise
                // InfoMessage on this wrapper.
                _conn.SetMessageCallback(null);
                if (disposing)
                {
                    // An enlisted session is only flagged Disposed and left to its transaction,
                    // because closing or pooling it here would take it away from the transaction.
                    if (_conn.Enlisted)
                    {
                        _conn.Disposed = true;
                    }
                    else if (_conn.Pooled)
                    {
                        s_poolManager.ReturnConnection(_conn);
                    } // _conn.Close sends a disconnect directive to the
                    else
                    {
                        _conn.Close();
                    } // server and we don't want to do that if we are a pooled connection
                    // _state is set to Closed before the event fires, so StateChange handlers that
                    // read State see Closed.
                    _state = ConnectionState.Closed;
                    FireStateChange(ConnectionState.Open, ConnectionState.Closed);
                    // Dropping _conn and _dbInfo means the next Open, which may receive a
                    // different pooled session, starts with no cached server information.
                    _conn = null;
                    _dbInfo = null;
                }
            }
        }

        /// <summary>
        /// Shared by both constructors; each call takes the next object id.
        /// </summary>
        private void Init()
        {
            _initString = null;
            _connStr = null;
            _connOpts = null;
            _conn = null;
            _objectId = s_currentId++;
            _state = ConnectionState.Closed;
        }


        #endregion private methods

        #region internal properties

        internal HanaCommand AsyncCommand
        {
            get { return _asyncCmd; }
            set { _asyncCmd = value; }
        }

        /// <summary>
        /// Local transaction of the current session, or null when closed; CreateCommand binds new
        /// commands to it.
        /// </summary>
        internal HanaTransaction Transaction
        {
            get
            {
                if (_conn == null)
                {
                    return null;
                }
                return _conn.Transaction;
            }
        }

        internal String HanaConnectionString
        {
            get { return _hanaConnStr; }
        }

        internal String SafeConnectionString
        {
            get { return _safeConnStr; }
        }

        #endregion internal properties

        #region public properties
        public String InitString
        {
            get { return _initString; }
            set { _initString = value; }
        }


        override public String ConnectionString
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_ConnectionString|API>", _objectId);
                // Null only before any assignment; callers receive "" rather than null.
                if (_connStr == null)
                {
                    return "";
                }

                // Test mode returns the adapted server string, then the removed ADO-only options
                // in brackets, in s_nonHanaConnectionOptions order. For example, "X=1" with
                // removed a=1 and b=2 gives "X=1[a=1;b=2]". The brackets are appended even when
                // nothing was removed.
                if (HanaConnectionOptions.GetAdoDotNetTesting(_connOpts))
                {
                    string hanaConnectionString;
                    Hashtable removedOptions;
                    AdaptToHanaConnectionString(_connStr, out hanaConnectionString, out removedOptions);
                    StringBuilder connStr = new StringBuilder(hanaConnectionString);
                    connStr.Append("[");
                    int nAddedKeys = 0;
                    foreach (string key in HanaConnectionOptions.s_nonHanaConnectionOptions)
                    {
                        if (removedOptions.ContainsKey(key))
                        {
                            if (nAddedKeys > 0)
                                connStr.Append(";");
                            connStr.Append(key);
                            connStr.Append("=");
                            connStr.Append(removedOptions[key]);
                            nAddedKeys++;
                        }
                    }
                    connStr.Append("]");
                    return connStr.ToString();
                }
                else
                {
                    // The full string, including the password, is returned when persist security
                    // info is set, in design mode, or inside a devenv process.
                    if (HanaConnectionOptions.GetPersistSecurityInfo(_connOpts) || DesignMode || s_isHostedByVisualStudio)
                    {
                        return _connStr;
                    }
                    else
                    {
                        // A stack walk, repeated on every get, decides whether Entity Framework
                        // types are calling; they also get the unmodified string.
                        if (CalledByEntityFramework())
                        {
                            return _connStr;
                        }
                        else
                        {
                            string strOut;
                            string removedKey, removedValue;
                            // Only the returned copy loses the password keys; _connStr itself is
                            // unchanged, so Open still has the credentials.
                            RemoveKeyValuesFromString(_connStr, HanaConnectionOptions.s_passwordKeys, false, out strOut, out removedKey, out removedValue);
                            return strOut;
                        }
                    }
                }
            }

            set
            {
                HanaTrace.PropertyCall("<HanaConnection.set_ConnectionString|API>", _objectId);
                // The string cannot change under an open session; ChangeDatabase therefore closes
                // before assigning.
                if (_state == ConnectionState.Open)
                {
                    Exception e = new InvalidOperationException(HanaRes.GetString(10981, "ConnectionString"));
                    HanaTrace.Exception(e);
                    throw e;
                }

                // A blank value sets _connOpts to null but leaves _connOptsHana, _hanaConnStr and
                // _safeConnStr from the previous value. Open then rejects the empty _connStr.
                if (value == null || value.Trim().Length < 1)
                {
                    _connStr = "";
                    _connOpts = null;
                    return;
                }
                lock (s_connOptsCached.SyncRoot)
                {
                    // The key is the exact string, so "Server=a" and "server=a " are separate
                    // cache entries that are each parsed once.
                    if (s_connOptsCached.Contains(value))
                    {
                        _connOpts = (Hashtable)s_connOptsCached[value];
                        _connOptsHana = (Hashtable)s_connOptsCachedHana[value];
                        _hanaConnStr = (string)s_hanaConnStrCached[value];
                        _safeConnStr = (string)s_safeConnStrCached[value];
                    }
                    else
                    {
                        // The out arguments are the fields themselves, and ParseConnectionString
                        // also writes _hanaConnStr directly. Those fields are therefore already
                        // overwritten if parsing throws partway, while _connStr keeps its old
                        // value and nothing is cached.
                        ParseConnectionString(value, out _connOpts, out _connOptsHana);
                        _safeConnStr = RemoveSensitiveKeys(value);
                        s_connOptsCached[value] = _connOpts;
                        s_connOptsCachedHana[value] = _connOptsHana;
                        s_hanaConnStrCached[value] = _hanaConnStr;
                        s_safeConnStrCached[value] = _safeConnStr;
                    }
                }
                // Assigned only after parsing succeeds, so a rejected string leaves the previous
                // _connStr in place.
                _connStr = value;
                CheckConnStrForCredential(_credential);
            }
        }

        /// <summary>
        /// Round-trips the string through DbConnectionStringBuilder. Removal ignores key case, and
        /// the result is the builder's re-serialized form, so spacing and quoting may differ from
        /// the input.
        /// </summary>
        private static string RemoveSensitiveKeys(string connStr)
        {
            string[] sensitiveKeys = new string[] {
                "user id",
                "userid",
                "uid",
                "user name",
                "username",
                "password",
                "pwd"
            };

            DbConnectionStringBuilder cb = new DbConnectionStringBuilder();
            cb.ConnectionString = connStr;
            foreach (string key in sensitiveKeys)
            {
                cb.Remove(key);
            }

            return cb.ConnectionString;
        }

        /// <summary>
        /// Reverse lookup by reference identity: it finds the cache entry whose ADO table is this
        /// exact instance and returns its server table. A table that did not come from the cache
        /// gives null. This is a linear scan of the whole cache.
        /// </summary>
        static internal Hashtable GetConnectionOptionsHana(Hashtable connOpts)
        {
            foreach (DictionaryEntry de in s_connOptsCached)
            {
                if (de.Value == connOpts)
                {
                    return s_connOptsCachedHana[de.Key] as Hashtable;
                }
            }
            return null;
        }

        private bool CalledByEntityFramework()
        {
            string[] entityFrameworkAssemblyNames = new string[] {
                "System.Data.Entity"
            };
            // Checks every frame and returns true at the first declaring type whose full name
            // starts with "System.Data.Entity", ignoring case. Frames with no method or declaring
            // type are skipped.
            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
            if (stackTrace != null)
            {
                for (int i = 0; i < stackTrace.FrameCount; i++)
                {
                    System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(i);
                    if (stackFrame != null)
                    {
                        System.Reflection.MethodBase method = stackFrame.GetMethod();
                        if (method != null)
                        {
                            System.Type methodClass = method.DeclaringType;
                            if (methodClass != null)
                            {
                                foreach (string entityFrameworkAssemblyName in entityFrameworkAssemblyNames)
                                {
                                    if (methodClass.FullName != null && methodClass.FullName.StartsWith(entityFrameworkAssemblyName, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only when _showConnFormOnFail is set, the process is devenv, and some stack frame's
        /// declaring type name starts with one of the listed prefixes, ignoring case. Open uses
        /// this to decide whether to show the dialog.
        /// </summary>
        private bool ShowConnectionForm()
        {
            if (this._showConnFormOnFail && s_isHostedByVisualStudio)
            {
                string[] visualStudioControlName = new string[]
                {
                    "Microsoft.VSDesigner.Data.DataSourceWizard",
                    "Microsoft.VisualStudio.DataTools.DBPackage.DataViewNode",
                    "Microsoft.VSDesigner.Data.VS.DataPreviewDialog"
                };

                StackTrace methodTrace = new StackTrace();
                for (int i = 0; i < methodTrace.FrameCount; i++)
                {
                    StackFrame frame = methodTrace.GetFrame(i);
                    MethodBase method = frame.GetMethod();
                    Type methodClass = method.DeclaringType;

                    foreach (string s in visualStudioControlName)
                    {
                        if (methodClass.FullName.IndexOf(s, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Read from the parsed options, so it is available while the connection is closed.
        /// </summary>
        override public int ConnectionTimeout
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_ConnectionTimeout|API>", _objectId);
                return HanaConnectionOptions.GetConnectionTimeout(_connOpts);
            }
        }

        private void GetDatabaseInfo()
        {
            if (_dbInfo == null)
            {
                _dbInfo = new HanaDatabaseInfo(this);
            }
        }

        /// <summary>
        /// While open the value comes from the live session through _dbInfo; while closed it falls
        /// back to the database option in the connection string.
        /// </summary>
        override public String Database
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_Database|API>", _objectId);
                if (_state == ConnectionState.Open)
                {
                    GetDatabaseInfo();
                    return _dbInfo.Database;
                }
                else
                {
                    return HanaConnectionOptions.GetDatabase(_connOpts);
                }
            }
        }

        /// <summary>
        /// Same open/closed split as Database: live session information, or the server option from
        /// the string.
        /// </summary>
        override public String DataSource
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_DataSource|API>", _objectId);
                if (_state == ConnectionState.Open)
                {
                    GetDatabaseInfo();
                    return _dbInfo.DataSource;
                }
                else
                {
                    return HanaConnectionOptions.GetServer(_connOpts);
                }
            }
        }

        /// <summary>
        /// Unlike Database and DataSource, this has no closed-state fallback and throws.
        /// </summary>
        override public String ServerVersion
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_ServerVersion|API>", _objectId);
                if (_state == ConnectionState.Open)
                {
                    GetDatabaseInfo();
                    return _dbInfo.ServerVersion;
                }
                else
                {
                    Exception e = new InvalidOperationException(HanaRes.GetString(10982));
                    HanaTrace.Exception(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Reading State has a side effect: if the wrapper is Open but the internal connection is
        /// missing or not alive, Close runs. That fires StateChange Open to Closed and releases the
        /// session by the Dispose rules before Closed is returned.
        /// </summary>
        override public ConnectionState State
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_State|API>", _objectId);
                if (_state == ConnectionState.Open)
                {
                    if (_conn == null || _conn.IsAlive == false)
                    {
                        Close();
                    }
                }
                return _state;
            }
        }

        internal ConnectionState GetConnectionState()
        {
            return _state;
        }

        internal bool ReturnHanaDecimal
        {
            get
            {
                return _returnHanaDecimal;
            }
        }
        #endregion public properties

        #region public methods

        /// <summary>
        /// Unspecified goes to the parameterless overload, which uses
        /// HanaTransaction.DefaultIsolationLevel. Any other level is validated and converted by the
        /// IsolationLevel overload.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.BeginDbTransaction|API>", _objectId, "IsolationLevel");
                HanaTransaction.CheckIsolationLevel(isolationLevel);

                if (isolationLevel == IsolationLevel.Unspecified)
                {
                    return BeginTransaction();
                }

                return BeginTransaction(isolationLevel);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Locally begins a transaction.  The isolation level for this transaction is always the default (i.e. HanaTransaction.DefaultIsolationLevel)
        /// </summary>
        /// <returns></returns>
        public HanaTransaction BeginTransaction()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.BeginTransaction|API>", _objectId);
                return _BeginTransaction(HanaTransaction.DefaultIsolationLevel);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Locally begins a transaction with the specified isolation level.  Isolation level must be one of the ADO.Net IsolationLevel values
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <returns></returns>
        public HanaTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.BeginTransaction|API>", _objectId, "IsolationLevel");
                HanaTransaction.CheckIsolationLevel(isolationLevel);
                return BeginTransaction(HanaTransaction.ConvertToHanaIsolationLevel(isolationLevel));
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Locally begin a transaction with the specified Hana isolation level
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <returns></returns>
        public HanaTransaction BeginTransaction(HanaIsolationLevel isolationLevel)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.BeginTransaction|API>", _objectId, "HanaIsolationLevel");
                return _BeginTransaction(isolationLevel);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// All public BeginTransaction overloads arrive here. It requires an open connection, no
        /// local transaction already on the session, and no enlistment in an ambient transaction.
        /// SetConnection links the new transaction back to this wrapper.
        /// </summary>
        private HanaTransaction _BeginTransaction(HanaIsolationLevel isolationLevel)
        {
            if (_state != ConnectionState.Open)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(10982));
                HanaTrace.Exception(e);
                throw e;
            }

            if (_conn.Transaction != null)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(10998));
                HanaTrace.Exception(e);
                throw e;
            }

            if (_conn.Enlisted)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(17886));
                HanaTrace.Exception(e);
                throw e;
            }

            HanaTransaction tran = _conn.BeginTransaction(isolationLevel);
            tran.SetConnection(this);
            return tran;
        }

        /// <summary>
        /// The database is changed by close, rewrite, reopen. The new session comes from Open as
        /// usual, so StateChange fires twice and nothing bound to the old session carries over.
        /// </summary>
        override public void ChangeDatabase(String database)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ChangeDatabase|API>", _objectId, "database");
                if (_state != ConnectionState.Open)
                {
                    Exception e = new InvalidOperationException(HanaRes.GetString(10983));
                    HanaTrace.Exception(e);
                    throw e;
                }

                if (database == null || database.Trim().Length < 1)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10984), "database");
                    HanaTrace.Exception(e);
                    throw e;
                }

                Close();
                string removedValue;
                string removedKey;
                string strOut;
                // All aliases of the database key are removed, then the first alias is appended
                // with the name double-quoted and inner quotes doubled. With key K first among
                // s_databaseKeys, "Server=h;K=a" plus my"db becomes "Server=h;K=\"my\"\"db\"".
                RemoveKeyValuesFromString(_connStr, HanaConnectionOptions.s_databaseKeys, false, out strOut, out removedKey, out removedValue);
                string keyString = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_databaseKeys)[0] as string;
                ConnectionString = String.Format("{0};{1}=\"{2}\"", strOut, keyString, database.Replace("\"", "\"\""));
                Open();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.CreateDbCommand|API>", _objectId);
                return CreateCommand();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// The command is bound to the session's current local transaction, which is null when
        /// there is none or when closed.
        /// </summary>
        new public HanaCommand CreateCommand()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.CreateCommand|API>", _objectId);
                HanaCommand cmd = new HanaCommand("", this, Transaction);
                return cmd;
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        private Hashtable GetSqldbcConnectionOptions()
        {
            return _conn.GetSqldbcConnectionOptions();
        }

        override public void Open()
        {
            // Incremented before any check, so rejected and failed opens are counted too.
            s_openCount += 1;
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.Open|API>", _objectId);
                if (_state == ConnectionState.Open)
                {
                    Exception e = new InvalidOperationException(HanaRes.GetString(10985));
                    HanaTrace.Exception(e);
                    throw e;
                }

                // Covers both a never-assigned string and the "" left by a blank assignment.
                if (_connStr == null || _connStr.Trim().Length < 1)
                {
                    Exception e = new InvalidOperationException(HanaRes.GetString(10986, "ConnectionString"));
                    HanaTrace.Exception(e);
                    throw e;
                }

                // The permission demand comes before any session is created or taken from the
                // pool.
                HanaPermission permission = new HanaPermission(PermissionState.None);
                permission.Demand();

                object credential = null;
                _isPooled = HanaConnectionOptions.GetPooling(_connOpts);

                // The native callback delegate is created only if InfoMessage has subscribers now.
                // Handlers added after Open get no server messages until the next Open.
                _msgDelegate = (_InfoMessage == null ? null : new HanaInfoMessageDelegate(MessageHandler));
                try
                {
                    // Pooled opens pass the ADO options table to the pool manager, while direct
                    // opens pass the server-level table to HanaInternalConnection.
                    if (_isPooled)
                    {
                        _conn = s_poolManager.AllocateConnection(this, credential, SafeConnectionString, _hanaConnStr, _connOpts, _credential, _msgDelegate);
                    }
                    else
                    {
                        _conn = new HanaInternalConnection(this, false, credential, _hanaConnStr, null, _credential, _connOptsHana, _msgDelegate);
                    }
                }
                catch (Exception e)
                {
                    // For native error -102, marked as password expired, a GC.Collect is run and
                    // the same allocation is retried once. A second failure propagates. Any other
                    // error, or any non-HanaException, is rethrown unless the dialog branch below
                    // applies.
                    if (e is HanaException)
                    {
                        int errorCode = ((HanaException)e).Errors[0].NativeError;
                        if (errorCode == -102) // password expired
                        {
                            GC.Collect();
                            if (_isPooled)
                            {
                                _conn = s_poolManager.AllocateConnection(this, credential, SafeConnectionString, _hanaConnStr, _connOpts, _credential, _msgDelegate);
                            }
                            else
                            {
                                _conn = new HanaInternalConnection(this, false, credential, _hanaConnStr, null, _credential, _connOptsHana, _msgDelegate);
                            }
                        }
                        else if (errorCode == -103 && ShowConnectionForm())
                        {
                            // For native error -103, when ShowConnectionForm is true, an assembly
                            // is loaded by a strong name built from this assembly's version. Its
                            // factory is created by reflection and CreateConnectionDialog2 is
                            // called with the current string. A non-null dialog supplies a new
                            // ConnectionString and the open is retried once; otherwise the
                            // original exception is rethrown.
                            string vsPackageAssemblyName = "Sap.VSPackage.Hana";
                            string vsPackageAssemblyFullName = String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", vsPackageAssemblyName, Assembly.GetExecutingAssembly().GetName().Version.ToString(), "45e32ce7b4dc5bc8");

                            Assembly vsPackageAssembly = Assembly.Load(vsPackageAssemblyFullName);
                            object obj = vsPackageAssembly.CreateInstance(vsPackageAssemblyName + ".HanaDataObjectFactory");
                            MethodInfo createConnectionDialogMethod = obj.GetType().GetMethod("CreateConnectionDialog2");
                            object connectionDialog = createConnectionDialogMethod.Invoke(obj, new object[] { null, ConnectionString });

                            if (connectionDialog != null)
                            {
                                PropertyInfo prop = connectionDialog.GetType().GetProperty("ConnectionString");
                                string resultConnString = prop.GetValue(connectionDialog, null) as string;
                                // Allowed because _state is still Closed here. The new string is
                                // parsed and cached like any assignment and can itself throw.
                                this.ConnectionString = resultConnString;

                                if (_isPooled)
                                {
                                    _conn = s_poolManager.AllocateConnection(this, credential, SafeConnectionString, _hanaConnStr, _connOpts, _credential, _msgDelegate);
                                }
                                else
                                {
                                    _conn = new HanaInternalConnection(this, false, credential, _hanaConnStr, null, _credential, _connOptsHana, _msgDelegate);
                                }
                            }
                            else
                            {
                                throw e;
                            }
                        }
                        else
                        {
                            throw e;
                        }
                    }
                    else
                        throw e;
                }

                // Set before the setup statements below, which run through this same connection
                // object. If any of them throws, _state stays Open with _conn assigned and no
                // StateChange is raised.
                _state = ConnectionState.Open;
                if (_openForChangePassword)
                    return;

                _returnHanaDecimal = HanaConnectionOptions.GetReturnHanaDecimal(_connOpts);

                _conn.SafeConnectionString = _safeConnStr;

                if (_msgDelegate != null)
                {
                    _conn.SetMessageCallback(_msgDelegate);
                }
                // The schema name is double-quoted with inner quotes doubled, so my"s runs as SET
                // SCHEMA "my""s".
                string database = HanaConnectionOptions.GetCurrentSchema(_connOpts).Trim();
                if (database.Length > 0)
                {
                    using (HanaCommand hanaCmd = new HanaCommand("SET SCHEMA \"" + database.Replace("\"", "\"\"") + "\"", this))
                    {
                        hanaCmd.ExecuteNonQuery();
                    }
                }
                
                if (_conn.IsNew)
                {
                    _conn.IsNew = false;
                }

                // The init statement runs after the schema is set; an empty or null result from
                // GetInitString runs nothing.
                string initString = GetInitString();
                if (initString != null && initString.Length > 0)
                {
                    using (HanaCommand hanaCmd = new HanaCommand(initString, this))
                    {
                        hanaCmd.ExecuteNonQuery();
                    }
                }

                // The value is uppercased before being placed into the statement, so "read
                // committed" runs as SET TRANSACTION ISOLATION LEVEL READ COMMITTED.
                if (_connOpts.ContainsKey(HanaConnectionOptions.s_isolationLevelKeys))
                {
                    string isolationLevel = HanaConnectionOptions.GetIsolationLevel(_connOpts).Trim();
                    if (isolationLevel.Length > 0)
                    {
                        using (HanaCommand hanaCmd = new HanaCommand("SET TRANSACTION ISOLATION LEVEL " + isolationLevel.ToUpper(), this))
                        {
                            hanaCmd.ExecuteNonQuery();
                        }
                    }
                }

                // Auto-enlistment needs both the enlist option and an ambient transaction.
                // StateChange fires only after every setup step has succeeded.
                if (HanaConnectionOptions.GetEnlist(_connOpts) && System.Transactions.Transaction.Current != null)
                {
                    _EnlistTransaction(System.Transactions.Transaction.Current);
                }
                FireStateChange(ConnectionState.Closed, ConnectionState.Open);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public override void EnlistTransaction(System.Transactions.Transaction transaction)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.EnlistTransaction|API>");
                _EnlistTransaction(transaction);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// A DTC transaction is converted through TransactionInterop. A null argument passes
        /// through as null, which does nothing on an unenlisted session but throws on an enlisted
        /// one.
        /// </summary>
        public void EnlistDistributedTransaction(ITransaction transaction)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.EnlistDistributedTransaction|API>");
                System.Transactions.Transaction systemTx = null;
                if (transaction != null)
                {
                    systemTx = System.Transactions.TransactionInterop.GetTransactionFromDtcTransaction((System.Transactions.IDtcTransaction)transaction);
                }
                _EnlistTransaction(systemTx);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Preconditions: the connection is open and has no local transaction. If the session is
        /// already enlisted, the same transaction is a no-op and any other, including null, throws.
        /// Otherwise a non-null transaction is enlisted and null is ignored.
        /// </summary>
        private void _EnlistTransaction(System.Transactions.Transaction tran)
        {
            if (ConnectionState.Open != _state)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(10982));
                HanaTrace.Exception(e);
                throw e;
            }

            if (Transaction != null)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(17882));
                HanaTrace.Exception(e);
                throw e;
            }

            if (_conn.Enlisted)
            {
                if (tran != null && tran.Equals(_conn.EnlistedTransaction))
                {
                    return;
                }

                Exception ex = new InvalidOperationException(HanaRes.GetString(17883));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (null != tran)
            {
                _conn.Enlist(tran);
            }
        }

        /// <summary>
        /// A closed connection reports false rather than reading _conn, which is null then.
        /// </summary>
        private bool Enlisted
        {
            get
            {
                if (ConnectionState.Open != _state)
                    return false;
                return _conn.Enlisted;
            }
        }

        /// <summary>
        /// Throws an InvalidOperationException with no message when the connection is not open.
        /// </summary>
        public bool IsCloudEditionServer
        {
            get
            {
                if (ConnectionState.Open == _state)
                    return _conn.IsCloudEditionServer;
                throw new InvalidOperationException();
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// The InitString property wins over the init-string option. After trimming, one matching
        /// pair of outer braces, double quotes or single quotes is removed, with no unescaping
        /// inside. For example, "{ SET X }" becomes "SET X"; a one-character string is left as it
        /// is.
        /// </summary>
        private string GetInitString()
        {
            string initString = null;
            if (_initString != null)
            {
                initString = _initString.Trim();
            }
            else
            {
                initString = HanaConnectionOptions.GetInitString(_connOpts);
                if (initString != null)
                {
                    initString = initString.Trim();
                }
            }

            if (initString != null && initString.Length >= 2)
            {
                if ((initString[0] == '{' && initString[initString.Length - 1] == '}') ||
                    (initString[0] == '"' && initString[initString.Length - 1] == '"') ||
                    (initString[0] == '\'' && initString[initString.Length - 1] == '\''))
                {
                    initString = initString.Substring(1, initString.Length - 2).Trim();
                }
            }

            return initString;
        }

        /// <summary>
        /// Every alias is removed from connStr, which is passed by ref so the caller sees the
        /// shrinking string. The value of a later alias in the list overrides an earlier one.
        /// Within one alias the first occurrence wins: "a=1;a=2" yields "1", since removal runs
        /// back to front.
        /// </summary>
        private string GetConnectionParameter(ArrayList keys, ref string connStr)
        {
            string removedKey;
            string resultParameter = null;
            foreach (string key in keys)
            {
                string strOut;
                RemoveKeyValuesFromString(connStr, key, true, out connStr, out removedKey, out strOut);
                if (!string.IsNullOrEmpty(strOut))
                {
                    resultParameter = strOut;
                }
            }
            return resultParameter;
        }

        /// <summary>
        /// Steps: adapt the string and collect ADO-only options, extract each known server option
        /// under its first alias, and require the leftover to be plain key=value pairs. Validation
        /// happens before and after extraction.
        /// </summary>
        private void ParseConnectionString(string connStr, out Hashtable connOptions, out Hashtable connOptionsHana)
        {
            connOptionsHana = new Hashtable();

            // Assigns the _hanaConnStr instance field directly, which the ConnectionString setter
            // then reads into the cache.
            AdaptToHanaConnectionString(connStr, out _hanaConnStr, out connOptions);

            CheckConnectionOptions(connOptions);

            // An empty server string, for example one with only ADO options, returns with an empty
            // server table and skips the second round of checks.
            if (_hanaConnStr.Length < 1)
            {
                return;
            }

            string tempConnStr = _hanaConnStr;

            // Known options are stored in both tables under the first alias. A DSN value is
            // replaced by the HanaOdbcDataSource object found for it, and an unknown DSN name
            // throws.
            foreach (string connectionOtions in HanaConnectionOptions.s_hanaConnectionOptions)
            {
                ArrayList keys = HanaConnectionOptions.GetKeys(connectionOtions);
                string result = GetConnectionParameter(keys, ref tempConnStr);
                if (!string.IsNullOrEmpty(result))
                {
                    if (HanaConnectionOptions.s_dsnKeys.Equals(connectionOtions))
                    {
                        HanaOdbcDataSource ods = HanaOdbcDataSource.FindOdbcDataSource(result);
                        if (ods == null)
                        {
                            Exception e = new ArgumentException(HanaRes.GetString(26865, result), "value");
                            HanaTrace.Exception(e);
                            throw e;
                        }
                        connOptions[keys[0]] = ods;
                        connOptionsHana[keys[0]] = ods;
                    }
                    else
                    {
                        connOptions[keys[0]] = result;
                        connOptionsHana[keys[0]] = result;
                    }
                }
            }

            // The leftover is split on ';' with no quote handling. Each segment must contain
            // exactly one '=' and a non-empty key. "a=" is accepted but not stored, while "b",
            // "x=y=z" and an empty segment, such as one after a trailing ';', all throw.
            if (!string.IsNullOrEmpty(tempConnStr))
            {
                string[] strArray = tempConnStr.Split(new char[] { ';' });
                foreach (string s in strArray)
                {
                    bool addMoreOption = true;
                    string[] sArray = s.Split(new char[] { '=' });
                    if (sArray.Length == 2)
                    {
                        string key = sArray[0].Trim();
                        string value = sArray[sArray.Length - 1].Trim();
                        if (key.Length > 0)
                        {
                            addMoreOption = false;
                            if (value.Length > 0)
                            {
                                connOptionsHana[key] = value;
                            }
                        }
                    }

                    if (addMoreOption)
                    {
                        Exception e = new ArgumentException(HanaRes.GetString(10977), "value");
                        HanaTrace.Exception(e);
                        throw e;
                    }
                }
            }

            // Checks run again after extraction because the tables now hold every option; an
            // invalid server isolation level is rejected here.
            CheckConnectionOptions(connOptions);
            CheckHanaConnectionOptions(connOptionsHana);
        }
        #endregion private methods

        #region static methods

        new public static void ClearAllPools()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ClearAllPools|API>");
                s_poolManager.ClearAllPools();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        new public static void ClearPool(HanaConnection connection)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ClearPool|API>");
                s_poolManager.ClearPool(connection);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Bool options must pass Convert.ToBoolean, and integer options must parse as Int32 and be
        /// non-negative. Only the exact lowercase keys listed here are checked.
        /// </summary>
        private static void CheckConnectionOptions(Hashtable connOptions)
        {
            CheckBoolConnectionOption(connOptions, "pooling");
            CheckBoolConnectionOption(connOptions, "enlist");
            CheckBoolConnectionOption(connOptions, "persist security info");

            CheckIntConnectionOption(connOptions, "connect timeout");
            CheckIntConnectionOption(connOptions, "connection timeout");
            CheckIntConnectionOption(connOptions, "connection lifetime");

            CheckIntConnectionOption(connOptions, "min pool size");
            CheckIntConnectionOption(connOptions, "max prepared statements");

            string keyString = "max pool size";

            // A max pool size of 0 passes the non-negative check above, so it is rejected
            // separately.
            CheckIntConnectionOption(connOptions, keyString);
            if (connOptions.Contains(keyString))
            {
                int intValue = Convert.ToInt32(connOptions[keyString]);
                if (intValue == 0)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10978, keyString, (string)connOptions[keyString]), "value");
                    HanaTrace.Exception(e);
                    throw e;
                }
            }


            // A missing min pool size reads as null, which Convert.ToInt32 turns into 0. A max of
            // 5 with a min of 10 throws, while equal values pass.
            string key1 = "max pool size";
            string key2 = "min pool size";
            if (connOptions.Contains(key1) || connOptions.Contains(key1))
            {
                int maxPoolSize = Convert.ToInt32(connOptions[key1]);
                int minPoolSize = Convert.ToInt32(connOptions[key2]);
                if (maxPoolSize < minPoolSize)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10980), "value");
                    HanaTrace.Exception(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Keys are compared ignoring case; any value that ConvertIsolationLevel maps to a negative
        /// number is rejected.
        /// </summary>
        private static void CheckHanaConnectionOptions(Hashtable connOptions)
        {
            string keyString = HanaConnectionOptions.s_isolationLevelKeys;
            foreach (DictionaryEntry ent in connOptions)
            {
                if (String.Compare(ent.Key as string, keyString, true) == 0)
                {
                    int il = HanaConnectionOptions.ConvertIsolationLevel(ent.Value as string);
                    if (il < 0)
                    {
                        Exception e = new ArgumentException(HanaRes.GetString(10978, ent.Key as string, ent.Value as string), "value");
                        HanaTrace.Exception(e);
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only strings Convert.ToBoolean understands, such as "true" or "False"; anything
        /// else, for example "yes", becomes ArgumentException 10978.
        /// </summary>
        private static void CheckBoolConnectionOption(Hashtable connOptions, string key)
        {
            if (connOptions.Contains(key))
            {
                string boolStr = (string)connOptions[key];
                try
                {
                    Convert.ToBoolean(boolStr);
                }
                catch (Exception)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10978, key, boolStr), "value");
                    HanaTrace.Exception(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Non-numeric, overflowing and negative values all become the same ArgumentException 10978
        /// naming the key and its text.
        /// </summary>
        private static void CheckIntConnectionOption(Hashtable connOptions, string key)
        {
            if (connOptions.Contains(key))
            {
                int intValue;
                string intStr = (string)connOptions[key];
                try
                {
                    intValue = Convert.ToInt32(intStr);
                }
                catch (Exception)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10978, key, intStr), "value");
                    HanaTrace.Exception(e);
                    throw e;
                }
                if (intValue < 0)
                {
                    Exception e = new ArgumentException(HanaRes.GetString(10978, key, intStr), "value"); 
                    HanaTrace.Exception(e);
                    throw e;
                }
            } 
        }


        private static String[] s_keyValuePatterns;
        /// <summary>
        /// For each alias from GetKeys, all matches of the combined pattern are found, ignoring
        /// case, and removed from last to first so earlier indices stay valid. The key text goes
        /// into the pattern as is, so it is read as regex syntax. Returns whether any alias
        /// matched; removedKey and removedValue come from the last alias that matched, at its first
        /// occurrence.
        /// </summary>
        private static bool RemoveKeyValuesFromString(string connStrIn, string keysString, bool removeQuotesFromValue, out String connStrOut, out String removedKey, out String removedValue)
        {
            bool found = false;
            connStrOut = null;
            removedKey = null;
            removedValue = null;

            // Null or blank input yields "" with no match and null key and value.
            if (connStrIn == null || connStrIn.Trim().Length < 1)
            {
                connStrOut = "";
                return found;
            }

            ArrayList keys = HanaConnectionOptions.GetKeys(keysString);
            StringBuilder connStr = new StringBuilder(connStrIn);
            foreach (string key in keys)
            {
                MatchCollection matches = Regex.Matches(
                        connStr.ToString(),
                        GetRegExPattern(key),
                        RegexOptions.IgnoreCase
                    );

                if (matches.Count > 0)
                    found = true;
                for (int loop = matches.Count - 1; loop >= 0; loop--)
                {
                    Match m = matches[loop];
                    removedKey = key;
                    removedValue = GetValueFromKeyValuePair(m.Value, removeQuotesFromValue);
                    Debug.Assert(removedValue != null, "Value cannot be null");
                    // A match at index 0 has no leading ';', so the following ';' is removed
                    // instead. For example, removing a from "a=1;b=2" gives "b=2", while removing
                    // b from "a=1;b=2;c=3" removes ";b=2" and gives "a=1;c=3".
                    if (m.Index == 0 && m.Length < connStr.Length && connStr[m.Length] == ';')
                    {
                        connStr.Remove(m.Index, m.Length + 1);
                    }
                    else
                    {
                        connStr.Remove(m.Index, m.Length);
                    }
                }
            }
            connStrOut = connStr.ToString();
            return found;
        }

        /// <summary>
        /// ADO-only options are first removed, and their unquoted non-empty values are stored under
        /// the alias that matched. s_adoConnectionOptions is then read as flat pairs of ADO key and
        /// server key: each ADO key found is removed and appended once under the server name with
        /// its raw value. With pair X,Y, "A=1;X=2" becomes "A=1;Y=2".
        /// </summary>
        private static void AdaptToHanaConnectionString(string adoConnStr, out string hanaConnStr, out Hashtable removedOptions)
        {
            string key;
            string value;

            hanaConnStr = adoConnStr;
            removedOptions = new Hashtable();

            foreach (string s in HanaConnectionOptions.s_nonHanaConnectionOptions)
            {
                if (RemoveKeyValuesFromString(hanaConnStr, s, true, out hanaConnStr, out key, out value) && value != null && value.Length > 0)
                    removedOptions[key] = value;
            }


            for (int i = 0; i < HanaConnectionOptions.s_adoConnectionOptions.Length; i += 2)
            {
                if (RemoveKeyValuesFromString(hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i], false, out hanaConnStr, out key, out value))
                {
                    // A ';' is added only when the remaining string is non-empty and does not
                    // already end with one.
                    if (hanaConnStr.Length > 0 && hanaConnStr[hanaConnStr.Length - 1] != ';')
                    {
                        hanaConnStr = string.Format("{0};{1}={2}", hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i + 1], value);
                    }
                    else
                    {
                        hanaConnStr = string.Format("{0}{1}={2}", hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i + 1], value);
                    }
                }
            }
        }

        /// <summary>
        /// Formats each pattern with the key and joins them with '|', giving one regex with four
        /// alternatives.
        /// </summary>
        private static string GetRegExPattern(string key)
        {
            StringBuilder builder = new StringBuilder(256);
            for (int patternIndex = 0; patternIndex < s_keyValuePatterns.Length; patternIndex++)
            {
                if (patternIndex > 0)
                    builder.Append("|");
                builder.Append(String.Format(s_keyValuePatterns[patternIndex], key));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Everything after the first '=' is trimmed; the leading ';' of a match lies before it and
        /// is dropped. With unquoting, one outer pair of single or double quotes is removed and
        /// doubled inner quotes are collapsed, so " 'a''b' " gives a'b. Braced values, and values
        /// with trailing text after the closing quote, are returned unchanged.
        /// </summary>
        private static string GetValueFromKeyValuePair(String pair, bool removeQuotesFromValue)
        {
            string strOut = "";
            int pos = pair.IndexOf('=', 0);
            if (pos >= 0)
            {
                strOut = pair.Substring(pos + 1).Trim();
                if (removeQuotesFromValue)
                {
                    if (strOut.Length >= 2 && strOut[0] == '\'' && strOut[strOut.Length - 1] == '\'')
                    {
                        strOut = strOut.Substring(1, strOut.Length - 2).Replace("''", "'");
                    }
                    else if (strOut.Length >= 2 && strOut[0] == '\"' && strOut[strOut.Length - 1] == '\"')
                    {
                        strOut = strOut.Substring(1, strOut.Length - 2).Replace("\"\"", "\"");
                    }
                }
            }
            return strOut;
        }
        #endregion static methods

        #region more internal properties
        internal HanaInternalConnection InternalConnection
        {
            get
            {
                return _conn;
            }
        }
        #endregion more internal properties

        #region more private methods
        /// <summary>
        /// Raised by Open after setup and by Dispose after closing, with the old and new states.
        /// </summary>
        private void FireStateChange(ConnectionState originalState, ConnectionState currentState)
        {
            if (_StateChange != null)
            {
                StateChangeEventArgs sceArgs = new StateChangeEventArgs(originalState, currentState);
                _StateChange(this, sceArgs);
            }
        }

        /// <summary>
        /// Effective only until the next Open, which reloads _isPooled from the options.
        /// </summary>
        internal void UnPool()
        {
            if (_isPooled)
            {
                _isPooled = false;
            }
        }

        /// <summary>
        /// The parameterless overload lists the metadata collections themselves by requesting
        /// MetaDataCollections.
        /// </summary>
        override public DataTable GetSchema()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.GetSchema|API>", _objectId);
                return GetSchema(HanaMetaDataCollectionNames.MetaDataCollections, null);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }


        override public DataTable GetSchema(String collection)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.GetSchema|API>", _objectId, "collection");
                return GetSchema(collection, null);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }
        /// <summary>
        /// _metaDataInfo is created on first use and, unlike _dbInfo, is kept across Close and
        /// reopen.
        /// </summary>
        override public DataTable GetSchema(String collection, String[] restrictions)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.GetSchema|API>", _objectId, "collection", "restrictions");
                if (_metaDataInfo == null)
                {
                    _metaDataInfo = new HanaMetaDataCollectionNames(this);
                }
                return _metaDataInfo.GetSchema(collection, restrictions);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        #endregion more private methods


        /// <summary>
        /// Holds the delegate created in Open for as long as this wrapper lives, so the instance
        /// handed to SetMessageCallback stays referenced.
        /// </summary>
        private HanaInfoMessageDelegate _msgDelegate;

		private object _credential;
		/// <summary>
		/// MethodImplOptions.Synchronized makes each add and remove lock on this instance, so
		/// concurrent subscriptions do not lose handlers.
		/// </summary>
		public event HanaInfoMessageEventHandler InfoMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _InfoMessage += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _InfoMessage -= value; }
		}

		override public event StateChangeEventHandler StateChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _StateChange += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _StateChange -= value; }
		}

        /// <summary>
        /// Opens a private, non-pooled connection by appending Pooling=False. Because
        /// _openForChangePassword is set, Open stops once the session exists and skips schema, init
        /// and enlistment. The password expired retry in Open also applies here.
        /// </summary>
        public static void ChangePassword(string connectionString, string newPassword)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ChangePassword|API>", new string[] { "connectionString", "newPassword" });
                if (connectionString == null)
                {
                    Exception e = new ArgumentNullException("connectionString");
                    HanaTrace.Exception(e);
                    throw e;
                }
                if (newPassword == null)
                {
                    Exception e = new ArgumentNullException("newPassword");
                    HanaTrace.Exception(e);
                    throw e;
                }

                using (HanaConnection conn = new HanaConnection(connectionString + ";Pooling=False"))
                {
                    conn._openForChangePassword = true;
                    conn.Open();
                    string userNameKey = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_userIdKeys)[0] as string;
                    // The user name is read under the first user-id alias, which is where
                    // ParseConnectionString stored it.
                    string userName = conn._connOptsHana[userNameKey] as string;
                    HanaCommand hanaCmd = conn.CreateCommand();
                    // The user name is uppercased and both values have inner double quotes
                    // doubled, so user ab"c and password p"w give ALTER USER "AB""C" PASSWORD
                    // "p""w".
                    hanaCmd.CommandText = string.Format("ALTER USER \"{0}\" PASSWORD \"{1}\"", userName.ToUpper().Replace("\"", "\"\""), newPassword.Replace("\"", "\"\""));
                    hanaCmd.ExecuteNonQuery();
                }
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }

        }
    }
}
