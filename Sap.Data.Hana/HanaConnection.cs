/*
 * Implements the ADO.NET DbConnection for this driver: it turns a connection string into validated
 * option tables plus a native connection string, opens a physical connection either through the
 * shared static pool manager or directly, runs setup SQL, and on Close or Dispose hands the
 * physical connection back to the pool or closes it. Setting ConnectionString parses the text with
 * RemoveKeyValuesFromString and the regex patterns in s_keyValuePatterns, and caches every result
 * per exact string in static tables shared by all instances. The string may only change while the
 * connection is closed. Open then applies the current schema, the init string, the isolation level
 * and ambient-transaction enlistment, in that order, before it raises StateChange. Transactions,
 * commands, database info and schema queries all go through _conn, the current
 * HanaInternalConnection, which is null while closed.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Transactions;
using System.Reflection;
using System.Diagnostics;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Each instance is a lightweight handle around _conn. Close and Dispose share one path and
    /// leave the connection string in place, so a closed instance can be opened again without
    /// setting anything new.
    /// </summary>
    public sealed class HanaConnection : DbConnection
    {
        /// <summary>
        /// Recomputed from the Pooling option on every Open. GetPoolStatistics reads it, and UnPool
        /// clears it only until the next Open sets it again.
        /// </summary>
        private Boolean _isPooled;
        /// <summary>
        /// Only Open and Closed are ever assigned. The State getter may turn Open into Closed when
        /// the physical connection is no longer alive.
        /// </summary>
        private ConnectionState _state;
        /// <summary>
        /// Taken from s_currentId in Init and passed to every trace call, so trace output from
        /// different connections can be told apart.
        /// </summary>
        private Int32 _objectId;
        /// <summary>
        /// Parsed driver options keyed by the exact connection-string text, so two strings that
        /// differ only in spacing are parsed and cached separately. The setter locks this table's
        /// SyncRoot while it reads or writes all four caches. GetConnectionOptionsHana finds
        /// entries by the reference identity of the Hashtable instances stored here.
        /// </summary>
        private static Hashtable s_connOptsCached;
        // Split connection string into DotNet ConnOpts and HANA ConnOpts since Hana native API doesn't recognize
        // DotNet prolvided connection strings that don't start with "DRIVER="
        private static Hashtable s_connOptsCachedHana;
        // To avoid invalid connection string exception being thrown while calling the native API
        // we extract HANA connection options from the connection string and store it in the variable that follows
        private static Hashtable s_hanaConnStrCached;
        /// <summary>
        /// The connection text with user and password keys removed. It is cached like the tables
        /// above and later handed to the pool manager and to the internal connection.
        /// </summary>
        private static Hashtable s_safeConnStrCached;
        /// <summary>
        /// One pool manager per process, shared by every instance. ClearPool, ClearAllPools and the
        /// pooled branch of Open all go through it.
        /// </summary>
        private static HanaConnectionPoolManager s_poolManager;
        private static HanaUnmanagedDll s_unmanagedDll;
        /// <summary>
        /// Set once in the static constructor. It makes the ConnectionString getter return the
        /// unmasked text, and it lets ShowConnectionForm allow the login-dialog retry in Open.
        /// </summary>
        private static Boolean s_isHostedByVisualStudio;
        /// <summary>
        /// Post-incremented in Init, so the first connection created gets object id 0.
        /// </summary>
        private static Int32 s_currentId = 0;
        /// <summary>
        /// Incremented before any check in Open, so failed and rejected calls are counted as well.
        /// </summary>
        private static Int32 s_openCount = 0;
        /// <summary>
        /// Changed only through AddReuseCount.
        /// </summary>
        private static Int32 s_reuseCount = 0;
        /// <summary>
        /// Four alternatives, each taking the key in place of {0}: a value in braces, in single
        /// quotes, in double quotes, or unquoted. A match starts at the beginning of the string or
        /// at a ';'. Regex alternation tries them in this order, so for "Server=h;Pwd='a;b';X=1"
        /// with key pwd, the single-quote form matches all of ";Pwd='a;b'" and ";X=1" is kept. The
        /// unquoted form would have stopped at the ';' inside the quotes.
        /// </summary>
        private static String[] s_keyValuePatterns = {
                              "((;|^)(\\s)*{0}(\\s)*=(\\s)*{{(\\s|\\S)*}}(\\s)*([^;])*)", // {} quoted
                              "((;|^)(\\s)*{0}(\\s)*=(\\s)*\'((\'\')|[^\'])*\'(\\s)*([^;])*)", // single quoted
                              "((;|^)(\\s)*{0}(\\s)*=(\\s)*\"((\"\")|[^\"])*\"(\\s)*([^;])*)", // double quoted
                              "((;|^)(\\s)*{0}(\\s)*=([^;])*([^;])*)" // non-quoted OR invalid quoted value
                              };

        /// <summary>
        /// Raised by MessageHandler. Open installs the native callback only if this event already
        /// has a subscriber at that moment, so a handler attached after Open receives nothing until
        /// the next Open.
        /// </summary>
        public event HanaInfoMessageEventHandler InfoMessage;
        public override event StateChangeEventHandler StateChange;

        /// <summary>
        /// Runs once before first use. It creates the shared pool manager and the four string
        /// caches that every instance's ConnectionString setter reads and fills.
        /// </summary>
        static HanaConnection()
        {
            s_unmanagedDll = HanaUnmanagedDll.Instance;

            s_poolManager = new HanaConnectionPoolManager();
            s_connOptsCached = new Hashtable();
            s_connOptsCachedHana = new Hashtable();
            s_hanaConnStrCached = new Hashtable();
            s_safeConnStrCached = new Hashtable();

            String procName = Process.GetCurrentProcess().ProcessName;
            // The process name is compared to devenv case-insensitively with the invariant
            // culture. A process that merely contains that name does not count.
            s_isHostedByVisualStudio = (0 == String.Compare("devenv", procName, StringComparison.InvariantCultureIgnoreCase));
        }

        public HanaConnection()
        {
            Init();
        }

        /// <summary>
        /// Setting ConnectionString here runs the full parse and validation, so a malformed string
        /// fails in the constructor rather than at Open.
        /// </summary>
        public HanaConnection(String connectionString)
        {
            Init();
            try
            {
                ConnectionString = connectionString;
            }
            catch (ArgumentException ae)
            {
                // Only the platform's newline sequence is searched, so a message that breaks lines
                // with a different sequence is passed on whole.
                String newline = "\r\n";
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    newline = "\n";
                }

                // Keeps the first line of the inner message and drops the rest. For example, "Bad
                // value\r\nmore text" becomes "Bad value" on Windows. The new exception names
                // connectionString as the parameter in place of the inner one.
                Int32 i = ae.Message.IndexOf(newline);
                Int32 n = (i >= 0) ? i : ae.Message.Length;
                throw new ArgumentException(ae.Message.Substring(0, n), "connectionString");
            }
        }

        /// <summary>
        /// Post-increment, so the value returned is the count before this call; the first caller
        /// gets 0.
        /// </summary>
        internal static Int32 AddReuseCount()
        {
            return s_reuseCount++;
        }

        private Boolean _showConnFormOnFail = true;
        private Boolean _openForChangePassword = false;
        private String _connStr = null;
        private String _hanaConnStr = null;
        private String _safeConnStr = null;
        private String _initString = null;
        private Hashtable _connOpts = null;
        private Hashtable _connOptsHana = null;
        private HanaInternalConnection _conn = null;
        private HanaCommand _asyncCmd = null;
        private HanaMetaDataCollectionNames _metaDataInfo = null;
        private HanaDatabaseInfo _dbInfo = null;
        private Boolean _returnHanaDecimal = true;
        private HanaInfoMessageDelegate _msgDelegate;
        private Object _credential = null;

        private void CheckConnStrForCredential(Object credential)
        {
            return;
        }

        internal Object GetCredential()
        {
            return _credential;
        }

        private static Int32 GetPoolCount()
        {
            return s_poolManager.GetPoolCount();
        }

        private static Int32 GetPooledConnectionCount()
        {
            return s_poolManager.GetConnectionCount();
        }

        /// <summary>
        /// Native callback for server messages, installed by Open through _msgDelegate. When
        /// InfoMessage has no subscribers it returns without decoding anything.
        /// </summary>
        unsafe private void MessageHandler(Byte msgType, Int32 code, Char* msg)
        {
            // Optimization to prevent heavy weight string buildup if no one is listening 

            if (InfoMessage != null)
            {
                HanaMessageType type = (HanaMessageType)msgType;
                // The message pointer is read as a byte sequence and decoded as UTF-8, not as
                // UTF-16 characters, even though it arrives typed as Char*.
                HanaInfoMessageEventArgs args = new HanaInfoMessageEventArgs(type, code, HanaUtility.GetStringFromUtf8((Byte*)msg));

                InfoMessage(this, args);
            }
        }

        /// <summary>
        /// Same as Dispose: the connection string and event handlers stay on this object, so Open
        /// can be called again afterwards.
        /// </summary>
        public override void Close()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.Close|API>", _objectId);

                Dispose(true);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Does nothing unless the connection is open, so repeated Close or Dispose calls are
        /// harmless. With disposing false, only the message callback is detached.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (_state == ConnectionState.Open)
            {
                try
                {
                    // Runs before the physical connection is handed on, so no further server
                    // messages are routed to this instance's handler.
                    _conn.SetMessageCallback(null);

                    if (disposing)
                    {
                        // If it is enlisted in a transaction, we can't return it yet.
                        // It has to be cleaned up and returned to the factory when the transaction engages.
                        if (_conn.Enlisted)
                        {
                            // The transaction-completion side picks up the Disposed flag. This
                            // instance still moves to Closed below and drops its reference to
                            // _conn.
                            _conn.Disposed = true;
                        }
                        else
                        {
                            // Uses the internal connection's own Pooled flag, not _isPooled, so a
                            // connection that UnPool marked is still returned if its internal
                            // object says it is pooled.
                            if (_conn.Pooled)
                            {
                                s_poolManager.ReturnConnection(_conn);
                            }
                            else
                            {
                                _conn.Close();
                            }
                        }

                        // _state changes before the event fires, so StateChange handlers already
                        // see Closed. The references are dropped only after the handlers have run.
                        _state = ConnectionState.Closed;
                        FireStateChange(ConnectionState.Open, ConnectionState.Closed);

                        _conn = null;
                        _dbInfo = null;
                    }
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Gives each instance a new object id and a Closed state. Both constructors call it before
        /// any option is parsed.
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

        internal HanaCommand AsyncCommand
        {
            get
            {
                return _asyncCmd;
            }
            set
            {
                _asyncCmd = value;
            }
        }

        /// <summary>
        /// Null while closed. Otherwise it is the local transaction started by BeginTransaction on
        /// the current internal connection, which CreateCommand attaches to new commands.
        /// </summary>
        internal HanaTransaction Transaction
        {
            get
            {
                if (_conn == null)
                {
                    return null;
                }
                else
                {
                    return _conn.Transaction;
                }
            }
        }

        /// <summary>
        /// The native connection string produced by ParseConnectionString, with driver-only keys
        /// removed and renamed keys substituted. It is cached per connection text.
        /// </summary>
        internal String HanaConnectionString
        {
            get
            {
                return _hanaConnStr;
            }
        }

        internal String OriginalConnectionString
        {
            get { return _connStr; }
        }

        internal String SafeConnectionString
        {
            get
            {
                return _safeConnStr;
            }
        }

        /// <summary>
        /// When set, it overrides the init-string option from the connection string. GetInitString
        /// still trims it and strips one pair of enclosing braces or quotes.
        /// </summary>
        public String InitString
        {
            get
            {
                return _initString;
            }
            set
            {
                _initString = value;
            }
        }

        /// <summary>
        /// The getter reveals or masks passwords depending on context. The setter parses, validates
        /// and caches the text, and is allowed only while closed.
        /// </summary>
        public override String ConnectionString
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_ConnectionString|API>", _objectId);

                // A connection string that was never set reads back as "". A string that was set
                // to null or whitespace also reads back as "", because the setter stores "".
                if (_connStr == null)
                {
                    return "";
                }

                // In the testing mode given by the options, the getter rebuilds the adapted native
                // string from the raw text and appends the removed driver-only options in
                // brackets. The result looks like "<native string>[k1=v1;k2=v2]", listed in the
                // order of s_nonHanaConnectionOptions.
                if (HanaConnectionOptions.GetAdoDotNetTesting(_connOpts))
                {
                    String hanaConnStr;
                    Hashtable removedOpts;

                    AdaptToHanaConnectionString(_connStr, out hanaConnStr, out removedOpts);

                    StringBuilder strBld = new StringBuilder(hanaConnStr);

                    strBld.Append("[");

                    Int32 count = 0;

                    foreach (String key in HanaConnectionOptions.s_nonHanaConnectionOptions)
                    {
                        if (removedOpts.ContainsKey(key))
                        {
                            if (count > 0)
                            {
                                strBld.Append(";");
                            }

                            strBld.Append(key);
                            strBld.Append("=");
                            strBld.Append(removedOpts[key]);

                            count++;
                        }
                    }

                    strBld.Append("]");

                    return strBld.ToString();
                }

                // The raw text, passwords included, is returned when Persist Security Info is on,
                // in design mode, inside the devenv host, or when an Entity Framework type is on
                // the call stack. The conditions short-circuit, so the stack walk runs only if all
                // the earlier ones are false.
                if (HanaConnectionOptions.GetPersistSecurityInfo(_connOpts) ||
                    DesignMode ||
                    s_isHostedByVisualStudio ||
                    CalledByEntityFramework())
                {
                    return _connStr;
                }
                else
                {
                    String newConnStr, removedKey, removedValue;

                    // Strips every password alias with its value and leaves the quoting of the
                    // other values as it was written.
                    RemoveKeyValuesFromString(_connStr, HanaConnectionOptions.s_passwordKeys, false, out newConnStr, out removedKey, out removedValue);

                    return newConnStr;
                }
            }
            set
            {
                HanaTrace.PropertyCall("<HanaConnection.set_ConnectionString|API>", _objectId);

                // Rejecting changes while open keeps _connStr consistent with the options the live
                // physical connection was opened with. ChangeDatabase and Open's login retry both
                // set the string only while _state is still Closed.
                if (_state == ConnectionState.Open)
                {
                    Exception ex = new InvalidOperationException(
                        HanaRes.GetString(10981, "ConnectionString"));
                    HanaTrace.Exception(ex);
                    throw ex;
                }
                // A null or blank value clears the text and the driver options. Open then rejects
                // the connection with a missing-ConnectionString error.
                if (value == null || value.Trim().Length < 1)
                {
                    _connStr = "";
                    _connOpts = null;
                }
                else
                {
                    // One lock covers all four caches, so the four entries for a string are always
                    // written and read together.
                    lock (s_connOptsCached.SyncRoot)  // s_connOpts is thread safe
                    {
                        // A cache hit reuses the same Hashtable objects as every other connection
                        // with identical text. A parse that throws never reaches the caching
                        // lines, so invalid strings are never cached.
                        if (s_connOptsCached.Contains(value))
                        {
                            _connOpts = (Hashtable)s_connOptsCached[value];
                            _connOptsHana = (Hashtable)s_connOptsCachedHana[value];
                            _hanaConnStr = (String)s_hanaConnStrCached[value];
                            _safeConnStr = (String)s_safeConnStrCached[value];
                        }
                        else
                        {
                            // ParseConnectionString also sets _hanaConnStr as a side effect. That
                            // is why it must run before the line that caches _hanaConnStr.
                            ParseConnectionString(value, out _connOpts, out _connOptsHana);

                            // Computed separately with DbConnectionStringBuilder, so this masked
                            // text follows that builder's parsing rules rather than the
                            // regex-based removal used elsewhere in the class.
                            _safeConnStr = RemoveSensitiveKeys(value);

                            s_connOptsCached[value] = _connOpts;
                            s_connOptsCachedHana[value] = _connOptsHana;
                            s_hanaConnStrCached[value] = _hanaConnStr;
                            s_safeConnStrCached[value] = _safeConnStr;
                        }
                    }

                    // The raw text, password included, is what Open, ChangeDatabase and the
                    // testing branch of the getter work from.
                    _connStr = value;

                    CheckConnStrForCredential(_credential);
                }
            }
        }

        /// <summary>
        /// Parses with DbConnectionStringBuilder, which throws ArgumentException on malformed
        /// syntax and matches keys case-insensitively. Remove on a key that is absent simply
        /// returns false. The string is rebuilt from the builder, so its formatting can differ from
        /// the input.
        /// </summary>
        private static String RemoveSensitiveKeys(String connStr)
        {
            String[] rmvKeys = { "user id", "userid", "uid", "user name", "username", "password", "pwd" };

            DbConnectionStringBuilder securedConnStr = new DbConnectionStringBuilder();

            securedConnStr.ConnectionString = connStr;

            foreach (String key in rmvKeys)
            {
                securedConnStr.Remove(key);
            }

            return securedConnStr.ConnectionString;
        }

        /// <summary>
        /// Reverse lookup: it finds the cache entry whose driver-option table is the same object as
        /// connOpts, then returns the native table cached under the same text. A table that never
        /// came from the cache gives null.
        /// </summary>
        internal static Hashtable GetConnectionOptionsHana(Hashtable connOpts)
        {
            foreach (DictionaryEntry entry in s_connOptsCached)
            {
                if (entry.Value == connOpts)
                {
                    return s_connOptsCachedHana[entry.Key] as Hashtable;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the current call stack and returns true if any frame's declaring type has a full
        /// name starting with System.Data.Entity, ignoring case. Frames whose method or type cannot
        /// be resolved are skipped.
        /// </summary>
        private Boolean CalledByEntityFramework()
        {
            String[] efNamespaces = { "System.Data.Entity" };

            StackTrace st = new StackTrace();

            if (st != null)
            {
                for (Int32 i = 0; i < st.FrameCount; i++)
                {
                    StackFrame sf = st.GetFrame(i);
                    if (sf != null)
                    {
                        MethodBase mb = sf.GetMethod();
                        if (mb != null)
                        {
                            Type t = mb.DeclaringType;
                            if (t != null)
                            {
                                foreach (String ns in efNamespaces)
                                {
                                    if (t.FullName != null && t.FullName.StartsWith(ns, StringComparison.InvariantCultureIgnoreCase))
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
        /// Returns true only inside the devenv host, and only when a frame on the current stack
        /// belongs to a type whose full name starts with one of the three listed designer class
        /// names. Open uses this to decide whether to show a login dialog after a failed login.
        /// </summary>
        private Boolean ShowConnectionForm()
        {
            if (_showConnFormOnFail && s_isHostedByVisualStudio)
            {
                String[] classes = { "Microsoft.VSDesigner.Data.DataSourceWizard", "Microsoft.VisualStudio.DataTools.DBPackage.DataViewNode", "Microsoft.VSDesigner.Data.VS.DataPreviewDialog" };

                StackTrace st = new StackTrace();

                for (Int32 i = 0; i < st.FrameCount; i++)
                {
                    StackFrame sf = st.GetFrame(i);
                    MethodBase mb = sf.GetMethod();
                    Type t = mb.DeclaringType;

                    foreach (String s in classes)
                    {
                        if (t.FullName.IndexOf(s, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Read from the parsed options even while open; no server round trip is made.
        /// </summary>
        public override Int32 ConnectionTimeout
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_ConnectionTimeout|API>", _objectId);

                return HanaConnectionOptions.GetConnectionTimeout(_connOpts);
            }
        }

        /// <summary>
        /// Created on first use while open and cached until Dispose clears it, so the next open
        /// connection queries the server again.
        /// </summary>
        private void GetDatabaseInfo()
        {
            if (_dbInfo == null)
            {
                _dbInfo = new HanaDatabaseInfo(this);
            }
        }

        /// <summary>
        /// While open, the name comes from the server through _dbInfo; while closed, it is the
        /// value given in the connection string, so the two can differ.
        /// </summary>
        public override String Database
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
        /// Same open/closed split as Database: server-reported while open, the Server option while
        /// closed.
        /// </summary>
        public override String DataSource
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
        /// There is no fallback from the options, unlike Database and DataSource, so reading this
        /// while closed throws.
        /// </summary>
        public override String ServerVersion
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
                    Exception ex = new InvalidOperationException(HanaRes.GetString(10982));
                    HanaTrace.Exception(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reading State has a side effect: if the connection is marked Open but the internal
        /// connection is missing or dead, Close runs. That returns it to the pool or closes it and
        /// raises StateChange before Closed is returned.
        /// </summary>
        public override ConnectionState State
        {
            get
            {
                HanaTrace.PropertyCall("<HanaConnection.get_State|API>", _objectId);

                if (_state == ConnectionState.Open)
                {
                    if (_conn == null || !_conn.IsAlive)
                    {
                        Close();
                    }
                }

                return _state;
            }
        }

        /// <summary>
        /// Returns the stored state without the liveness check and Close that the State getter
        /// performs.
        /// </summary>
        internal ConnectionState GetConnectionState()
        {
            return _state;
        }

        /// <summary>
        /// True until the first Open. After that it follows the option as read at the last Open,
        /// except that a change-password Open leaves it unchanged.
        /// </summary>
        internal Boolean ReturnHanaDecimal
        {
            get
            {
                return _returnHanaDecimal;
            }
        }

        protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel isolationLevel)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.BeginDbTransaction|API>", _objectId, "IsolationLevel");

                // Validated here as well as in the overload, because the Unspecified branch skips
                // the overload and its check.
                HanaTransaction.CheckIsolationLevel(isolationLevel);

                // Unspecified maps to HanaTransaction.DefaultIsolationLevel rather than being
                // converted.
                if (isolationLevel == System.Data.IsolationLevel.Unspecified)
                {
                    return BeginTransaction();
                }
                else
                {
                    return BeginTransaction(isolationLevel);
                }
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public new HanaTransaction BeginTransaction()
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
        /// Converts the ADO.NET level to the driver's own enum, then calls the HanaIsolationLevel
        /// overload.
        /// </summary>
        public new HanaTransaction BeginTransaction(System.Data.IsolationLevel isolationLevel)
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
        /// Shared by all BeginTransaction overloads. It requires an open connection, no local
        /// transaction already in progress, and no enlistment in an ambient System.Transactions
        /// transaction; each violation throws InvalidOperationException.
        /// </summary>
        private HanaTransaction _BeginTransaction(HanaIsolationLevel isolationLevel)
        {
            if (_state != ConnectionState.Open)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(10982));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (_conn.Transaction != null)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(10998));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (_conn.Enlisted)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(17886));
                HanaTrace.Exception(ex);
                throw ex;
            }

            HanaTransaction txn = _conn.BeginTransaction(isolationLevel);

            // Links the transaction back to this wrapper, not only to the internal connection that
            // created it.
            txn.SetConnection(this);

            return txn;
        }

        /// <summary>
        /// The database is switched by rewriting the connection string and reconnecting, not by a
        /// SQL statement. The physical connection is closed and a new one is opened.
        /// </summary>
        public override void ChangeDatabase(String database)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ChangeDatabase|API>", _objectId, "database");

                if (_state != ConnectionState.Open)
                {
                    Exception ex = new InvalidOperationException(HanaRes.GetString(10983));
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                if (database == null || database.Trim().Length < 1)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10984), "database");
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                String oldDBName, removedKey, removedValue;
                String remConnStr;

                // Close must come first because the ConnectionString setter throws while open. If
                // the reopen below fails, the instance is left closed with the new string.
                Close();

                // Works on the raw _connStr rather than the getter, so passwords survive even when
                // the getter would mask them. Every alias of the database key is removed.
                RemoveKeyValuesFromString(_connStr, HanaConnectionOptions.s_databaseKeys, false, out remConnStr, out removedKey, out removedValue);
                // The new value is written under the first alias from s_databaseKeys, whatever
                // alias the original text used.
                oldDBName = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_databaseKeys)[0] as String;

                // The value is wrapped in double quotes, with inner quotes doubled. For example,
                // remaining text "Server=h" and database My"Db give Server=h;<first key>="My""Db".
                ConnectionString = String.Format("{0};{1}=\"{2}\"", remConnStr, oldDBName, database.Replace("\"", "\"\""));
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
        /// The command starts with empty text and picks up the current local transaction, which is
        /// null when none is active or the connection is closed.
        /// </summary>
        public new HanaCommand CreateCommand()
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

        /// <summary>
        /// Allocates the physical connection, with one retry in the cases handled below, then marks
        /// the instance Open and runs the setup steps that follow, in order.
        /// </summary>
        public override unsafe void Open()
        {
            s_openCount++;

            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.Open|API>", _objectId);

                if (_state == ConnectionState.Open)
                {
                    Exception ex = new InvalidOperationException(HanaRes.GetString(10985));
                    HanaTrace.Exception(ex);
                    throw ex;
                }
                if (_connStr == null || _connStr.Trim().Length < 1)
                {
                    Exception ex = new InvalidOperationException(HanaRes.GetString(10986, "ConnectionString"));
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                String credential = null;

                // Re-read on every Open, so a connection string changed between opens can switch
                // between pooled and non-pooled.
                _isPooled = HanaConnectionOptions.GetPooling(_connOpts);

                // The delegate exists only if someone was already listening. It is passed to
                // allocation and later installed as the callback only when non-null.
                _msgDelegate = (InfoMessage == null) ? null : new HanaInfoMessageDelegate(MessageHandler);

                try
                {
                    // The pooled path gives the pool the original and masked texts and the driver
                    // options. The direct path builds an internal connection from the native
                    // string and the native option table.
                    if (_isPooled)
                    {
                        _conn = s_poolManager.AllocateConnection(
                            this,
                            credential,
                            OriginalConnectionString,
                            SafeConnectionString,
                            _hanaConnStr,
                            _connOpts,
                            _credential,
                            _msgDelegate
                            );
                    }
                    else  // Non-pooled
                    {
                        _conn = new HanaInternalConnection(
                            this,
                            false,
                            credential,
                            _hanaConnStr,
                            null,
                            _credential,
                            _connOptsHana,
                            _msgDelegate
                            );
                    }
                }
                catch (Exception ex)
                {
                    // Only a HanaException whose first error has native code -102 or -103 gets a
                    // retry. Every other exception is rethrown.
                    if (ex is HanaException)
                    {
                        if (((HanaException)ex).Errors[0].NativeError == -102)
                        {
                            // Hana sometimes needs one more try, because Hana native code may have
                            // some connections available, while the C# GC hasn't gotten to destroy any yet.
                            // This solves the problem when the error is due to the max connections for a user.
                            System.GC.Collect();

                            if (_isPooled)
                            {
                                _conn = s_poolManager.AllocateConnection(
                                    this,
                                    credential,
                                    OriginalConnectionString,
                                    SafeConnectionString,
                                    _hanaConnStr,
                                    _connOpts,
                                    _credential,
                                    _msgDelegate
                                    );
                            }
                            else  // Non-pooled
                            {
                                _conn = new HanaInternalConnection(
                                    this,
                                    false,
                                    credential,
                                    _hanaConnStr,
                                    null,
                                    _credential,
                                    _connOptsHana,
                                    _msgDelegate
                                    );
                            }
                        }
                        else if (((HanaException)ex).Errors[0].NativeError == -103 &&   // user/password not correct, show connect dialog
                                 ShowConnectionForm())
                        {
                            // The designer assembly is loaded by name, using the same version
                            // number as the executing assembly.
                            String ctrlTypeName = "Sap.VSPackage.Hana";
                            String ctrlFullName = String.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}",
                                                                ctrlTypeName,
                                                                Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                                                                "45e32ce7b4dc5bc8"
                                                               );

                            Assembly dataObjectFactoryAssembly = Assembly.Load(ctrlFullName);
                            Object dataObjectFactory = dataObjectFactoryAssembly.CreateInstance(ctrlTypeName + ".HanaDataObjectFactory");
                            MethodInfo method = dataObjectFactory.GetType().GetMethod("CreateConnectionDialog2");
                            // The dialog receives the ConnectionString getter's output. In the
                            // devenv host that is the unmasked text, because
                            // s_isHostedByVisualStudio is true whenever ShowConnectionForm allowed
                            // this branch.
                            Object connectDlg = method.Invoke(dataObjectFactory, new Object[] { null, ConnectionString });

                            if (connectDlg != null)
                            {
                                PropertyInfo propConnStr = connectDlg.GetType().GetProperty("ConnectionString");
                                String updatedConnStr = propConnStr.GetValue(connectDlg, null) as String;

                                // The setter is allowed here because _state is still Closed. It
                                // re-parses the edited text into new options and a new native
                                // string before the retry uses them.
                                ConnectionString = updatedConnStr;

                                if (_isPooled)
                                {
                                    _conn = s_poolManager.AllocateConnection(
                                          this,
                                          credential,
                                          OriginalConnectionString,
                                          SafeConnectionString,
                                          _hanaConnStr,
                                          _connOpts,
                                          _credential,
                                          _msgDelegate
                                          );
                                }
                                else  // Non-pooled
                                {
                                    _conn = new HanaInternalConnection(
                                          this,
                                          false,
                                          credential,
                                          _hanaConnStr,
                                          null,
                                        _credential,
                                          _connOptsHana,
                                          _msgDelegate
                                          );
                                }
                            }
                            else
                            {
                                throw ex;
                            }
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // Set only after allocation succeeded, so a failed Open leaves the instance Closed
                // with no _conn to release.
                _state = ConnectionState.Open;

                // A change-password Open stops here, so it skips schema, init string, isolation
                // level, enlistment and the StateChange event.
                if (_openForChangePassword)
                {
                    return;
                }

                _returnHanaDecimal = HanaConnectionOptions.GetReturnHanaDecimal(_connOpts);
                // The pool-side object is told the masked text, so anything it reports about the
                // connection leaves out user and password keys.
                _conn.SafeConnectionString = _safeConnStr;

                // Now that we are open and pooled, we can define a callback for server events
                // and safely use SQLDBC
                if (_msgDelegate != null)
                {
                    _conn.SetMessageCallback(_msgDelegate);
                }

                // Reverify current schema...
                String newSchema = HanaConnectionOptions.GetCurrentSchema(_connOpts).Trim();

                if (newSchema.Length > 0)
                {
                    // The schema is double-quoted with inner quotes doubled, so the statement
                    // keeps the name's exact case. For example, My"S becomes SET SCHEMA "My""S".
                    using (HanaCommand setSchemaCmd = new HanaCommand("SET SCHEMA \"" + newSchema.Replace("\"", "\"\"") + "\"", this))
                    {
                        setSchemaCmd.ExecuteNonQuery();
                    }
                }

                // Connections will always be recycled. HanaConnections are checked here (in Open()), and
                // if they are new, they are only known by the top level connection pool

                if (_conn.IsNew)
                {
                    // Clears the new flag on first use, so a later Open that gets this physical
                    // connection from the pool sees it as reused.
                    _conn.IsNew = false;
                }

                // Runs after the schema is set, so unqualified names in the init statement resolve
                // against that schema.
                String initString = GetInitString();
                if (initString != null && initString.Length > 0)
                {
                    using (HanaCommand initCmd = new HanaCommand(initString, this))
                    {
                        initCmd.ExecuteNonQuery();
                    }
                }

                if (_connOpts.ContainsKey(HanaConnectionOptions.s_isolationLevelKeys))
                {
                    String isolLevel = HanaConnectionOptions.GetIsolationLevel(_connOpts).Trim();

                    if (isolLevel.Length > 0)
                    {
                        // The isolation-level option is validated at parse time by
                        // CheckHanaConnectionOptions and upper-cased here before being sent.
                        using (HanaCommand isolLvlCmd = new HanaCommand(("SET TRANSACTION ISOLATION LEVEL " + isolLevel.ToUpper()), this))
                        {
                            isolLvlCmd.ExecuteNonQuery();
                        }
                    }
                }


                // Enlistment happens automatically only when the Enlist option is true and an
                // ambient transaction exists when Open runs.
                if (HanaConnectionOptions.GetEnlist(_connOpts) && (System.Transactions.Transaction.Current != null))
                {
                    _EnlistTransaction(System.Transactions.Transaction.Current);
                }

                // Fired last, so StateChange handlers see a connection that already has its
                // schema, init string, isolation level and enlistment applied.
                FireStateChange(ConnectionState.Closed, ConnectionState.Open);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        // user can close the connection but it does not go back to the pool until the 
        // transaction is completes and the connection doesn't close on TransactionEnded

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
        /// Requires an open connection with no local transaction. Enlisting again in the
        /// transaction already enlisted is a no-op. A different transaction throws, and a null
        /// transaction does nothing.
        /// </summary>
        private void _EnlistTransaction(System.Transactions.Transaction tran)
        {
            if (ConnectionState.Open != _state)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(10982));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (Transaction != null)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(17882));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (_conn.Enlisted)
            {
                // Equality with the stored transaction is what makes a repeated enlist in the same
                // scope harmless.
                if (tran != null && tran.Equals(_conn.EnlistedTransaction))
                {
                    return;
                }

                Exception ex = new InvalidOperationException(HanaRes.GetString(17883));
                HanaTrace.Exception(ex);
                throw ex;
            }

            if (tran != null)
            {
                // When we complete the enlist, we'll mark ourselves as the
                // enlisted connection...
                _conn.Enlist(tran);
            }
        }

        /// <summary>
        /// False while closed instead of throwing, because there is no internal connection to ask.
        /// </summary>
        private Boolean Enlisted
        {
            get
            {
                if (ConnectionState.Open == _state)
                {
                    return _conn.Enlisted;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike Enlisted, this throws InvalidOperationException while closed.
        /// </summary>
        public Boolean IsCloudEditionServer
        {
            get
            {
                if (ConnectionState.Open == _state)
                {
                    return _conn.IsCloudEditionServer;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// The InitString property takes priority over the init-string option. The chosen text is
        /// trimmed, and one pair of matching outer braces, double quotes or single quotes is
        /// removed.
        /// </summary>
        private String GetInitString()
        {
            String initString = null;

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

            // Only the outer pair is removed and doubled quotes inside are left as they are. For
            // example, "{SET A}" becomes "SET A", while a one-character string is returned
            // unchanged.
            if (initString != null && initString.Length >= 2 &&
                ((initString[0] == '{' && initString[initString.Length - 1] == '}') ||
                 (initString[0] == '\"' && initString[initString.Length - 1] == '\"') ||
                 (initString[0] == '\'' && initString[initString.Length - 1] == '\'')))
            {
                // remove the enclosing brackets or quotes
                initString = initString.Substring(1, initString.Length - 2).Trim();
            }

            return initString;
        }

        /// <summary>
        /// Removes every alias in keys from connStr and returns the quote-stripped value of the
        /// last alias, in list order, whose value is non-empty. For example, with aliases [a, b],
        /// "a=1;b=2" yields "2" and leaves connStr empty.
        /// </summary>
        private String GetConnectionParameter(ArrayList keys, ref String connStr)
        {
            String removedKey, removedValue;

            String value = null;

            foreach (String key in keys)
            {
                RemoveKeyValuesFromString(connStr, key, true, out connStr, out removedKey, out removedValue);

                if (!String.IsNullOrEmpty(removedValue))
                {
                    value = removedValue;
                }
            }
            return value;
        }

        /// <summary>
        /// Splits connStr into driver-only options and a native connection string, then pulls each
        /// known native option out of that string into both tables. Anything left over must be a
        /// plain key=value pair and is kept only in the native table.
        /// </summary>
        private void ParseConnectionString(String connStr, out Hashtable connOptions, out Hashtable connOptionsHana)
        {
            connOptionsHana = new Hashtable();
            String hanaConnStr;

            // This fills connOptions with the driver-only options that were removed, so they can
            // be checked before the native options are added.
            AdaptToHanaConnectionString(connStr, out hanaConnStr, out connOptions);

            _hanaConnStr = hanaConnStr;

            // Runs twice: here on the driver-only options, and again below once the native options
            // have been added to the same table.
            CheckConnectionOptions(connOptions);

            if (_hanaConnStr.Length < 1)  // using DSN 
            {
                return;
            }

            //  Finish parsing hanaConnectionString since it's still RAW!

            String remainer = _hanaConnStr;

            // Each entry is a group of aliases for one option. Its value is stored under the
            // group's first alias, so later lookups need only that one name.
            foreach (String underlyingKeys in HanaConnectionOptions.s_hanaConnectionOptions)
            {
                ArrayList keys = HanaConnectionOptions.GetKeys(underlyingKeys);

                String value = GetConnectionParameter(keys, ref remainer);

                if (!String.IsNullOrEmpty(value))
                {
                    if (HanaConnectionOptions.s_dsnKeys.Equals(underlyingKeys))
                    {
                    }
                    else
                    {
                        // The same value goes into both tables, so options like the user id can be
                        // read from either one under the first alias.
                        connOptions[keys[0]] = value;

                        connOptionsHana[keys[0]] = value;
                    }
                }
            }

            // The remainder has no ';' where a matched pair was removed. For example,
            // "Server=h;foo=1" becomes "foo=1" whether Server came first or last.
            if (!String.IsNullOrEmpty(remainer))
            {
                // the leftover keys must not be valid HANA connection options

                String[] leftoverKeyValuePairs = remainer.Split(';');

                foreach (String keyValue in leftoverKeyValuePairs)
                {
                    Boolean invalidKeyValue = true;

                    // A segment is accepted only if splitting it on '=' gives exactly two parts
                    // and the key is not blank. "a=b=c", a bare "abc", or an empty segment between
                    // semicolons throws.
                    String[] pair = keyValue.Split('=');

                    if (pair.Length == 2)
                    {
                        String key = pair[0].Trim();
                        String val = pair[pair.Length - 1].Trim();

                        if (key.Length > 0)
                        {
                            invalidKeyValue = false;

                            if (val.Length > 0)
                            {
                                // must be an invalid keyword, but ok to save it
                                // could've thrown exception, but it wouldn't match ODBC .Net
                                connOptionsHana[key] = val;
                            }
                        }
                    }

                    if (invalidKeyValue)
                    {
                        Exception ex = new ArgumentException(HanaRes.GetString(10977), "value");
                        HanaTrace.Exception(ex);
                        throw ex;
                    }
                }
            }

            // The second pass validates numeric and boolean options that arrived through the
            // native alias groups.
            CheckConnectionOptions(connOptions);
            CheckHanaConnectionOptions(connOptionsHana);
        }

        /// <summary>
        /// Delegates to the shared pool manager, which owns all pooled physical connections.
        /// </summary>
        public static void ClearAllPools()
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

        public static void ClearPool(HanaConnection connection)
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
        /// Statistics exist only for an open, pooled connection whose internal connection belongs
        /// to a pool; anything else throws ArgumentException.
        /// </summary>
        public static HanaConnectionPoolStatistics GetPoolStatistics(HanaConnection connection)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.GetPoolStatistics|API>");

                if (connection == null)
                {
                    Exception ex = new ArgumentNullException("connection");
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                if (!connection._isPooled || connection._conn == null || connection._conn.ConnectionPool == null)
                {
                    Exception ex = new ArgumentException("The connection must be open and pooled.");
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                return connection._conn.ConnectionPool.GetStatistics();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// The lookups use these exact lowercase names, and these Hashtables compare keys
        /// case-sensitively, so only options stored under these spellings are checked.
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
            String maxPoolKey = "max pool size";
            CheckIntConnectionOption(connOptions, maxPoolKey);

            // A maximum pool size of 0 is rejected separately, because CheckIntConnectionOption
            // rejects only negative values.
            if (connOptions.Contains(maxPoolKey))
            {
                Int32 intVal = Convert.ToInt32(connOptions[maxPoolKey]);
                if (intVal == 0)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10978, maxPoolKey, (String)connOptions[maxPoolKey]), "value");
                    HanaTrace.Exception(ex);
                    throw ex;
                }
            }

            String maxPoolSizeKey = "max pool size";
            String minPoolSizeKey = "min pool size";
            if (connOptions.Contains(maxPoolSizeKey) || connOptions.Contains(minPoolSizeKey))
            {
                // A size that is not given counts as its default, 100 for the maximum and 0 for
                // the minimum.
                Int32 maxPS = HanaConnectionOptions.GetMaxPoolSize(connOptions);
                Int32 minPS = HanaConnectionOptions.GetMinPoolSize(connOptions);
                // For example, Min Pool Size=10 with no maximum is accepted against the default
                // maximum. Max Pool Size=5 with Min Pool Size=10 throws.
                if (maxPS < minPS)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10980), "value");
                    HanaTrace.Exception(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Keys are compared case-insensitively here. Any isolation-level value that
        /// ConvertIsolationLevel maps to a negative number is rejected before Open sends it to the
        /// server.
        /// </summary>
        private static void CheckHanaConnectionOptions(Hashtable connOptions)
        {
            // Validate the arguments for HANA connection options locally (not via ConnectToServer which we don't pool)

            String isolationLvlKeys = HanaConnectionOptions.s_isolationLevelKeys;

            foreach (DictionaryEntry entry in connOptions)
            {
                if (String.Compare(entry.Key as String, isolationLvlKeys, true) == 0)
                {
                    if (HanaConnectionOptions.ConvertIsolationLevel(entry.Value as String) < 0)
                    {
                        Exception ex = new ArgumentException(HanaRes.GetString(10978, entry.Key as String, entry.Value as String), "value");
                        HanaTrace.Exception(ex);
                        throw ex;
                    }
                }
            }
        }


        /// <summary>
        /// Convert.ToBoolean on a string accepts only true or false, in any case and with
        /// surrounding spaces. Values such as yes or 1 throw, and the error is rethrown as
        /// ArgumentException naming the key and value.
        /// </summary>
        private static void CheckBoolConnectionOption(Hashtable connOptions, String key)
        {
            if (connOptions.Contains(key))
            {
                String val = (String)connOptions[key];

                try
                {
                    Boolean b = Convert.ToBoolean(val);
                }
                catch (Exception)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10978, key, val), "value");
                    HanaTrace.Exception(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Accepts any string Convert.ToInt32 can parse into the Int32 range. Non-numeric text or
        /// an overflow such as 3000000000 becomes an ArgumentException.
        /// </summary>
        private static void CheckIntConnectionOption(Hashtable connOptions, String key)
        {
            if (connOptions.Contains(key))
            {
                Int32 val = 0;
                String str = (String)connOptions[key];

                try
                {
                    val = Convert.ToInt32(str);
                }
                catch (Exception)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10978, key, str), "value");
                    HanaTrace.Exception(ex);
                    throw ex;
                }
                // Negative numbers parse without error, so they are rejected separately.
                if (val < 0)
                {
                    Exception ex = new ArgumentException(HanaRes.GetString(10978, key, str), "value");
                    HanaTrace.Exception(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Removes every match of every alias in keysString and returns true if anything matched.
        /// For a single alias with several matches, removedValue ends up holding the leftmost
        /// match, because matches are visited from last to first. Across aliases, the last alias in
        /// list order that matched wins.
        /// </summary>
        private static Boolean RemoveKeyValuesFromString(
            String connStrIn,
            String keysString,
            Boolean removeQuotesFromValue,
            out String connStrOut,
            out String removedKey,
            out String removedValue)
        {
            Boolean isKeyRemoved = false;

            // initialize outputs
            connStrOut = null;
            removedKey = null;
            removedValue = null;


            // Null or blank input returns "" as the output string and false, without building any
            // regex.
            if (connStrIn == null || connStrIn.Trim().Length < 1)
            {
                connStrOut = "";
                return isKeyRemoved;
            }

            // get the sub-keys from a concatenated set of keys
            ArrayList keys = HanaConnectionOptions.GetKeys(keysString);

            StringBuilder strBldr = new StringBuilder(connStrIn);

            // remove each sub-key
            foreach (String key in keys)
            {
                // Matching ignores case. Because each match must start at the beginning or at a
                // ';', the key pwd does not match inside a key such as xpwd.
                MatchCollection matches = Regex.Matches(strBldr.ToString(), GetRegExPattern(key), RegexOptions.IgnoreCase);
                if (matches.Count > 0)
                {
                    isKeyRemoved = true;
                }

                // go backwards through loop so that remove doesn't affect matches later in the collection
                for (Int32 i = matches.Count - 1; i >= 0; i--)
                {
                    // Working backwards means each removal changes only text after the earlier
                    // matches, so their Index values stay valid.
                    Match match = matches[i];

                    removedKey = key;  // last one to be removed wins!

                    // match.Value still contains the leading ';' and the key, which is why
                    // GetValueFromKeyValuePair splits at the first '='.
                    removedValue = GetValueFromKeyValuePair(match.Value.ToString(), removeQuotesFromValue);

                    // A match at the very start has no leading ';', so the ';' that follows it is
                    // removed with it. For example, "Pwd=x;Server=h" becomes "Server=h" rather
                    // than ";Server=h".
                    if (match.Index == 0 && match.Length < strBldr.Length &&
                        strBldr[match.Length] == ';')
                    {
                        strBldr.Remove(match.Index, match.Length + 1); // remove the semi-colon
                    }
                    else
                    {
                        strBldr.Remove(match.Index, match.Length);
                    }
                }
            }

            connStrOut = strBldr.ToString();

            return isKeyRemoved;
        }

        /// <summary>
        /// First removes the driver-only keys and collects their unquoted values under the alias
        /// that matched. Then it renames keys using s_adoConnectionOptions, read as pairs: each
        /// ADO.NET key group at an even index is followed by its native name.
        /// </summary>
        private static void AdaptToHanaConnectionString(String adoConnStr, out String hanaConnStr, out Hashtable removedOptions)
        {
            String removedKey;
            String removedValue;

            hanaConnStr = adoConnStr;
            removedOptions = new Hashtable();

            // first remove any non-HANA keys
            foreach (String key in HanaConnectionOptions.s_nonHanaConnectionOptions)
            {
                // Removed options with an empty value are dropped, not stored as empty strings.
                Boolean removedSomething = RemoveKeyValuesFromString(hanaConnStr, key, true, out hanaConnStr, out removedKey, out removedValue);
                if (removedSomething)
                {
                    if (removedValue != null && removedValue.Length > 0)
                    {
                        removedOptions[removedKey] = removedValue;
                    }
                }
            }

            // remove/replace non-ADO.Net connection options
            for (Int32 i = 0; i < HanaConnectionOptions.s_adoConnectionOptions.Length; i += 2)
            {
                // Quotes are kept (removeQuotesFromValue is false), so a renamed value keeps the
                // quoting it was written with.
                if (RemoveKeyValuesFromString(hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i], false, out hanaConnStr, out removedKey, out removedValue))
                {
                    // A ';' is added only when the string is non-empty and does not already end in
                    // one. For example, "X=1" with a pair ("a", "b") and a=2 becomes "X=1;b=2".
                    if (hanaConnStr.Length > 0 && hanaConnStr[hanaConnStr.Length - 1] != ';')
                    {
                        hanaConnStr = String.Format("{0};{1}={2}", hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i + 1], removedValue);
                    }
                    else
                    {
                        hanaConnStr = String.Format("{0}{1}={2}", hanaConnStr, HanaConnectionOptions.s_adoConnectionOptions[i + 1], removedValue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one alternation of the four patterns for a single key.
        /// </summary>
        private static String GetRegExPattern(String key)
        {
            StringBuilder sb = new StringBuilder(256);

            for (Int32 j = 0; j < s_keyValuePatterns.Length; j++)
            {
                if (j > 0)
                {
                    sb.Append("|");
                }
                // String.Format also turns the doubled braces in the first pattern into literal
                // braces, so that alternative matches values written as {…}.
                sb.Append(String.Format(s_keyValuePatterns[j], key));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns whatever follows the first '=' in the pair, trimmed. Matching outer single or
        /// double quotes are removed only when asked, along with the doubling of that quote inside,
        /// and {} braces are never removed here. A pair that has no '=' gives "".
        /// </summary>
        private static String GetValueFromKeyValuePair(String pair, Boolean removeQuotesFromValue)
        {
            String val = "";

            // Everything after the first '=' is kept, so a value that itself contains '=' survives
            // intact.
            Int32 index = pair.IndexOf('=', 0);
            if (index >= 0)
            {
                val = pair.Substring(index + 1).Trim();

                if (removeQuotesFromValue)
                {
                    // remove quoted value
                    if (val.Length >= 2 && (val[0] == '\'' && val[val.Length - 1] == '\''))
                    {
                        val = val.Substring(1, val.Length - 2).Replace("''", "'");
                    }
                    else if (val.Length >= 2 && (val[0] == '\"' && val[val.Length - 1] == '\"'))
                    {
                        val = val.Substring(1, val.Length - 2).Replace("\"\"", "\"");
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Null while closed. Commands and the transaction code use it to reach the physical
        /// connection.
        /// </summary>
        internal HanaInternalConnection InternalConnection
        {
            get
            {
                return _conn;
            }
        }

        /// <summary>
        /// Raised only when a handler is attached. Open and Dispose always set _state before
        /// calling this.
        /// </summary>
        private void FireStateChange(ConnectionState originalState, ConnectionState currentState)
        {
            if (StateChange != null)
            {
                StateChangeEventArgs args = new StateChangeEventArgs(originalState, currentState);

                StateChange(this, args);
            }
        }

        /// <summary>
        /// Affects only this wrapper's flag. Dispose decides by the internal connection's Pooled
        /// flag, and the next Open recomputes _isPooled from the options.
        /// </summary>
        internal void UnPool()
        {
            if (_isPooled)
            {
                _isPooled = false;
            }
        }

        public override DataTable GetSchema()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.GetSchema|API>", _objectId);

                // With no argument, the metadata-collections list is returned.
                return GetSchema(HanaMetaDataCollectionNames.MetaDataCollections, null);
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public override DataTable GetSchema(String collection)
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
        /// The metadata helper is created on first call and kept for the life of the instance,
        /// across closes and reopens.
        /// </summary>
        public override DataTable GetSchema(String collection, String[] restrictions)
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

        /// <summary>
        /// Opens a separate connection in change-password mode, reads the user name from its native
        /// options and runs ALTER USER with the new password. Both arguments are required to be
        /// non-null.
        /// </summary>
        public static void ChangePassword(String connectionString, String newPassword)
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaConnection.ChangePassword|API>", "connectionString", "newPassword");

                if (connectionString == null)
                {
                    Exception ex = new ArgumentNullException("connectionString");
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                if (newPassword == null)
                {
                    Exception ex = new ArgumentNullException("newPassword");
                    HanaTrace.Exception(ex);
                    throw ex;
                }

                // ";Pooling=False" is appended to the caller's text, and the using block disposes
                // this temporary connection when done.
                using (HanaConnection conn = new HanaConnection(connectionString + ";Pooling=False"))
                {
                    // Set before Open so that Open returns right after connecting, without running
                    // schema, init or enlistment steps.
                    conn._openForChangePassword = true;
                    conn.Open();

                    // Uses the first alias of the user-id group, because ParseConnectionString
                    // stores that option's value under that alias.
                    String userIdKey = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_userIdKeys)[0] as String;
                    String userName = conn._connOptsHana[userIdKey] as String;

                    HanaCommand cmd = conn.CreateCommand();

                    // The user name is upper-cased, and both values have inner double quotes
                    // doubled. For example, ab"c with password p"w gives ALTER USER "AB""C"
                    // PASSWORD "p""w".
                    cmd.CommandText = String.Format("ALTER USER \"{0}\" PASSWORD \"{1}\"",
                                                    userName.ToUpper().Replace("\"", "\"\""),
                                                    newPassword.Replace("\"", "\"\""));
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }
    }
}
