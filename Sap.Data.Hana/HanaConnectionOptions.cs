/*
 * Resolves connection settings from a hashtable of key/value pairs that has already been split.
 * Each setting is described by a semicolon-separated string of alias keys and a default value. The
 * public getters pass both to GetIntValue, GetBoolValue or GetStringValue, and each of those asks
 * GetValue for the first alias present, falling back to the default. Static tables also list the
 * provider's own option names and the general ADO.NET ones, and map isolation level names to
 * numeric positions.
 */
using System;
using System.Collections;

namespace Sap.Data.Hana
{
    internal sealed class HanaConnectionOptions
    {
        public const char keySeparator = ';';

        /// <summary>
        /// Splits a keys string on ';' into its aliases, in order: "connect timeout;connection
        /// timeout" gives ["connect timeout", "connection timeout"]. The text after the last
        /// separator is always added, so a string with no ';' gives one entry and a trailing ';'
        /// gives an empty last entry. The loop runs only while end &gt; 0, so a ';' at position 0
        /// ends the splitting and the whole string becomes one entry.
        /// </summary>
        public static ArrayList GetKeys(string keysString)
        {
            ArrayList arrKeys = new ArrayList();
            int i = 0;
            int start = 0;

            int end = keysString.IndexOf(keySeparator, start);
            while (end > 0)
            {
                arrKeys.Add(keysString.Substring(start, end - start));
                start = end + 1;

                i++;

                end = keysString.IndexOf(keySeparator, start);
            }
            arrKeys.Add(keysString.Substring(start));

            return arrKeys;
        }

        /// <summary>
        /// Defaults to 15 when neither alias is present; AllocateConnection turns 0, or anything
        /// above 60, into 60.
        /// </summary>
        public static int GetConnectionTimeout(Hashtable connOptions)
        {
            return GetIntValue(connOptions, s_connectionTimeoutKeys, s_defaultConnectionTimeout);
        }

        public static string GetServer(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_serverKeys, s_defaultServer);
        }

