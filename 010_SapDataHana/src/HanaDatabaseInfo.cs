/*
 * Runs one query against SYS.M_DATABASE when constructed, copies the database name, host and
 * server version from the first row into fields, and exposes them through read-only properties.
 * The values are captured once and nothing here refreshes them.
 */
namespace Sap.Data.Hana {
    /// <remarks>
    /// Connection associated information queried from database on open
    /// </remarks>
    internal class HanaDatabaseInfo {
        private string _database;
        private string _dataSource;
        private string _svrVer;

        public HanaDatabaseInfo(HanaConnection conn) {
            // The command runs in the connection's current transaction. Both the command and the
            // reader are disposed once the three values are read.
            using (HanaCommand c = new HanaCommand("SELECT DATABASE_NAME, HOST, VERSION FROM SYS.M_DATABASE", conn, conn.Transaction)) {
                using (HanaDataReader rdr = c.ExecuteReader()) {
                    rdr.Read();
                    // Ordinals 0, 1 and 2 follow the column order of the SELECT above.
                    _database = rdr.GetString(0);
                    _dataSource = rdr.GetString(1);
                    // The version text is passed through GetNormalizedVersion before it is stored.
                    _svrVer = HanaMetaDataCollectionNames.GetNormalizedVersion(rdr.GetString(2));
                }
            }
        }

        public string Database {
            get {
                return _database;
            }
        }

        public string DataSource {
            get {
                return _dataSource;
            }
        }

        public string ServerVersion {
            get {
                return _svrVer;
            }
        }
    }
}
