/*
 * Connection properties for the Sap.Data.Hana provider, whose IsComplete decides when a connection
 * string holds enough to attempt a connection. Key names are not hard-coded: each key property
 * asks a new HanaConnectionStringBuilder for the keyword that belongs to a property name, and
 * IsComplete looks values up under those keywords.
 */
using System;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Sap.Data.Hana;

namespace Sap.VSPackage.Hana {
    class HanaDataConnectionProperties : AdoDotNetConnectionProperties {
        public override bool IsComplete {
            get {
                // test if enough information has been supplied for a valid connection
                string[] theDataSourceKeyNames = new string[] { DataSourceNameKey, ServerNameKey };
                // A non-blank data source name or server is enough on its own, so credentials are
                // not checked in that case.
                foreach (var theDataSourceKeyName in theDataSourceKeyNames) {
                    if (base[theDataSourceKeyName] != null && base[theDataSourceKeyName] is string &&
                        (base[theDataSourceKeyName] as string).Trim().Length > 0) {
                        return true;
                    }
                }

                object userId = base[UserIDKey];
                object password = base[PasswordKey];

                // Otherwise the user name and password must both be non-blank; a user name without
                // a password falls through to the integrated check.
                if (userId != null && userId is string && ((string)userId).Trim().Length > 0 &&
                    password != null && password is string && ((string)password).Trim().Length > 0) {
                    return true;
                }
                
                object integrated = base[IntegratedKey];
                // Integrated counts only when its trimmed text is "Yes" in any casing, for example
                // " yes "; a non-string value is ignored.
                if (integrated != null && integrated is string && "Yes".Equals(((string)integrated).Trim(), StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }

                return false;
            }
        }

        public HanaDataConnectionProperties() : base("Sap.Data.Hana") { }
        public HanaDataConnectionProperties(String connectionString) : base("Sap.Data.Hana", connectionString) { }

        public static string GetKeyword(string propName) {
            return new HanaConnectionStringBuilder().GetKeyword(propName);
        }

        public static string DataSourceNameKey { get { return GetKeyword("DataSourceName"); } }
        public static string ServerNameKey { get { return GetKeyword("Server"); } }
        public static string DatabaseNameKey { get { return GetKeyword("Database"); } }
        public static string IntegratedKey { get { return GetKeyword("Integrated"); } }
        public static string UserIDKey { get { return GetKeyword("UserName"); } }
        public static string PasswordKey { get { return GetKeyword("Password"); } }
    }
}