        public static string GetDatabase(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_databaseKeys, s_defaultDatabase);
        }

        public static string GetDataSourceName(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_dsnKeys, s_defaultDsn);
        }

        public static string GetIsolationLevel(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_isolationLevelKeys, s_defaultIsolationLevel);
        }

        public static string GetCurrentSchema(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_currentSchemaKeys, s_defaultcurrentSchema);
        }

        public static bool GetReturnHanaDecimal(Hashtable connOptions)
        {
            return GetBoolValue(connOptions, s_returnHanaDecimalKeys, s_defaultReturnHanaDecimal);
        }

        public static bool GetPersistSecurityInfo(Hashtable connOptions)
        {
            return GetBoolValue(connOptions, s_persistSecurityInfoKeys, s_defaultPersistSecurityInfo);
        }

        public static string GetUserId(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_userIdKeys, s_defaultUserId);
        }

        public static string GetPassword(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_passwordKeys, s_defaultPassword);
        }

        public static string GetIntegrated(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_integratedKeys, s_defaultIntegrated);
        }

        /// <summary>
        /// The pool compares this with a connection's age in seconds when the connection is
        /// returned; 0, the default, sets no age limit.
        /// </summary>
        public static int GetConnectionLifetime(Hashtable connOptions)
        {
            return GetIntValue(connOptions, s_connectionLifetimeKeys, s_defaultConnectionLifetime);
        }

        public static bool GetEnlist(Hashtable connOptions)
        {
            return GetBoolValue(connOptions, s_enlistKeys, s_defaultEnlist);
        }

        public static string GetInitString(Hashtable connOptions)
        {
            return GetStringValue(connOptions, s_initStringKeys, s_defaultInitString);
        }

        public static int GetMaxPoolSize(Hashtable connOptions)
        {
            return GetIntValue(connOptions, s_maxPoolSizeKeys, s_defaultMaxPoolSize);
        }

        /// <summary>
        /// The pool constructor opens this many connections, and at least one.
        /// </summary>
        public static int GetMinPoolSize(Hashtable connOptions)
        {
            return GetIntValue(connOptions, s_minPoolSizeKeys, s_defaultMinPoolSize);
        }

        public static bool GetPooling(Hashtable connOptions)
        {
            return GetBoolValue(connOptions, s_poolingKeys, s_defaultPooling);
        }

        public static bool GetAdoDotNetTesting(Hashtable connOptions)
        {
            return GetBoolValue(connOptions, s_adoDotNetTestingKeys, s_defaultAdoDotNetTesting);
        }

        public static int GetMaxPreparedStmts(Hashtable connOptions)
        {
            return GetIntValue(connOptions, s_maxPreparedStmtsKeys, s_defaultMaxPreparedStmts);
        }

        /// <summary>
        /// Int32.Parse throws FormatException for non-numeric text and OverflowException outside
        /// the int range, so a bad value raises an exception; only a missing key gives the default.
        /// </summary>
        private static int GetIntValue(Hashtable connOptions, string keysString, int defaultValue)
        {
            string strVal = GetValue(connOptions, keysString);
            if (strVal != null)
            {
                return System.Int32.Parse(strVal);
            }
            return defaultValue;
        }

        /// <summary>
        /// bool.Parse accepts only "true" or "false", in any letter case and with surrounding
        /// whitespace; values such as "yes" or "1" throw FormatException.
        /// </summary>
        private static bool GetBoolValue(Hashtable connOptions, string keysString, bool defaultValue)
        {
            string strVal = GetValue(connOptions, keysString);
            if (strVal != null)
            {
                return bool.Parse(strVal);
            }
            return defaultValue;
        }

        /// <summary>
        /// An empty string found in the options is returned as it is; only a missing key, seen as
        /// null, gives the default.
        /// </summary>
        private static string GetStringValue(Hashtable connOptions, string keysString, string defaultValue)
        {
            string strVal = GetValue(connOptions, keysString);
            if (strVal != null)
            {
                return strVal;
            }
            return defaultValue;
        }

        /// <summary>
        /// Tries the aliases in their written order and returns the first one found, so for
        /// "username;userid;user id;uid" a present "username" wins over "uid". The presence test
        /// uses the lowercased alias and the read uses the alias as written; every keys string in
        /// this class is already lowercase. A null hashtable yields null, so each getter then
        /// returns its default.
        /// </summary>
        private static string GetValue(Hashtable connOptions, string keysString)
        {
            if (connOptions != null)
            {
                ArrayList keys = GetKeys(keysString);
                foreach (string key in keys)
                {
                    if (connOptions.Contains(key.ToLower()))
                    {
                        return (string)connOptions[key];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses a case-insensitive, culture-invariant comparison and returns the array position:
        /// "serializable" gives 3, "Read Committed" gives 1, and an unknown or null name gives -1.
        /// </summary>
        public static int ConvertIsolationLevel(string isolationLevel)
        {
            for (int i = 0; i < s_isolationLevelValues.Length; i++)
            {
                if (s_isolationLevelValues[i].Equals(isolationLevel,
                    StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }

            return -1;
        }

        // Non-Hana connection Options that the ADO.NET spec towards OLE DB, ODBC and SQL Server allows in a connection String
        public static string[] s_nonHanaConnectionOptions =
        {
            "adodotnet testing",
            "connect timeout",
            "connection timeout",
            "connection lifetime",
            "enlist",
            "initstring",
            "max pool size",
            "min pool size",
            "persist security info",
            "pooling"
        };

        public static string[] s_adoConnectionOptions =
        {
            "user id", "username", "uid", "username", "pwd", "password"
        };

        //connection Options specific to the Hana .NET Data Provider which will be handled by our parsing logic

        // Connection timeout settings
        public static string s_connectionTimeoutKeys = "connect timeout;connection timeout";
        /// <summary>
        /// In seconds, which is how AllocateConnection measures elapsed time.
        /// </summary>
        public const int s_defaultConnectionTimeout = 15;

        // Server Name setting
        public static string s_serverKeys = "server;servernode";
        public static string s_defaultServer = "";

        // Database setting
        public static string s_databaseKeys = "databasename;database";
        public static string s_defaultDatabase = "";

        // User Name settings
        public static string s_userIdKeys = "username;userid;user id;uid";
        public static string s_defaultUserId = "";

        // Password setting
        public static string s_passwordKeys = "password;pwd";
        public static string s_defaultPassword = "";

        // Integrated setting
        public static string s_integratedKeys = "integrated;int";
        public static string s_defaultIntegrated = "";

        // Data Source Name Settings
        public static string s_dsnKeys = "datasourcename;dsn";
        public static string s_defaultDsn = "";

        // Isolation Level Settings
        public static string s_isolationLevelKeys = "isolation level";

        /// <summary>
        /// The order fixes the numbers ConvertIsolationLevel returns, and those numbers are sent to
        /// the server as the ISOLATIONLEVEL property, so reordering the array changes what is sent.
        /// </summary>
        public static string[] s_isolationLevelValues =
        {
            "Read Uncommitted", "Read Committed", "Repeatable Read", "Serializable"
        };

        /// <summary>
        /// Static fields are initialized in textual order, so this must stay below
        /// s_isolationLevelValues; above it, the array would still be null and the type initializer
        /// would fail. The value is "Read Committed".
        /// </summary>
        public static string s_defaultIsolationLevel = s_isolationLevelValues[1];


        // Current schema Settings
        public static string s_currentSchemaKeys = "current schema";
        public static string s_defaultcurrentSchema = "";

        // Return HanaDecimal settings
        public static string s_returnHanaDecimalKeys = "return hanadecimal";
        public static bool s_defaultReturnHanaDecimal = true;

        // Persist security info settings
        public static string s_persistSecurityInfoKeys = "persist security info";
        public static bool s_defaultPersistSecurityInfo = false;

        // Connection lifetime settings
        public static string s_connectionLifetimeKeys = "connection lifetime";
        public static int s_defaultConnectionLifetime = 0;

        // Enlist settings
        public static string s_enlistKeys = "enlist";
        public static bool s_defaultEnlist = true;

        // InitString Settings
        public static string s_initStringKeys = "initstring";
        public static string s_defaultInitString = "";

        // Maximum pool size settings
        public static string s_maxPoolSizeKeys = "max pool size";
        public static int s_defaultMaxPoolSize = 100;

        // Minimum pool size settings
        public static string s_minPoolSizeKeys = "min pool size";
        public static int s_defaultMinPoolSize = 0;

        // Pooling settings
        public static string s_poolingKeys = "pooling";
        public static bool s_defaultPooling = true;

        // ADO.NET testing settings
        public static string s_adoDotNetTestingKeys = "adodotnet testing";
        public static bool s_defaultAdoDotNetTesting = false;

        //Max prepared statement cache setting
        public static string s_maxPreparedStmtsKeys = "max prepared statements";
        public static int s_defaultMaxPreparedStmts = 1024;

        /// <summary>
        /// Each entry is a whole alias string such as "server;servernode", not a single key, so it
        /// must be split with GetKeys. It also relies on textual initialization order, because the
        /// key fields above must already be assigned.
        /// </summary>
        public static string[] s_hanaConnectionOptions =
        {
            s_serverKeys,
            s_databaseKeys,
            s_userIdKeys,
            s_passwordKeys,
            s_dsnKeys,
            s_isolationLevelKeys,
            s_currentSchemaKeys,
            s_returnHanaDecimalKeys,
            s_maxPreparedStmtsKeys
        };

        /// <summary>
        /// Evaluates to 8 with the nine entries above. It is computed once, during type
        /// initialization.
        /// </summary>
        public static int HanaOptionCount = s_hanaConnectionOptions.Length - 1;
    }
}
