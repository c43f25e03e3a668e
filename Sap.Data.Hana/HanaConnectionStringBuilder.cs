using System.ComponentModel;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The HanaConnectionStringBuilder class provides a simple way to create and manage the
    /// contents of connection strings used by the HanaConnection class.
    /// </summary>
    public sealed class HanaConnectionStringBuilder : HanaConnectionStringBuilderBase
    {
        const string c_ConnectionLifetimeKey = "Connection Lifetime";
        const string c_ConnectionTOKey = "Connection Timeout";
        const string c_CurrentSchemaKey = "Current Schema";
        const string c_DatabaseKey = "Database";
        const string c_DataSourceNameKey = "DataSourceName";
        const string c_EnlistKey = "Enlist";
        const string c_InitStringKey = "InitString";
        const string c_IntegratedKey = "Integrated";
        const string c_IsolationLevelKey = "Isolation Level";
        const string c_MaxPoolSizeKey = "Max Pool Size";
        const string c_MinPoolSizeKey = "Min Pool Size";
        const string c_PasswordKey = "Password";
        const string c_PersistSecInfoKey = "Persist Security Info";
        const string c_PoolingKey = "Pooling";
        const string c_ServerKey = "Server";
        const string c_UserIdKey = "User ID";
        const string c_UserNameKey = "UserName";

        const string c_SQLDBC_AbapVarCharMode = "abapVarCharMode";
        const string c_SQLDBC_ChopBlanks = "chopBlanks";
        const string c_SQLDBC_ChopBlanksInput = "chopBlanksInput";
        const string c_SQLDBC_ConnectTimeout = "connectTimeout";
        const string c_SQLDBC_CommunicationTimeout = "communicationTimeout";
        const string c_SQLDBC_Compress = "compress";
        const string c_SQLDBC_ConnectDiagnosticInfo = "connectDiagnosticInfo";
        const string c_SQLDBC_DataFormatSupportKey = "dataFormatSupport";
        const string c_SQLDBC_Distribution = "distribution";
        const string c_SQLDBC_EmptyTimestampIsNull = "emptyTimestampIsNull";
        const string c_SQLDBC_IgnoreTopology = "ignoreTopology";
        const string c_SQLDBC_Key = "key";
        const string c_SQLDBC_Locale = "locale";
        const string c_SQLDBC_NodeConnectTimeout = "nodeConnectTimeout";
        const string c_SQLDBC_PacketSize = "packetSize";
        const string c_SQLDBC_PacketSizeLimit = "packetSizeLimit";
        const string c_SQLDBC_Prefetch = "prefetch";
        const string c_SQLDBC_ProxyHostname = "proxyHostname";
        const string c_SQLDBC_ProxyHTTP = "proxyHTTP";
        const string c_SQLDBC_ProxyPassword = "proxyPassword";
        const string c_SQLDBC_ProxyPort = "proxyPort";
        const string c_SQLDBC_ProxyRegion = "proxyRegion";
        const string c_SQLDBC_ProxySCPAccount = "proxySCPAccount";
        const string c_SQLDBC_ProxyUsername = "proxyUsername";
        const string c_SQLDBC_Reconnect = "reconnect";
        const string c_SQLDBC_ReplicationRole = "replicationRole";
        const string c_SQLDBC_RouteDirectExecute = "routeDirectExecute";
        const string c_SQLDBC_SiteType = "siteType";
        const string c_SQLDBC_SplitBatchCommands = "splitBatchCommands";
        const string c_SQLDBC_StatementCacheSize = "statementCacheSize";
        const string c_SQLDBC_TraceFile = "traceFile";
        const string c_SQLDBC_TraceOptions = "traceOptions";
        const string c_SQLDBC_WebSocketURL = "webSocketURL";
        const string c_SQLDBC_AuthenticationMethods = "authenticationMethods";
        const string c_SQLDBC_AuthenticationX509 = "authenticationX509";
        const string c_SQLDBC_AuthenticationX509Password = "authenticationX509Password";
        const string c_SQLDBC_CSEKeyStorePassword = "cseKeyStorePassword";
        const string c_SQLDBC_Encrypt = "encrypt";
        const string c_SQLDBC_SSLCryptoProvider = "sslCryptoProvider";
        const string c_SQLDBC_SSLHostNameInCertificate = "sslHostNameInCertificate";
        const string c_SQLDBC_SSLKeyStore = "sslKeyStore";
        const string c_SQLDBC_SSLKeyStorePassword = "sslKeyStorePassword";
        const string c_SQLDBC_SSLSNIHostname = "sslSNIHostname";
        const string c_SQLDBC_SSLSNIRequest = "sslSNIRequest";
        const string c_SQLDBC_SSLTrustStore = "sslTrustStore";
        const string c_SQLDBC_SSLUseDefaultTrustStore = "sslUseDefaultTrustStore";
        const string c_SQLDBC_SSLValidateCertificate = "sslValidateCertificate";

        /// <summary>
        /// One table of option entries shared by every instance. It is filled once in the static
        /// constructor and handed to each new builder, so an option that has no entry here cannot
        /// be looked up by its getter.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, ConnectionOptions> s_ConnOptions;

        /// <summary> Static constructor for this class. </summary>
        static HanaConnectionStringBuilder()
        {
            // Every entry is keyed by its own constant, and a later assignment to the same key
            // replaces the earlier one. Each key therefore appears only once, and adding an option
            // needs both a constant and an entry here.
            s_ConnOptions = new System.Collections.Generic.Dictionary<string, ConnectionOptions>();
            // Int32 with a default of 0. The ConnectionLifetime property reads it in seconds.
            s_ConnOptions[c_ConnectionLifetimeKey] = 
                new ConnectionOptions(c_ConnectionLifetimeKey, c_ConnectionLifetimeKey, null, ConnectionOptionType.Int32, 0);
            // The display name "Connect Timeout" differs from the key "Connection Timeout". The
            // default is 15, kept as Int32, unlike the UInt16 connectTimeout entry further down.
            s_ConnOptions[c_ConnectionTOKey] = 
                new ConnectionOptions(c_ConnectionTOKey, "Connect Timeout", null, ConnectionOptionType.Int32, 15);
            s_ConnOptions[c_CurrentSchemaKey] = 
                new ConnectionOptions(c_CurrentSchemaKey, c_CurrentSchemaKey, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_DatabaseKey] = 
                new ConnectionOptions(c_DatabaseKey, c_DatabaseKey, null, ConnectionOptionType.String, "");
            // This is the only entry here given a third name, "data source", in addition to "dsn".
            s_ConnOptions[c_DataSourceNameKey] = 
                new ConnectionOptions(c_DataSourceNameKey, "dsn", "data source", ConnectionOptionType.String, "");
            s_ConnOptions[c_EnlistKey] = 
                new ConnectionOptions(c_EnlistKey, c_EnlistKey, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_InitStringKey] = 
                new ConnectionOptions(c_InitStringKey, c_InitStringKey, null, ConnectionOptionType.String, "");
            // String-typed with a default of "No", not a Bool. The Integrated property returns it
            // as a string.
            s_ConnOptions[c_IntegratedKey] = 
                new ConnectionOptions(c_IntegratedKey, "int", null, ConnectionOptionType.String, "No");
            s_ConnOptions[c_IsolationLevelKey] = 
                new ConnectionOptions(c_IsolationLevelKey, c_IsolationLevelKey, null, ConnectionOptionType.String, "");
            // Default pool bounds are Min 0 and Max 100, both Int32. Nothing here checks that Min
            // stays at or below Max.
            s_ConnOptions[c_MaxPoolSizeKey] = 
                new ConnectionOptions(c_MaxPoolSizeKey, c_MaxPoolSizeKey, null, ConnectionOptionType.Int32, 100);
            s_ConnOptions[c_MinPoolSizeKey] = 
                new ConnectionOptions(c_MinPoolSizeKey, c_MinPoolSizeKey, null, ConnectionOptionType.Int32, 0);
            s_ConnOptions[c_PasswordKey] = 
                new ConnectionOptions(c_PasswordKey, "pwd", null, ConnectionOptionType.String, "");
            s_ConnOptions[c_PersistSecInfoKey] = 
                new ConnectionOptions(c_PersistSecInfoKey, c_PersistSecInfoKey, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_PoolingKey] = 
                new ConnectionOptions(c_PoolingKey, c_PoolingKey, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_ServerKey] = 
                new ConnectionOptions(c_ServerKey, c_ServerKey, null, ConnectionOptionType.String, "");
            // UserName and User ID are two separate entries but share the second name "uid". Both
            // are strings that default to empty.
            s_ConnOptions[c_UserNameKey] = 
                new ConnectionOptions(c_UserNameKey, "uid", null, ConnectionOptionType.String, "");
            // Same second name "uid" as the UserName entry above. The summary on UserName says
            // that name is ignored when a User ID is given.
            s_ConnOptions[c_UserIdKey] = 
                new ConnectionOptions(c_UserIdKey, "uid", null, ConnectionOptionType.String, "");

            // additional supported options
            s_ConnOptions[c_SQLDBC_AbapVarCharMode] =
                new ConnectionOptions(c_SQLDBC_AbapVarCharMode, c_SQLDBC_AbapVarCharMode, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ChopBlanks] =
                new ConnectionOptions(c_SQLDBC_ChopBlanks, c_SQLDBC_ChopBlanks, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ChopBlanksInput] =
                new ConnectionOptions(c_SQLDBC_ChopBlanksInput, c_SQLDBC_ChopBlanksInput, null, ConnectionOptionType.Bool, false);
            // UInt16 with a default of 0, so the ConnectTimeout property can hold at most 65535.
            s_ConnOptions[c_SQLDBC_ConnectTimeout] =
                new ConnectionOptions(c_SQLDBC_ConnectTimeout, c_SQLDBC_ConnectTimeout, null, ConnectionOptionType.UInt16, (ushort)0);
            // UInt32 with a default of 0. The getter casts to uint, so this entry's type must stay
            // UInt32.
            s_ConnOptions[c_SQLDBC_CommunicationTimeout] =
                new ConnectionOptions(c_SQLDBC_CommunicationTimeout, c_SQLDBC_CommunicationTimeout, null, ConnectionOptionType.UInt32, (uint)0);
            s_ConnOptions[c_SQLDBC_Compress] =
                new ConnectionOptions(c_SQLDBC_Compress, c_SQLDBC_Compress, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ConnectDiagnosticInfo] =
                new ConnectionOptions(c_SQLDBC_ConnectDiagnosticInfo, c_SQLDBC_ConnectDiagnosticInfo, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_DataFormatSupportKey] =
                new ConnectionOptions(c_SQLDBC_DataFormatSupportKey, c_SQLDBC_DataFormatSupportKey, null, ConnectionOptionType.String, "");
            // The default is "STATEMENT". The Distribution summary names "SESSION" as the other
            // value.
            s_ConnOptions[c_SQLDBC_Distribution] =
                new ConnectionOptions(c_SQLDBC_Distribution, c_SQLDBC_Distribution, null, ConnectionOptionType.String, "STATEMENT");
            s_ConnOptions[c_SQLDBC_EmptyTimestampIsNull] =
                new ConnectionOptions(c_SQLDBC_EmptyTimestampIsNull, c_SQLDBC_EmptyTimestampIsNull, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_Prefetch] =
                new ConnectionOptions(c_SQLDBC_Prefetch, c_SQLDBC_Prefetch, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_IgnoreTopology] =
                new ConnectionOptions(c_SQLDBC_IgnoreTopology, c_SQLDBC_IgnoreTopology, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_Key] =
                new ConnectionOptions(c_SQLDBC_Key, c_SQLDBC_Key, null, ConnectionOptionType.String, "");
            // The default is the literal text "client locale", not an empty string. The Locale
            // summary lists an empty string as a valid value.
            s_ConnOptions[c_SQLDBC_Locale] =
                new ConnectionOptions(c_SQLDBC_Locale, c_SQLDBC_Locale, null, ConnectionOptionType.String, "client locale");
            // Default 60000, read in milliseconds per the property summary, which is 60 seconds.
            s_ConnOptions[c_SQLDBC_NodeConnectTimeout] =
                new ConnectionOptions(c_SQLDBC_NodeConnectTimeout, c_SQLDBC_NodeConnectTimeout, null, ConnectionOptionType.UInt32, (uint)60000);
            // Default 1048576 is 1024 * 1024. PacketSizeLimit above holds the larger bound of
            // 2147483647.
            s_ConnOptions[c_SQLDBC_PacketSize] =
                new ConnectionOptions(c_SQLDBC_PacketSize, c_SQLDBC_PacketSize, null, ConnectionOptionType.UInt32, (uint)1048576);
            // Declared as UInt32 but seeded with int.MaxValue, so the default is 2147483647, which
            // is half the UInt32 range. The PacketSizeLimit getter casts the stored value to uint.
            s_ConnOptions[c_SQLDBC_PacketSizeLimit] =
                new ConnectionOptions(c_SQLDBC_PacketSizeLimit, c_SQLDBC_PacketSizeLimit, null, ConnectionOptionType.UInt32, int.MaxValue);
            s_ConnOptions[c_SQLDBC_ProxyHostname] =
                new ConnectionOptions(c_SQLDBC_ProxyHostname, c_SQLDBC_ProxyHostname, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxyHTTP] =
                new ConnectionOptions(c_SQLDBC_ProxyHTTP, c_SQLDBC_ProxyHTTP, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_ProxyPassword] =
                new ConnectionOptions(c_SQLDBC_ProxyPassword, c_SQLDBC_ProxyPassword, null, ConnectionOptionType.String, "");
            // Default 1080 as UInt16. The getter casts to ushort, so this type and that cast must
            // change together.
            s_ConnOptions[c_SQLDBC_ProxyPort] =
                new ConnectionOptions(c_SQLDBC_ProxyPort, c_SQLDBC_ProxyPort, null, ConnectionOptionType.UInt16, (ushort)1080);
            s_ConnOptions[c_SQLDBC_ProxyRegion] =
                new ConnectionOptions(c_SQLDBC_ProxyRegion, c_SQLDBC_ProxyRegion, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxySCPAccount] =
                new ConnectionOptions(c_SQLDBC_ProxySCPAccount, c_SQLDBC_ProxySCPAccount, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_ProxyUsername] =
                new ConnectionOptions(c_SQLDBC_ProxyUsername, c_SQLDBC_ProxyUsername, null, ConnectionOptionType.String, "");
            // Reconnect, Prefetch, SplitBatchCommands, EmptyTimestampIsNull and the SNI, trust
            // store and certificate validation flags default to true. The other Bool entries
            // default to false.
            s_ConnOptions[c_SQLDBC_Reconnect] =
                new ConnectionOptions(c_SQLDBC_Reconnect, c_SQLDBC_Reconnect, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_ReplicationRole] =
                new ConnectionOptions(c_SQLDBC_ReplicationRole, c_SQLDBC_ReplicationRole, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_RouteDirectExecute] =
                new ConnectionOptions(c_SQLDBC_RouteDirectExecute, c_SQLDBC_RouteDirectExecute, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_SiteType] =
                new ConnectionOptions(c_SQLDBC_SiteType, c_SQLDBC_SiteType, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SplitBatchCommands] =
                new ConnectionOptions(c_SQLDBC_SplitBatchCommands, c_SQLDBC_SplitBatchCommands, null, ConnectionOptionType.Bool, true);
            // UInt32 with a default of 0.
            s_ConnOptions[c_SQLDBC_StatementCacheSize] =
                new ConnectionOptions(c_SQLDBC_StatementCacheSize, c_SQLDBC_StatementCacheSize, null, ConnectionOptionType.UInt32, (uint)0);
            s_ConnOptions[c_SQLDBC_TraceFile] =
                new ConnectionOptions(c_SQLDBC_TraceFile, c_SQLDBC_TraceFile, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_TraceOptions] =
                new ConnectionOptions(c_SQLDBC_TraceOptions, c_SQLDBC_TraceOptions, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_WebSocketURL] =
                new ConnectionOptions(c_SQLDBC_WebSocketURL, c_SQLDBC_WebSocketURL, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationMethods] =
                new ConnectionOptions(c_SQLDBC_AuthenticationMethods, c_SQLDBC_AuthenticationMethods, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationX509] =
                new ConnectionOptions(c_SQLDBC_AuthenticationX509, c_SQLDBC_AuthenticationX509, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_AuthenticationX509Password] =
                new ConnectionOptions(c_SQLDBC_AuthenticationX509Password, c_SQLDBC_AuthenticationX509Password, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_CSEKeyStorePassword] =
                new ConnectionOptions(c_SQLDBC_CSEKeyStorePassword, c_SQLDBC_CSEKeyStorePassword, null, ConnectionOptionType.String, "");
            // Encrypt defaults to false, while the certificate validation and default trust store
            // flags below default to true.
            s_ConnOptions[c_SQLDBC_Encrypt] =
                new ConnectionOptions(c_SQLDBC_Encrypt, c_SQLDBC_Encrypt, null, ConnectionOptionType.Bool, false);
            s_ConnOptions[c_SQLDBC_SSLCryptoProvider] =
                new ConnectionOptions(c_SQLDBC_SSLCryptoProvider, c_SQLDBC_SSLCryptoProvider, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLHostNameInCertificate] =
                new ConnectionOptions(c_SQLDBC_SSLHostNameInCertificate, c_SQLDBC_SSLHostNameInCertificate, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLKeyStore] =
                new ConnectionOptions(c_SQLDBC_SSLKeyStore, c_SQLDBC_SSLKeyStore, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLKeyStorePassword] =
                new ConnectionOptions(c_SQLDBC_SSLKeyStorePassword, c_SQLDBC_SSLKeyStorePassword, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLSNIHostname] =
                new ConnectionOptions(c_SQLDBC_SSLSNIHostname, c_SQLDBC_SSLSNIHostname, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLSNIRequest] =
                new ConnectionOptions(c_SQLDBC_SSLSNIRequest, c_SQLDBC_SSLSNIRequest, null, ConnectionOptionType.Bool, true);
            s_ConnOptions[c_SQLDBC_SSLTrustStore] =
                new ConnectionOptions(c_SQLDBC_SSLTrustStore, c_SQLDBC_SSLTrustStore, null, ConnectionOptionType.String, "");
            s_ConnOptions[c_SQLDBC_SSLUseDefaultTrustStore] =
                new ConnectionOptions(c_SQLDBC_SSLUseDefaultTrustStore, c_SQLDBC_SSLUseDefaultTrustStore, null, ConnectionOptionType.Bool, true);
            // Defaults to true.
            s_ConnOptions[c_SQLDBC_SSLValidateCertificate] =
                new ConnectionOptions(c_SQLDBC_SSLValidateCertificate, c_SQLDBC_SSLValidateCertificate, null, ConnectionOptionType.Bool, true);
        }

        /// <summary> The default constructor for HanaConnectionStringBuilder class. </summary>
        public HanaConnectionStringBuilder() 
            : this((string)default)
        {
        }

        /// <summary>
        /// Default constructor used by the HanaConnectionStringBuilder class. Creates a new 
        /// HanaConnectionStringBuilder using a connection string to parse and initialize the Key/Value 
        /// pairs.
        /// </summary>
        /// <param name="connectionString">A String containing a connection string formatted with the 
        /// syntax used by Connection.ConnectionString in .NET.</param>
        public HanaConnectionStringBuilder(string connectionString)
        {
            // Registers the shared option table before any parsing, so every key in a supplied
            // string meets a known entry and every getter below finds a type and a default. Moving
            // this after the ConnectionString assignment would leave the parser without that
            // table.
            SetConnectionOptions(s_ConnOptions);

            // A null or empty string is skipped, so the builder keeps every default from
            // s_ConnOptions. Only a non-empty string is handed to ConnectionString for parsing.
            if (connectionString != default && connectionString.Length > 0)
            {
                ConnectionString = connectionString;
            }
        }

        /// <summary> Convert the argument form string to the given type. </summary>
        /// <param name="key"> The name of the key whose value should be converted. </param>
        /// <param name="value"> The value to be converted. </param>
        /// <param name="type"> The type to convert to. </param>
        /// <returns> The converted-to value. </returns>
        internal override object ConvertValue(string key, object value, ConnectionOptionType type) => 
            base.ConvertValue(key, value, type);

        /// <summary>
        /// Gets/sets the user name to be used when connecting to Hana.  
        /// if an User ID is specified, this will be ignored.
        /// </summary>
		[DisplayName("UserName")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public string UserName
        {
            // The getters below cast GetPropertyValue straight to the property type. Each cast
            // must match the ConnectionOptionType of that key's entry in s_ConnOptions, or the
            // unboxing throws InvalidCastException.
            get { return (string)GetPropertyValue(c_UserNameKey); }
            // Writes through the indexer under the same constant that the getter reads, so the
            // property and a raw key access stay in step.
            set { this[c_UserNameKey] = value; }
        }

        /// <summary>
        /// Gets/sets the user ID to be used when connecting to Hana.
        /// </summary>
		[DisplayName("User ID")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string UserID
        {
            get { return (string)GetPropertyValue(c_UserIdKey); }
            set { this[c_UserIdKey] = value; }
        }

        /// <summary>
        /// Gets/sets the password to be used when connecting to Hana.
        /// </summary>
		[DisplayName("Password")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
		[PasswordPropertyText(true)]
		public string Password
        {
            get { return (string)GetPropertyValue(c_PasswordKey); }
            set { this[c_PasswordKey] = value; }
        }

        /// <summary>
        /// Gets/sets the data base name an ODBC connection will be openned in.
        /// </summary>
 		[DisplayName("Database")]
		[Category("Source")]
		[RefreshProperties(RefreshProperties.All)]
        public string Database
        {
            get { return (string)GetPropertyValue(c_DatabaseKey); }
            set { this[c_DatabaseKey] = value; }
        }

        /// <summary>
        /// Gets/sets the host port to be used when making an ODBC connection to Hana.
        /// </summary>
 		[DisplayName("Server")]
		[Category("Source")]
		[RefreshProperties(RefreshProperties.All)]
        public string Server
        {
            get { return (string)GetPropertyValue(c_ServerKey); }
            set { this[c_ServerKey] = value; }
        }

        /// <summary>
        /// Gets/sets the data source name to be used when making an ODBC connection.
        /// </summary>
 		[DisplayName("DataSourceName")]
		[Category("Source")]
		[RefreshProperties(RefreshProperties.All)]
        public string DataSourceName
        {
            get { return (string)GetPropertyValue(c_DataSourceNameKey); }
            set { this[c_DataSourceNameKey] = value; }
        }

		/// <summary>
		/// Category Security, string-valued. The entry default is "No".
		/// </summary>
		[DisplayName("Integrated")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string Integrated
        {
            get { return (string)GetPropertyValue(c_IntegratedKey); }
            set { this[c_IntegratedKey] = value; }
        }

        /// <summary>
        /// Gets/sets the initial schema to use.
        /// </summary>
 		[DisplayName("Current Schema")]
		[Category("Source")]
		[RefreshProperties(RefreshProperties.All)]
        public string CurrentSchema
        {
            get { return (string)GetPropertyValue(c_CurrentSchemaKey); }
            set { this[c_CurrentSchemaKey] = value; }
        }

        /// <summary>
        /// Gets/sets the transaction isolation level used for the session. Valid values is "RepeatableRead", "ReadUncommitted", 
        /// "StartTransactionStatement" and "Serializable".
        /// </summary>
 		[DisplayName("Isolation Level")]
		[Category("Source")]
		[RefreshProperties(RefreshProperties.All)]
        public string IsolationLevel
        {
            // Stored as plain text with an empty default. The listed names are not checked here.
            get { return (string)GetPropertyValue(c_IsolationLevelKey); }
            set { this[c_IsolationLevelKey] = value; }
        }

        /// <summary>
        /// Gets/sets the time to wait while trying to establish a connection before terminating the attempt and generating
        /// an error.
        /// </summary>
		[DisplayName("Connection Timeout")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public int ConnectionTimeout
        {
            // Unboxed as int, matching the Int32 type of the "Connection Timeout" entry. The
            // default is 15.
            get { return (int)GetPropertyValue(c_ConnectionTOKey); }
            set { this[c_ConnectionTOKey] = value; }
        }

        /// <summary>
        /// Gets/sets whether or not the connection is allowed to persist security sensitive information such as the
        /// password after it is opened.
        /// </summary>
		[DisplayName("Persist Security Info")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public bool PersistSecurityInfo
        {
            get { return (bool)GetPropertyValue(c_PersistSecInfoKey); }
            set { this[c_PersistSecInfoKey] = value; }
        }

        /// <summary>
        /// Gets/sets the lifetime of a connection in the connection pool in seconds.
        /// </summary>
        [DisplayName("Connection Lifetime")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public int ConnectionLifetime
        {
            get { return (int)GetPropertyValue(c_ConnectionLifetimeKey); }
            set { this[c_ConnectionLifetimeKey] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether the connection automatically enlists in the current transaction.
        /// </summary>
		[DisplayName("Enlist")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Enlist
        {
            get { return (bool)GetPropertyValue(c_EnlistKey); }
            set { this[c_EnlistKey] = value; }
        }

        /// <summary>
        /// Gets/sets the minimum number of connections to maintain in the pool.
        /// </summary>
        [DisplayName("Min Pool Size")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public int MinPoolSize
        {
            get { return (int)GetPropertyValue(c_MinPoolSizeKey); }
            set { this[c_MinPoolSizeKey] = value; }
        }

        /// <summary>
        /// Gets/sets the maximum number of connections that can be in the pool.
        /// </summary>
        [DisplayName("Max Pool Size")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public int MaxPoolSize
        {
            // Both the pool sizes are unboxed as int, matching their Int32 entries.
            get { return (int)GetPropertyValue(c_MaxPoolSizeKey); }
            set { this[c_MaxPoolSizeKey] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether the connection should be pooled.
        /// </summary>
		[DisplayName("Pooling")]
		[Category("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Pooling
        {
            get { return (bool)GetPropertyValue(c_PoolingKey); }
            set { this[c_PoolingKey] = value; }
        }

        /// <summary>
        /// Gets/sets the initial commands to execute when the connection is opened.
        /// </summary>
		[DisplayName("InitString")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string InitString
        {
            get { return (string)GetPropertyValue(c_InitStringKey); }
            set { this[c_InitStringKey] = value; }
        }

        /// <summary>
        /// Gets/sets the number of milliseconds to wait for any network communication before terminating and
        /// generating an error.
        /// </summary>
		[DisplayName("communicationTimeout")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public uint CommunicationTimeout
        {
            // Unboxed as uint, matching the UInt32 entry. The default of 0 comes from
            // s_ConnOptions.
            get { return (uint)GetPropertyValue(c_SQLDBC_CommunicationTimeout); }
            set { this[c_SQLDBC_CommunicationTimeout] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether packet compression is used during the session.
        /// </summary>
		[DisplayName("compress")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Compress
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_Compress); }
            set { this[c_SQLDBC_Compress] = value; }
        }

        /// <summary>
        /// Gets/set a bool value indicating whether additional diagnostic information should be retrieved and kept at
        /// connection opening. This option can be switched off to reduce the overhead for connecting. However, in this
        /// case the server-side connection ID will not be available via Connection.ServerConnectionId, and for native
        /// client APIs and .NET providers there will be no tracing support for identifying a connection across several
        /// (tracing) components.
        /// </summary>
		[DisplayName("connectDiagnosticInfo")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool ConnectDiagnosticInfo
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_ConnectDiagnosticInfo); }
            set { this[c_SQLDBC_ConnectDiagnosticInfo] = value; }
        }

        /// <summary>
        /// Gets/sets a value indicating the level of data format support that is enabled.
        /// </summary>
		[DisplayName("dataFormatSupport")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string DataFormatSupport
        {
            // A string option with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_DataFormatSupportKey); }
            set { this[c_SQLDBC_DataFormatSupportKey] = value; }
        }

        /// <summary>
        /// Gets/sets the name of the client's key store used for client-side encryption.
        /// </summary>
		[DisplayName("key")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string Key
        {
            // A string option with an empty default, stored under the lowercase "key" name.
            get { return (string)GetPropertyValue(c_SQLDBC_Key); }
            set { this[c_SQLDBC_Key] = value; }
        }

        /// <summary>
        /// Gets/sets the minimum number of milliseconds the client driver waits for a response from the target database
        /// node before considering a failover in case of High Availability.
        /// </summary>
		[DisplayName("nodeConnectTimeout")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public uint NodeConnectTimeout
        {
            // Unboxed as uint. The default is 60000.
            get { return (uint)GetPropertyValue(c_SQLDBC_NodeConnectTimeout); }
            set { this[c_SQLDBC_NodeConnectTimeout] = value; }
        }

        /// <summary>
        /// Gets/sets the initial size of the buffer allocated for sending and receiving packets.
        /// </summary>
		[DisplayName("packetSize")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public uint PacketSize
        {
            // Unboxed as uint. The default is 1048576.
            get { return (uint)GetPropertyValue(c_SQLDBC_PacketSize); }
            set { this[c_SQLDBC_PacketSize] = value; }
        }

        /// <summary>
        /// Gets/sets the maximum size of the buffer allocated for sending and receiving packets.
        /// </summary>
		[DisplayName("packetSizeLimit")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public uint PacketSizeLimit
        {
            // Unboxed as uint. The stored default is int.MaxValue, which is 2147483647.
            get { return (uint)GetPropertyValue(c_SQLDBC_PacketSizeLimit); }
            set { this[c_SQLDBC_PacketSizeLimit] = value; }
        }

        /// <summary>
        /// Gets/sets the name of the presumed proxy host. By default, a request is assumed to be sent directly to a server.
        /// </summary>
		[DisplayName("proxyHostname")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ProxyHostname
        {
            // Empty by default. The summary notes that an empty host means a direct connection to
            // the server.
            get { return (string)GetPropertyValue(c_SQLDBC_ProxyHostname); }
            set { this[c_SQLDBC_ProxyHostname] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether the protocol of the proxy host is assumed to be HTTP (otherwise it is SOCKS,
        /// which is otherwise assumed, but only if any proxy host is used at all).
        /// </summary>
		[DisplayName("proxyHTTP")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool ProxyHTTP
        {
            // Defaults to false, which per the summary means SOCKS when a proxy host is set.
            get { return (bool)GetPropertyValue(c_SQLDBC_ProxyHTTP); }
            set { this[c_SQLDBC_ProxyHTTP] = value; }
        }

        /// <summary>
        /// Gets/sets the password for the presumable proxy service.
        /// </summary>
		[DisplayName("proxyPassword")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ProxyPassword
        {
            // Stored as plain text, the same as the other passwords here.
            get { return (string)GetPropertyValue(c_SQLDBC_ProxyPassword); }
            set { this[c_SQLDBC_ProxyPassword] = value; }
        }

        /// <summary>
        /// Gets/sets the port of the proxy host. By default 1080.
        /// </summary>
		[DisplayName("proxyPort")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public ushort ProxyPort
        {
            // Unboxed as ushort, matching the UInt16 entry. The default is 1080.
            get { return (ushort)GetPropertyValue(c_SQLDBC_ProxyPort); }
            set { this[c_SQLDBC_ProxyPort] = value; }
        }

        /// <summary>
        /// Gets/sets the name of the proxy region for the presumable SAP Connectivity service.
        /// </summary>
		[DisplayName("proxyRegion")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ProxyRegion
        {
            get { return (string)GetPropertyValue(c_SQLDBC_ProxyRegion); }
            set { this[c_SQLDBC_ProxyRegion] = value; }
        }

        /// <summary>
        /// Gets/sets an SAP Connectivity service subaccount ID.
        /// </summary>
		[DisplayName("proxySCPAccount")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ProxySCPAccount
        {
            get { return (string)GetPropertyValue(c_SQLDBC_ProxySCPAccount); }
            set { this[c_SQLDBC_ProxySCPAccount] = value; }
        }

        /// <summary>
        /// Gets/sets the user name for the presumable proxy service.
        /// </summary>
		[DisplayName("proxyUsername")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ProxyUsername
        {
            get { return (string)GetPropertyValue(c_SQLDBC_ProxyUsername); }
            set { this[c_SQLDBC_ProxyUsername] = value; }
        }

        /// <summary>
        /// Gets/sets the system replication role the connection should be routed to.
        /// </summary>
		[DisplayName("replicationRole")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string ReplicationRole
        {
            // A string option with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_ReplicationRole); }
            set { this[c_SQLDBC_ReplicationRole] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether routing of direct prepare statements to backup nodes is allowed.
        /// </summary>
		[DisplayName("routeDirectExecute")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool RouteDirectExecute
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_RouteDirectExecute); }
            set { this[c_SQLDBC_RouteDirectExecute] = value; }
        }

        /// <summary>
        /// Gets/sets the requested topology site type.
        /// </summary>
		[DisplayName("siteType")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string SiteType
        {
            // A string option with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_SiteType); }
            set { this[c_SQLDBC_SiteType] = value; }
        }

        /// <summary>
        /// Gets/sets the name of the file where tracing information will be written to.
        /// </summary>
		[DisplayName("traceFile")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string TraceFile
        {
            // A string option with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_TraceFile); }
            set { this[c_SQLDBC_TraceFile] = value; }
        }

        /// <summary>
        /// Gets/sets a string containing key-value pairs providing trace options.
        /// </summary>
		[DisplayName("traceOptions")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string TraceOptions
        {
            // A string option with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_TraceOptions); }
            set { this[c_SQLDBC_TraceOptions] = value; }
        }

        /// <summary>
        /// Gets/sets the password for the client's key store used for client-side encryption.
        /// </summary>
		[DisplayName("cseKeyStorePassword")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string CSEKeyStorePassword
        {
            // Stored as plain text with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_CSEKeyStorePassword); }
            set { this[c_SQLDBC_CSEKeyStorePassword] = value; }
        }

        /// <summary>
        /// Gets/sets the authentication methods, that can be used for authenticating with the database server. 
        /// Authentication methods are supplied as comma-separated list and the order given in the option string determines 
        /// in which order the methods are tried.
        /// </summary>
		[DisplayName("authenticationMethods")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string AuthenticationMethods
        {
            // A comma-separated list in which the order of the methods sets the order they are
            // tried. It is stored unchanged.
            get { return (string)GetPropertyValue(c_SQLDBC_AuthenticationMethods); }
            set { this[c_SQLDBC_AuthenticationMethods] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the client's authentication certificate for X509 authentication and the location 
		/// of the client’s authentication certificate file, including private key for signing. An attempt to use X509 
		/// for authenticating with the database server requires to provide the client’s authentication certificate via 
		/// this option. The default is empty, disabling X509 authentication for the connection.
        /// </summary>
		[DisplayName("authenticationX509")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string AuthenticationX509
        {
            get { return (string)GetPropertyValue(c_SQLDBC_AuthenticationX509); }
            // Empty by default. The summary states that an empty value turns X509 authentication
            // off for the connection.
            set { this[c_SQLDBC_AuthenticationX509] = value; }
        }

        /// <summary>
        /// Gets/sets a password for decrypting the private key on the client’s authentication certificate for X509 
        /// authentication in case the private key on the certificate is encrypted for protection.
        /// </summary>
		[DisplayName("authenticationX509Password")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string AuthenticationX509Password
        {
            // Stored as plain text with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_AuthenticationX509Password); }
            set { this[c_SQLDBC_AuthenticationX509Password] = value; }
        }

        /// <summary>
        /// Gets/sets a bool value indicating whether the connection is encrypted.
        /// </summary>
       	[DisplayName("encrypt")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Encrypt
        {
            // Unboxed as bool. The default is false.
            get { return (bool)GetPropertyValue(c_SQLDBC_Encrypt); }
            set { this[c_SQLDBC_Encrypt] = value; }
        }

        /// <summary>
        /// Gets/sets the the value indicating the name of the client-side TLS/SSL cryptography provider to be used for a connection.
		/// Supported values are "commonCrypto" for the iOS implementation, "openssl" for the OpenSSL library, and
		/// "sapcrypto" for the SAP cryptographic library. This option is supported for native clients only.
        /// </summary>
		[DisplayName("sslCryptoProvider")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLCryptoProvider
        {
            get { return (string)GetPropertyValue(c_SQLDBC_SSLCryptoProvider); }
			// Writes under the same key that the getter reads.
			set { this[c_SQLDBC_SSLCryptoProvider] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the name of the server in the equivalent non-IP host name, in identity or client’s authentication
		/// certificate used for host name verification. This option is supported only for native clients.
        /// </summary>
		[DisplayName("sslHostNameInCertificate")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLHostNameInCertificate
        {
            get { return (string)GetPropertyValue(c_SQLDBC_SSLHostNameInCertificate); }
            set { this[c_SQLDBC_SSLHostNameInCertificate] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the location of the key store on the client’s file system.
        /// </summary>
		[DisplayName("sslKeyStore")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLKeyStore
        {
            get { return (string)GetPropertyValue(c_SQLDBC_SSLKeyStore); }
            set { this[c_SQLDBC_SSLKeyStore] = value; }
        }

        /// <summary>
        /// Gets/sets the password for the client‘s file system key store, that is used to complete TLS/SSL handshake.
        /// </summary>
		[DisplayName("sslKeyStorePassword")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLKeyStorePassword
        {
            // Stored as plain text with an empty default.
            get { return (string)GetPropertyValue(c_SQLDBC_SSLKeyStorePassword); }
            set { this[c_SQLDBC_SSLKeyStorePassword] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the hostname to be used in SNI if sslSNIRequest parameter is set. If empty the value of
		/// the connection host name is used.
        /// </summary>
		[DisplayName("sslSNIHostname")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLSNIHostname
        {
            // When empty, the connection host name is used for SNI, per the summary.
            get { return (string)GetPropertyValue(c_SQLDBC_SSLSNIHostname); }
            set { this[c_SQLDBC_SSLSNIHostname] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating if server name indication is to be used during connection.
        /// </summary>
		[DisplayName("sslSNIRequest")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public bool SSLSNIRequest
        {
            // Defaults to true.
            get { return (bool)GetPropertyValue(c_SQLDBC_SSLSNIRequest); }
            set { this[c_SQLDBC_SSLSNIRequest] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the additional trust store certificates’ store on the client’s file system. The trust store
		/// must be contain one or more root certificates, they can be used to validate the server’s identity certificate during TLS/SSL
		/// handshake.
        /// </summary>
		[DisplayName("sslTrustStore")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public string SSLTrustStore
        {
            // Reads the "sslTrustStore" key through the same GetPropertyValue call as the other
            // options.
            get { return (string)GetPropertyValue(c_SQLDBC_SSLTrustStore); }
            // Writes under the same "sslTrustStore" key that the getter reads.
            set { this[c_SQLDBC_SSLTrustStore] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating if usage of OS trust store should be enabled for secured connection, in addition to the 
		/// set defined in crypto libs default.
        /// </summary>
		[DisplayName("sslUseDefaultTrustStore")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public bool SSLUseDefaultTrustStore
        {
            // Defaults to true.
            get { return (bool)GetPropertyValue(c_SQLDBC_SSLUseDefaultTrustStore); }
            set { this[c_SQLDBC_SSLUseDefaultTrustStore] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating if full server’s certificates validation should be enabled for secured connection.
        /// </summary>
		[DisplayName("sslValidateCertificate")]
		[Category("Security")]
		[RefreshProperties(RefreshProperties.All)]
        public bool SSLValidateCertificate
        {
            // Defaults to true.
            get { return (bool)GetPropertyValue(c_SQLDBC_SSLValidateCertificate); }
            set { this[c_SQLDBC_SSLValidateCertificate] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating if the ABAP VARCHAR emulation mode is enabled. A bool value “true” enables the mode;
		/// a bool value “false” means disabled.
        /// </summary>
		[DisplayName("abapVarCharMode")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool AbapVarCharMode
        {
            // Defaults to false.
            get { return (bool)GetPropertyValue(c_SQLDBC_AbapVarCharMode); }
            set { this[c_SQLDBC_AbapVarCharMode] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating that shortens any character output from the server to up to the index of the last non-
		/// whitespace (' ') character in the field.
        /// </summary>
		[DisplayName("chopBlanks")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool ChopBlanks
        {
            // Both blank-trimming options default to false.
            get { return (bool)GetPropertyValue(c_SQLDBC_ChopBlanks); }
            set { this[c_SQLDBC_ChopBlanks] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether the driver should shorten any data stored in character columns by removing any
		/// trailing spaces.
        /// </summary>
		[DisplayName("chopBlanksInput")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool ChopBlanksInput
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_ChopBlanksInput); }
            set { this[c_SQLDBC_ChopBlanksInput] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating TCP protocol related communication timeout in milliseconds.
        /// </summary>
		[DisplayName("connectTimeout")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public ushort ConnectTimeout
        {
            // Unboxed as ushort, so the largest value is 65535. The default is 0.
            get { return (ushort)GetPropertyValue(c_SQLDBC_ConnectTimeout); }
            set { this[c_SQLDBC_ConnectTimeout] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating that the distribution of prepared statements should be "SESSION" or "STATEMENT".
        /// </summary>
		[DisplayName("distribution")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string Distribution
        {
            // Stored as plain text. No check limits the value to "SESSION" or "STATEMENT".
            get { return (string)GetPropertyValue(c_SQLDBC_Distribution); }
            set { this[c_SQLDBC_Distribution] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether an empty timestamp will be used as if the input value was null instead of the
		/// timestamp 0001-01-01 00:00:00.000000000 in Gregorian calendar.
        /// </summary>
		[DisplayName("emptyTimestampIsNull")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool EmptyTimestampIsNull
        {
            // Defaults to true.
            get { return (bool)GetPropertyValue(c_SQLDBC_EmptyTimestampIsNull); }
            set { this[c_SQLDBC_EmptyTimestampIsNull] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether topology information will be used for the connection.
        /// </summary>
		[DisplayName("ignoreTopology")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool IgnoreTopology
        {
            // Defaults to false.
            get { return (bool)GetPropertyValue(c_SQLDBC_IgnoreTopology); }
            set { this[c_SQLDBC_IgnoreTopology] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating what default locale should be used for a connection - empty string or timezone string like 
		/// “UTC+05:30”, “GMT-10:00”, etc.
        /// </summary>
		[DisplayName("locale")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string Locale
        {
            // Returns "client locale" until a value is set.
            get { return (string)GetPropertyValue(c_SQLDBC_Locale); }
            set { this[c_SQLDBC_Locale] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether to prefetch all remaining rows in a result set.
        /// </summary>
      	[DisplayName("prefetch")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Prefetch
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_Prefetch); }
			// Writes under the same key that the getter reads.
			set { this[c_SQLDBC_Prefetch] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether a connection will auto-reconnect in case the connectivity to the database server is lost.
        /// </summary>
		[DisplayName("reconnect")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool Reconnect
        {
            // Defaults to true.
            get { return (bool)GetPropertyValue(c_SQLDBC_Reconnect); }
            set { this[c_SQLDBC_Reconnect] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating whether batch execution of independent commands may be executed in parallel.
        /// </summary>
		[DisplayName("splitBatchCommands")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public bool SplitBatchCommands
        {
            get { return (bool)GetPropertyValue(c_SQLDBC_SplitBatchCommands); }
            set { this[c_SQLDBC_SplitBatchCommands] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the maximum size of the prepared statement cache per connection.
        /// </summary>
		[DisplayName("statementCacheSize")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public uint StatementCacheSize
        {
            // Unboxed as uint. The default is 0.
            get { return (uint)GetPropertyValue(c_SQLDBC_StatementCacheSize); }
            set { this[c_SQLDBC_StatementCacheSize] = value; }
        }

        /// <summary>
        /// Gets/sets the value indicating the internal use only property. This value has no effect.
        /// </summary>
		[DisplayName("webSocketURL")]
		[Category("Advanced")]
		[RefreshProperties(RefreshProperties.All)]
        public string WebSocketURL
        {
            // Reads and writes like any other string option. The default is empty.
            get { return (string)GetPropertyValue(c_SQLDBC_WebSocketURL); }
            set { this[c_SQLDBC_WebSocketURL] = value; }
        }

    } // HanaConnectionStringBuilder
}
