/*
 * Maintains a typed set of connection options on top of HanaConnectionStringBuilderBase. A static
 * constructor fills one shared dictionary that maps each key string to a ConnectionOptions entry.
 * Each entry holds the key, a second name, an optional third name, a ConnectionOptionType and a
 * typed default. Every instance hands that same dictionary to the base through
 * SetConnectionOptions before applying any connection string given to its constructor. Each public
 * property reads its value with base.GetPropertyValue plus a cast and writes through the string
 * indexer, so a key's registered type, its default and its property's cast must agree.
 * ConvertValue adds no logic of its own and defers to the base.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Data.Common;

namespace Sap.Data.Hana
{
    /// <example>
    /// <code>
    /// HanaConnectionStringBuilder connBuilder = new HanaConnectionStringBuilder();
    /// 
    /// /* Set the connection properties */
    /// connBuilder.UserName = "SYSTEM";
    /// connBuilder.Password = "password";
    /// connBuilder.Server = "10.58.101.192:30015";
    /// 
    /// /* Initialize the database connection */
    /// HanaConnection conn = new HanaConnection();
    /// conn.ConnectionString = connBuilder.ConnectionString;
    /// </code>
    /// </example>
    public sealed class HanaConnectionStringBuilder : HanaConnectionStringBuilderBase
    {
        /// <summary>
        /// Each constant serves both as the dictionary key in s_ConnOptions and as the key its
        /// property passes to GetPropertyValue and the indexer. Renaming one therefore changes
        /// which entry the matching property reads and writes. The first group uses spaced,
        /// capitalised names, while the names from c_SQLDBC_AbapVarCharMode on are camel-cased.
        /// </summary>
        private const string c_ConnectionLifetimeKey = "Connection Lifetime";
        /// <summary>
        /// This key is registered with the second name "Connect Timeout", which is one of the few
        /// entries whose second name differs from the key itself.
        /// </summary>
        private const string c_ConnectionTOKey = "Connection Timeout";
        private const string c_CurrentSchemaKey = "Current Schema";
        private const string c_DatabaseKey = "Database";
        private const string c_DataSourceNameKey = "DataSourceName";
        private const string c_EnlistKey = "Enlist";
        private const string c_InitStringKey = "InitString";
        private const string c_IntegratedKey = "Integrated";
        private const string c_IsolationLevelKey = "Isolation Level";
        private const string c_MaxPoolSizeKey = "Max Pool Size";
        private const string c_MinPoolSizeKey = "Min Pool Size";
        private const string c_PasswordKey = "Password";
        private const string c_PersistSecInfoKey = "Persist Security Info";
        private const string c_PoolingKey = "Pooling";
        private const string c_ServerKey = "Server";
        /// <summary>
        /// c_UserIdKey and c_UserNameKey are two separate dictionary keys with separate properties,
        /// even though both entries register the same second name "uid".
        /// </summary>
        private const string c_UserIdKey = "User ID";
        private const string c_UserNameKey = "UserName";
        /// <summary>
        /// Constants with the c_SQLDBC_ prefix are registered and exposed the same way as the first
        /// group; only the key style differs.
        /// </summary>
        private const string c_SQLDBC_AbapVarCharMode = "abapVarCharMode";
        private const string c_SQLDBC_ChopBlanks = "chopBlanks";
        private const string c_SQLDBC_ChopBlanksInput = "chopBlanksInput";
        private const string c_SQLDBC_ConnectTimeout = "connectTimeout";
        private const string c_SQLDBC_CommunicationTimeout = "communicationTimeout";
        private const string c_SQLDBC_Compress = "compress";
        private const string c_SQLDBC_ConnectDiagnosticInfo = "connectDiagnosticInfo";
        private const string c_SQLDBC_DataFormatSupportKey = "dataFormatSupport";
        private const string c_SQLDBC_Distribution = "distribution";
        private const string c_SQLDBC_EmptyTimestampIsNull = "emptyTimestampIsNull";
        private const string c_SQLDBC_IgnoreTopology = "ignoreTopology";
        private const string c_SQLDBC_Key = "key";
        private const string c_SQLDBC_Locale = "locale";
        private const string c_SQLDBC_NodeConnectTimeout = "nodeConnectTimeout";
        private const string c_SQLDBC_PacketSize = "packetSize";
        private const string c_SQLDBC_PacketSizeLimit = "packetSizeLimit";
        private const string c_SQLDBC_Prefetch = "prefetch";
        private const string c_SQLDBC_ProxyHostname = "proxyHostname";
        private const string c_SQLDBC_ProxyHTTP = "proxyHTTP";
        private const string c_SQLDBC_ProxyPassword = "proxyPassword";
        private const string c_SQLDBC_ProxyPort = "proxyPort";
        private const string c_SQLDBC_ProxyRegion = "proxyRegion";
        private const string c_SQLDBC_ProxySCPAccount = "proxySCPAccount";
        private const string c_SQLDBC_ProxyUsername = "proxyUsername";
        private const string c_SQLDBC_Reconnect = "reconnect";
        private const string c_SQLDBC_ReplicationRole = "replicationRole";
        private const string c_SQLDBC_RouteDirectExecute = "routeDirectExecute";
        private const string c_SQLDBC_SiteType = "siteType";
        private const string c_SQLDBC_SplitBatchCommands = "splitBatchCommands";
        private const string c_SQLDBC_StatementCacheSize = "statementCacheSize";
        private const string c_SQLDBC_TraceFile = "traceFile";
        private const string c_SQLDBC_TraceOptions = "traceOptions";
        private const string c_SQLDBC_WebSocketURL = "webSocketURL";
        private const string c_SQLDBC_AuthenticationMethods = "authenticationMethods";
        private const string c_SQLDBC_AuthenticationX509 = "authenticationX509";
        private const string c_SQLDBC_AuthenticationX509Password = "authenticationX509Password";
        private const string c_SQLDBC_CSEKeyStorePassword = "cseKeyStorePassword";
        private const string c_SQLDBC_Encrypt = "encrypt";
        private const string c_SQLDBC_SSLCryptoProvider = "sslCryptoProvider";
        private const string c_SQLDBC_SSLHostNameInCertificate = "sslHostNameInCertificate";
        private const string c_SQLDBC_SSLKeyStore = "sslKeyStore";
        private const string c_SQLDBC_SSLKeyStorePassword = "sslKeyStorePassword";
        private const string c_SQLDBC_SSLSNIHostname = "sslSNIHostname";
        private const string c_SQLDBC_SSLSNIRequest = "sslSNIRequest";
        private const string c_SQLDBC_SSLTrustStore = "sslTrustStore";
        private const string c_SQLDBC_SSLUseDefaultTrustStore = "sslUseDefaultTrustStore";
        private const string c_SQLDBC_SSLValidateCertificate = "sslValidateCertificate";

        /// <summary>
        /// Shared by every instance, because each constructor passes this same object to
        /// SetConnectionOptions. The static constructor is the only code shown that writes to it.
        /// </summary>
        private static Dictionary<string, ConnectionOptions> s_ConnOptions;

        /// <summary>
        /// Runs once before the class is first used and gives each constant above exactly one
        /// entry. A new constant gets no entry unless it is added here, and its property's getter
        /// depends on that entry. Assigning an existing key a second time through the indexer would
        /// replace the entry rather than add another.
        /// </summary>
        static HanaConnectionStringBuilder()
        {
            // Created without a comparer, so keys are matched ordinally and case-sensitively:
            // "Server" and "server" would be different keys in this table.
            s_ConnOptions = new Dictionary<string, ConnectionOptions>();

            // The fourth argument names the value type and the fifth supplies a default of that
            // type. Here the int 0 boxes as an int, matching ConnectionOptionType.Int32 and the
            // (int) cast in the ConnectionLifetime getter.
            s_ConnOptions[c_ConnectionLifetimeKey] = new ConnectionOptions(c_ConnectionLifetimeKey, c_ConnectionLifetimeKey,
                null, ConnectionOptionType.Int32, 0);
            // The int default 15 pairs with the (int) cast in the ConnectionTimeout getter. The
            // second argument is a spelling other than the key.
            s_ConnOptions[c_ConnectionTOKey] = new ConnectionOptions(c_ConnectionTOKey, "Connect Timeout",
                null, ConnectionOptionType.Int32, 15);
            s_ConnOptions[c_CurrentSchemaKey] = new ConnectionOptions(c_CurrentSchemaKey, c_CurrentSchemaKey,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_DatabaseKey] = new ConnectionOptions(c_DatabaseKey, c_DatabaseKey,
                null, ConnectionOptionType.String, "");
            // This is the only entry with a non-null third argument ("data source"), and its
            // second argument "dsn" also differs from the key.
            s_ConnOptions[c_DataSourceNameKey] = new ConnectionOptions(c_DataSourceNameKey, "dsn",
                "data source", ConnectionOptionType.String, "");
            s_ConnOptions[c_EnlistKey] = new ConnectionOptions(c_EnlistKey, c_EnlistKey,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_InitStringKey] = new ConnectionOptions(c_InitStringKey, c_InitStringKey,
                null, ConnectionOptionType.String, "");
            // Integrated is typed as String with the default "No", not as Bool, so its property
            // hands back text and callers must compare strings.
            s_ConnOptions[c_IntegratedKey] = new ConnectionOptions(c_IntegratedKey, "int",
                null, ConnectionOptionType.String, "No");
            s_ConnOptions[c_IsolationLevelKey] = new ConnectionOptions(c_IsolationLevelKey, c_IsolationLevelKey,
                null, ConnectionOptionType.String, "");
            // Pool bounds default to 100 here and 0 in the Min Pool Size entry below. Both are
            // Int32 and match the int casts in MaxPoolSize and MinPoolSize.
            s_ConnOptions[c_MaxPoolSizeKey] = new ConnectionOptions(c_MaxPoolSizeKey, c_MaxPoolSizeKey,
                null, ConnectionOptionType.Int32, 100);
            s_ConnOptions[c_MinPoolSizeKey] = new ConnectionOptions(c_MinPoolSizeKey, c_MinPoolSizeKey,
                null, ConnectionOptionType.Int32, 0);
            // The Password entry registers "pwd" as its second argument and an empty string as its
            // default.
            s_ConnOptions[c_PasswordKey] = new ConnectionOptions(c_PasswordKey, "pwd",
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_PersistSecInfoKey] = new ConnectionOptions(c_PersistSecInfoKey, c_PersistSecInfoKey,
                null, ConnectionOptionType.Bool, false);
            // Pooling is the only Bool entry in the first group whose default is true; Enlist and
            // Persist Security Info default to false.
            s_ConnOptions[c_PoolingKey] = new ConnectionOptions(c_PoolingKey, c_PoolingKey,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_ServerKey] = new ConnectionOptions(c_ServerKey, c_ServerKey,
                null, ConnectionOptionType.String, "");
            // Both this entry and the User ID entry below use "uid" as their second argument, but
            // they stay distinct because their dictionary keys differ.
            s_ConnOptions[c_UserNameKey] = new ConnectionOptions(c_UserNameKey, "uid", 
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_UserIdKey] = new ConnectionOptions(c_UserIdKey, "uid",
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AbapVarCharMode] = new ConnectionOptions(c_SQLDBC_AbapVarCharMode, c_SQLDBC_AbapVarCharMode,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ChopBlanks] = new ConnectionOptions(c_SQLDBC_ChopBlanks, c_SQLDBC_ChopBlanks,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ChopBlanksInput] = new ConnectionOptions(c_SQLDBC_ChopBlanksInput, c_SQLDBC_ChopBlanksInput,
                null, ConnectionOptionType.Bool, false);
            // The default is written as (ushort)0 so the boxed object is a ushort. A plain 0 would
            // box an int, and the ConnectTimeout getter's unboxing cast to ushort would then throw
            // InvalidCastException if it received that object.
            s_ConnOptions[c_SQLDBC_ConnectTimeout] = new ConnectionOptions(c_SQLDBC_ConnectTimeout, c_SQLDBC_ConnectTimeout,
                null, ConnectionOptionType.UInt16, (ushort)0);
            // The cast to uint keeps the boxed default in step with ConnectionOptionType.UInt32
            // and the (uint) cast in CommunicationTimeout.
            s_ConnOptions[c_SQLDBC_CommunicationTimeout] = new ConnectionOptions(c_SQLDBC_CommunicationTimeout, c_SQLDBC_CommunicationTimeout,
                null, ConnectionOptionType.UInt32, (uint)0);
            s_ConnOptions[c_SQLDBC_Compress] = new ConnectionOptions(c_SQLDBC_Compress, c_SQLDBC_Compress,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ConnectDiagnosticInfo] = new ConnectionOptions(c_SQLDBC_ConnectDiagnosticInfo, c_SQLDBC_ConnectDiagnosticInfo,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_DataFormatSupportKey] = new ConnectionOptions(c_SQLDBC_DataFormatSupportKey, c_SQLDBC_DataFormatSupportKey,
                null, ConnectionOptionType.String, "");
            // Distribution is a String entry whose default is the literal "STATEMENT" rather than
            // an empty string.
            s_ConnOptions[c_SQLDBC_Distribution] = new ConnectionOptions(c_SQLDBC_Distribution, c_SQLDBC_Distribution,
                null, ConnectionOptionType.String, "STATEMENT");
            s_ConnOptions[c_SQLDBC_EmptyTimestampIsNull] = new ConnectionOptions(c_SQLDBC_EmptyTimestampIsNull, c_SQLDBC_EmptyTimestampIsNull,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_Prefetch] = new ConnectionOptions(c_SQLDBC_Prefetch, c_SQLDBC_Prefetch,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_IgnoreTopology] = new ConnectionOptions(c_SQLDBC_IgnoreTopology, c_SQLDBC_IgnoreTopology,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_Key] = new ConnectionOptions(c_SQLDBC_Key, c_SQLDBC_Key,
                null, ConnectionOptionType.String, "");
            // The Locale default is the literal text "client locale", stored as an ordinary string
            // value.
            s_ConnOptions[c_SQLDBC_Locale] = new ConnectionOptions(c_SQLDBC_Locale, c_SQLDBC_Locale,
                null, ConnectionOptionType.String, "client locale");
            // The default is boxed as the uint 60000. The value fits easily in uint, and the
            // explicit cast is needed so the NodeConnectTimeout getter's unboxing succeeds.
            s_ConnOptions[c_SQLDBC_NodeConnectTimeout] = new ConnectionOptions(c_SQLDBC_NodeConnectTimeout, c_SQLDBC_NodeConnectTimeout,
                null, ConnectionOptionType.UInt32, (uint)60000);
            // 1048576 equals 1024 × 1024, and it is boxed as uint to match the PacketSize getter.
            s_ConnOptions[c_SQLDBC_PacketSize] = new ConnectionOptions(c_SQLDBC_PacketSize, c_SQLDBC_PacketSize,
                null, ConnectionOptionType.UInt32, (uint)1048576);
            // int.MaxValue is 2147483647. Because it is positive, it converts to uint unchanged,
            // landing at about half of uint.MaxValue (4294967295).
            s_ConnOptions[c_SQLDBC_PacketSizeLimit] = new ConnectionOptions(c_SQLDBC_PacketSizeLimit, c_SQLDBC_PacketSizeLimit,
                null, ConnectionOptionType.UInt32, (uint)int.MaxValue);
            s_ConnOptions[c_SQLDBC_ProxyHostname] = new ConnectionOptions(c_SQLDBC_ProxyHostname, c_SQLDBC_ProxyHostname,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxyHTTP] = new ConnectionOptions(c_SQLDBC_ProxyHTTP, c_SQLDBC_ProxyHTTP,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ProxyPassword] = new ConnectionOptions(c_SQLDBC_ProxyPassword, c_SQLDBC_ProxyPassword,
                null, ConnectionOptionType.String, "");
            // 1080 lies within the ushort range of 0 to 65535. The cast makes the boxed default a
            // ushort, matching ConnectionOptionType.UInt16 and the ProxyPort getter.
            s_ConnOptions[c_SQLDBC_ProxyPort] = new ConnectionOptions(c_SQLDBC_ProxyPort, c_SQLDBC_ProxyPort,
                null, ConnectionOptionType.UInt16, (ushort)(1080));
            s_ConnOptions[c_SQLDBC_ProxyRegion] = new ConnectionOptions(c_SQLDBC_ProxyRegion, c_SQLDBC_ProxyRegion,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxySCPAccount] = new ConnectionOptions(c_SQLDBC_ProxySCPAccount, c_SQLDBC_ProxySCPAccount,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxyUsername] = new ConnectionOptions(c_SQLDBC_ProxyUsername, c_SQLDBC_ProxyUsername,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_Reconnect] = new ConnectionOptions(c_SQLDBC_Reconnect, c_SQLDBC_Reconnect,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_ReplicationRole] = new ConnectionOptions(c_SQLDBC_ReplicationRole, c_SQLDBC_ReplicationRole,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_RouteDirectExecute] = new ConnectionOptions(c_SQLDBC_RouteDirectExecute, c_SQLDBC_RouteDirectExecute,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_SiteType] = new ConnectionOptions(c_SQLDBC_SiteType, c_SQLDBC_SiteType,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SplitBatchCommands] = new ConnectionOptions(c_SQLDBC_SplitBatchCommands, c_SQLDBC_SplitBatchCommands,
                null, ConnectionOptionType.Bool, true);
            // StatementCacheSize defaults to the uint 0 and shares its unsigned type with the
            // other count-like SQLDBC entries.
            s_ConnOptions[c_SQLDBC_StatementCacheSize] = new ConnectionOptions(c_SQLDBC_StatementCacheSize, c_SQLDBC_StatementCacheSize,
                null, ConnectionOptionType.UInt32, (uint)0);
            s_ConnOptions[c_SQLDBC_TraceFile] = new ConnectionOptions(c_SQLDBC_TraceFile, c_SQLDBC_TraceFile,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_TraceOptions] = new ConnectionOptions(c_SQLDBC_TraceOptions, c_SQLDBC_TraceOptions,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_WebSocketURL] = new ConnectionOptions(c_SQLDBC_WebSocketURL, c_SQLDBC_WebSocketURL,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationMethods] = new ConnectionOptions(c_SQLDBC_AuthenticationMethods, c_SQLDBC_AuthenticationMethods,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationX509] = new ConnectionOptions(c_SQLDBC_AuthenticationX509, c_SQLDBC_AuthenticationX509,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationX509Password] = new ConnectionOptions(c_SQLDBC_AuthenticationX509Password, c_SQLDBC_AuthenticationX509Password,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_CSEKeyStorePassword] = new ConnectionOptions(c_SQLDBC_CSEKeyStorePassword, c_SQLDBC_CSEKeyStorePassword,
                null, ConnectionOptionType.String, "");
            // Encrypt defaults to false, whereas sslSNIRequest, sslUseDefaultTrustStore and
            // sslValidateCertificate below all default to true.
            s_ConnOptions[c_SQLDBC_Encrypt] = new ConnectionOptions(c_SQLDBC_Encrypt, c_SQLDBC_Encrypt,
                null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_SSLCryptoProvider] = new ConnectionOptions(c_SQLDBC_SSLCryptoProvider, c_SQLDBC_SSLCryptoProvider,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLHostNameInCertificate] = new ConnectionOptions(c_SQLDBC_SSLHostNameInCertificate, c_SQLDBC_SSLHostNameInCertificate,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLKeyStore] = new ConnectionOptions(c_SQLDBC_SSLKeyStore, c_SQLDBC_SSLKeyStore,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLKeyStorePassword] = new ConnectionOptions(c_SQLDBC_SSLKeyStorePassword, c_SQLDBC_SSLKeyStorePassword,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLSNIHostname] = new ConnectionOptions(c_SQLDBC_SSLSNIHostname, c_SQLDBC_SSLSNIHostname,
                null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLTrustStore] = new ConnectionOptions(c_SQLDBC_SSLTrustStore, c_SQLDBC_SSLTrustStore,
                null, ConnectionOptionType.String, "");
            // This entry is registered after sslTrustStore although its constant is declared
            // before it. The order of registration has no effect on dictionary lookups.
            s_ConnOptions[c_SQLDBC_SSLSNIRequest] = new ConnectionOptions(c_SQLDBC_SSLSNIRequest, c_SQLDBC_SSLSNIRequest,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_SSLUseDefaultTrustStore] = new ConnectionOptions(c_SQLDBC_SSLUseDefaultTrustStore, c_SQLDBC_SSLUseDefaultTrustStore,
                null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_SSLValidateCertificate] = new ConnectionOptions(c_SQLDBC_SSLValidateCertificate, c_SQLDBC_SSLValidateCertificate,
                null, ConnectionOptionType.Bool, true);

        }

        /// <summary>
        /// Delegates to the string constructor with null, which registers the option table and then
        /// skips the ConnectionString assignment.
        /// </summary>
        public HanaConnectionStringBuilder()
            : this(null)
        {
        }

        /// <summary>
        /// Order matters here: SetConnectionOptions runs first, so the table is already in place
        /// before any string is applied. A null or empty argument skips the ConnectionString setter
        /// entirely.
        /// </summary>
        public HanaConnectionStringBuilder(string connectionString)
        {
            SetConnectionOptions(s_ConnOptions);
            if (connectionString != null && connectionString.Length > 0)
            {
                // Assigning through this.ConnectionString routes the text through the instance's
                // own setter, after the option table has been registered.
                this.ConnectionString = connectionString;
            }
        }

        /// <summary>
        /// Overrides only to pass the same key, value and type to the base implementation,
        /// returning whatever the base returns without changing it.
        /// </summary>
        internal override object ConvertValue(string key, object value, ConnectionOptionType type)
        {
            return base.ConvertValue(key, value, type);
        }

        #region Unframework specific connection string properties

        /// <summary>
        /// UserName is the only property marked Browsable(false), so a property grid hides it while
        /// UserID stays visible; both still read and write their own key. RefreshProperties.All,
        /// used on every property here, asks a designer to re-read all properties after this one
        /// changes.
        /// </summary>
        [Browsable(false), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("UserName")]
        public string UserName
        {
            // A (string) cast of a null object yields null instead of throwing, unlike the
            // value-type casts in the int, uint, ushort and bool getters.
            get { return (string)base.GetPropertyValue(c_UserNameKey); }
            set { this[c_UserNameKey] = value; }
        }

        /// <summary>
        /// Reads and writes the "User ID" key, which is separate from "UserName". Setting one
        /// therefore leaves the other's stored value as it was.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("User ID")]
        public string UserID
        {
            get { return (string)base.GetPropertyValue(c_UserIdKey); }
            set { this[c_UserIdKey] = value; }
        }

        /// <summary>
        /// PasswordPropertyText(true) makes a property grid mask the displayed text. The getter
        /// still returns the stored string as it is.
        /// </summary>
        [PasswordPropertyText(true)]
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("Password")]
        public string Password
        {
            get { return (string)base.GetPropertyValue(c_PasswordKey); }
            set { this[c_PasswordKey] = value; }
        }

        /// <summary>
        /// Database, Server and DataSourceName are all String entries whose default is an empty
        /// string.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Source"), DisplayName("Database")]
        public string Database
        {
            get { return (string)base.GetPropertyValue(c_DatabaseKey); }
            set { this[c_DatabaseKey] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Source"), DisplayName("Server")]
        public string Server
        {
            get { return (string)base.GetPropertyValue(c_ServerKey); }
            set { this[c_ServerKey] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Source"), DisplayName("DataSourceName")]
        public string DataSourceName
        {
            get { return (string)base.GetPropertyValue(c_DataSourceNameKey); }
            set { this[c_DataSourceNameKey] = value; }
        }

        /// <summary>
        /// Returns a string because the Integrated entry is typed String, with the default "No".
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("Integrated")]
        public string Integrated
        {
            get { return (string)base.GetPropertyValue(c_IntegratedKey); }
            set { this[c_IntegratedKey] = value; }
        }

        /// <summary>
        /// CurrentSchema and IsolationLevel are both stored as free text with an empty default;
        /// nothing in this class checks their content.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Source"), DisplayName("Current Schema")]
        public string CurrentSchema
        {
            get { return (string)base.GetPropertyValue(c_CurrentSchemaKey); }
            set { this[c_CurrentSchemaKey] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Source"), DisplayName("Isolation Level")]
        public string IsolationLevel
        {
            get { return (string)base.GetPropertyValue(c_IsolationLevelKey); }
            set { this[c_IsolationLevelKey] = value; }
        }

        /// <summary>
        /// ConnectTimeout in the SQLDBC region is a separate property: it uses a different key, is
        /// ushort instead of int, and defaults to 0 rather than 15.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Connection Timeout")]
        public int ConnectionTimeout
        {
            // The (int) cast is an unboxing, so it works only when the stored object is exactly a
            // boxed int. A null object would throw NullReferenceException here.
            get { return (int)base.GetPropertyValue(c_ConnectionTOKey); }
            // The setter boxes the int and hands it to the indexer under the same key the getter
            // reads.
            set { this[c_ConnectionTOKey] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false, and its unboxing cast requires the stored object to be a
        /// bool.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("Persist Security Info")]
        public bool PersistSecurityInfo
        {
            get { return (bool)base.GetPropertyValue(c_PersistSecInfoKey); }
            set { this[c_PersistSecInfoKey] = value; }
        }

        /// <summary>
        /// Int32 entry defaulting to 0, read back through an (int) unboxing cast.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Connection Lifetime")]
        public int ConnectionLifetime
        {
            get { return (int)base.GetPropertyValue(c_ConnectionLifetimeKey); }
            set { this[c_ConnectionLifetimeKey] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false, shown under the Pooling category in a property grid.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Enlist")]
        public bool Enlist
        {
            get { return (bool)base.GetPropertyValue(c_EnlistKey); }
            set { this[c_EnlistKey] = value; }
        }

        /// <summary>
        /// Int32 entry defaulting to 0. Its getter and setter follow the same unboxing and indexer
        /// pattern as MaxPoolSize below.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Min Pool Size")]
        public int MinPoolSize
        {
            get { return (int)base.GetPropertyValue(c_MinPoolSizeKey); }
            set { this[c_MinPoolSizeKey] = value; }
        }

        /// <summary>
        /// Int32 entry defaulting to 100, read back with an (int) cast.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Max Pool Size")]
        public int MaxPoolSize
        {
            get { return (int)base.GetPropertyValue(c_MaxPoolSizeKey); }
            set { this[c_MaxPoolSizeKey] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true, the only Pooling-category flag with a true default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Pooling"), DisplayName("Pooling")]
        public bool Pooling
        {
            get { return (bool)base.GetPropertyValue(c_PoolingKey); }
            set { this[c_PoolingKey] = value; }
        }

        /// <summary>
        /// String entry defaulting to an empty string, shown under the Advanced category.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("InitString")]
        public string InitString
        {
            get { return (string)base.GetPropertyValue(c_InitStringKey); }
            set { this[c_InitStringKey] = value; }
        }

        /// <summary>
        /// Unsigned, so no negative value can be passed through this property. The default is
        /// (uint)0, and the getter's cast must stay uint to match.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("communicationTimeout")]
        public uint CommunicationTimeout
        {
            get { return (uint)base.GetPropertyValue(c_SQLDBC_CommunicationTimeout); }
            set { this[c_SQLDBC_CommunicationTimeout] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("compress")]
        public bool Compress
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_Compress); }
            set { this[c_SQLDBC_Compress] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("connectDiagnosticInfo")]
        public bool ConnectDiagnosticInfo
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_ConnectDiagnosticInfo); }
            set { this[c_SQLDBC_ConnectDiagnosticInfo] = value; }
        }

        /// <summary>
        /// String entry with an empty default, read with a (string) cast that tolerates null.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("dataFormatSupport")]
        public string DataFormatSupport
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_DataFormatSupportKey); }
            set { this[c_SQLDBC_DataFormatSupportKey] = value; }
        }

        /// <summary>
        /// The property is named Key, but the key it reads and writes is the lower-case
        /// c_SQLDBC_Key string.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("key")]
        public string Key
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_Key); }
            set { this[c_SQLDBC_Key] = value; }
        }

        /// <summary>
        /// The uint default of 60000 comes from the static table. A change to the entry's type
        /// there would make this unboxing cast fail.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("nodeConnectTimeout")]
        public uint NodeConnectTimeout
        {
            get { return (uint)base.GetPropertyValue(c_SQLDBC_NodeConnectTimeout); }
            set { this[c_SQLDBC_NodeConnectTimeout] = value; }
        }

        /// <summary>
        /// Defaults to 1048576, stored and read as uint.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("packetSize")]
        public uint PacketSize
        {
            get { return (uint)base.GetPropertyValue(c_SQLDBC_PacketSize); }
            set { this[c_SQLDBC_PacketSize] = value; }
        }

        /// <summary>
        /// Defaults to 2147483647, stored and read as uint.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("packetSizeLimit")]
        public uint PacketSizeLimit
        {
            get { return (uint)base.GetPropertyValue(c_SQLDBC_PacketSizeLimit); }
            set { this[c_SQLDBC_PacketSizeLimit] = value; }
        }

        /// <summary>
        /// ProxyHostname, ProxyRegion, ProxySCPAccount and ProxyUsername are String entries with
        /// empty defaults.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyHostname")]
        public string ProxyHostname
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ProxyHostname); }
            set { this[c_SQLDBC_ProxyHostname] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyHTTP")]
        public bool ProxyHTTP
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_ProxyHTTP); }
            set { this[c_SQLDBC_ProxyHTTP] = value; }
        }

        /// <summary>
        /// String entry with an empty default, read and written like the other proxy strings.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyPassword")]
        public string ProxyPassword
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ProxyPassword); }
            set { this[c_SQLDBC_ProxyPassword] = value; }
        }

        /// <summary>
        /// The ushort type limits the setter to 0–65535. The default 1080 comes from the table,
        /// boxed as ushort.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyPort")]
        public ushort ProxyPort
        {
            get { return (ushort)base.GetPropertyValue(c_SQLDBC_ProxyPort); }
            set { this[c_SQLDBC_ProxyPort] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyRegion")]
        public string ProxyRegion
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ProxyRegion); }
            set { this[c_SQLDBC_ProxyRegion] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxySCPAccount")]
        public string ProxySCPAccount
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ProxySCPAccount); }
            set { this[c_SQLDBC_ProxySCPAccount] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("proxyUsername")]
        public string ProxyUsername
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ProxyUsername); }
            set { this[c_SQLDBC_ProxyUsername] = value; }
        }

        /// <summary>
        /// String entry with an empty default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("replicationRole")]
        public string ReplicationRole
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_ReplicationRole); }
            set { this[c_SQLDBC_ReplicationRole] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("routeDirectExecute")]
        public bool RouteDirectExecute
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_RouteDirectExecute); }
            set { this[c_SQLDBC_RouteDirectExecute] = value; }
        }

        /// <summary>
        /// String entry with an empty default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("siteType")]
        public string SiteType
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SiteType); }
            set { this[c_SQLDBC_SiteType] = value; }
        }
        
        /// <summary>
        /// TraceFile and TraceOptions are both String entries defaulting to an empty string.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("traceFile")]
        public string TraceFile
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_TraceFile); }
            set { this[c_SQLDBC_TraceFile] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("traceOptions")]
        public string TraceOptions
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_TraceOptions); }
            set { this[c_SQLDBC_TraceOptions] = value; }
        }

        /// <summary>
        /// This and the other Security-category string properties below default to an empty string.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("cseKeyStorePassword")]
        public string CSEKeyStorePassword
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_CSEKeyStorePassword); }
            set { this[c_SQLDBC_CSEKeyStorePassword] = value; }
        }

        /// <summary>
        /// Stored as a single string, so any list of methods reaches the entry as one unparsed
        /// value.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("authenticationMethods")]
        public string AuthenticationMethods
        { 
            get { return (string)base.GetPropertyValue(c_SQLDBC_AuthenticationMethods); }
            set { this[c_SQLDBC_AuthenticationMethods] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("authenticationX509")]
        public string AuthenticationX509
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_AuthenticationX509); }
            set { this[c_SQLDBC_AuthenticationX509] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("authenticationX509Password")]
        public string AuthenticationX509Password
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_AuthenticationX509Password); }
            set { this[c_SQLDBC_AuthenticationX509Password] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false, read with a bool unboxing cast.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("encrypt")]
        public bool Encrypt
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_Encrypt); }
            set { this[c_SQLDBC_Encrypt] = value; }
        }

        /// <summary>
        /// String entry with an empty default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslCryptoProvider")]
        public string SSLCryptoProvider
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLCryptoProvider); }
            set { this[c_SQLDBC_SSLCryptoProvider] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslHostNameInCertificate")]
        public string SSLHostNameInCertificate
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLHostNameInCertificate); }
            set { this[c_SQLDBC_SSLHostNameInCertificate] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslKeyStore")]
        public string SSLKeyStore
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLKeyStore); }
            set { this[c_SQLDBC_SSLKeyStore] = value; }
        }

        /// <summary>
        /// String entry with an empty default and no masking attribute.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslKeyStorePassword")]
        public string SSLKeyStorePassword
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLKeyStorePassword); }
            set { this[c_SQLDBC_SSLKeyStorePassword] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslSNIHostname")]
        public string SSLSNIHostname
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLSNIHostname); }
            set { this[c_SQLDBC_SSLSNIHostname] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslSNIRequest")]
        public bool SSLSNIRequest
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_SSLSNIRequest); }
            set { this[c_SQLDBC_SSLSNIRequest] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslTrustStore")]
        public string SSLTrustStore
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_SSLTrustStore); }
            set { this[c_SQLDBC_SSLTrustStore] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslUseDefaultTrustStore")]
        public bool SSLUseDefaultTrustStore
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_SSLUseDefaultTrustStore); }
            set { this[c_SQLDBC_SSLUseDefaultTrustStore] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true, like sslSNIRequest and sslUseDefaultTrustStore.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Security"), DisplayName("sslValidateCertificate")]
        public bool SSLValidateCertificate
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_SSLValidateCertificate); }
            set { this[c_SQLDBC_SSLValidateCertificate] = value; }
        }

        #endregion //Unframework specific connection string properties

        #region SQLDBC Connection string properties

        /// <summary>
        /// Bool entry defaulting to false, following the same GetPropertyValue and indexer pattern
        /// as the first region.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("abapVarCharMode")]
        public bool AbapVarCharMode
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_AbapVarCharMode); }
            set { this[c_SQLDBC_AbapVarCharMode] = value; }
        }

        /// <summary>
        /// ChopBlanks and ChopBlanksInput are separate keys, and both default to false.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("chopBlanks")]
        public bool ChopBlanks
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_ChopBlanks); }
            set { this[c_SQLDBC_ChopBlanks] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("chopBlanksInput")]
        public bool ChopBlanksInput
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_ChopBlanksInput); }
            set { this[c_SQLDBC_ChopBlanksInput] = value; }
        }

        /// <summary>
        /// ushort entry defaulting to 0. It is independent of ConnectionTimeout, which uses another
        /// key, the int type and the default 15.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("connectTimeout")]
        public ushort ConnectTimeout
        {
            get { return (ushort)base.GetPropertyValue(c_SQLDBC_ConnectTimeout); }
            set { this[c_SQLDBC_ConnectTimeout] = value; }
        }

        /// <summary>
        /// Returns "STATEMENT" when the stored value is still the table default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("distribution")]
        public string Distribution
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_Distribution); }
            set { this[c_SQLDBC_Distribution] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to true.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("emptyTimestampIsNull")]
        public bool EmptyTimestampIsNull
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_EmptyTimestampIsNull); }
            set { this[c_SQLDBC_EmptyTimestampIsNull] = value; }
        }

        /// <summary>
        /// Bool entry defaulting to false.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("ignoreTopology")]
        public bool IgnoreTopology
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_IgnoreTopology); }
            set { this[c_SQLDBC_IgnoreTopology] = value; }
        }

        /// <summary>
        /// Returns the literal "client locale" when the stored value is still the table default.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("locale")]
        public string Locale
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_Locale); }
            set { this[c_SQLDBC_Locale] = value; }
        }

        /// <summary>
        /// Prefetch, Reconnect and SplitBatchCommands below all default to true.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("prefetch")]
        public bool Prefetch
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_Prefetch); }
            set { this[c_SQLDBC_Prefetch] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("reconnect")]
        public bool Reconnect
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_Reconnect); }
            set { this[c_SQLDBC_Reconnect] = value; }
        }

        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("splitBatchCommands")]
        public bool SplitBatchCommands
        {
            get { return (bool)base.GetPropertyValue(c_SQLDBC_SplitBatchCommands); }
            set { this[c_SQLDBC_SplitBatchCommands] = value; }
        }

        /// <summary>
        /// uint entry defaulting to 0, read through an unboxing cast that requires an exact uint.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("statementCacheSize")]
        public uint StatementCacheSize
        {
            get { return (uint)base.GetPropertyValue(c_SQLDBC_StatementCacheSize); }
            set { this[c_SQLDBC_StatementCacheSize] = value; }
        }

        /// <summary>
        /// String entry with an empty default, the last key registered in the static table.
        /// </summary>
        [Browsable(true), RefreshProperties(RefreshProperties.All), Category("Advanced"), DisplayName("webSocketURL")]
        public string WebSocketURL
        {
            get { return (string)base.GetPropertyValue(c_SQLDBC_WebSocketURL); }
            set { this[c_SQLDBC_WebSocketURL] = value; }
        }
        #endregion //SQLDBC Connection string properties
    }
}
