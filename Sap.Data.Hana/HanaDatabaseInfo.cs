/*
 * Runs one query against SYS.M_DATABASE when constructed and caches the database name, host and
 * normalized server version, which are later read for GetSchema.
 */
using System;

namespace Sap.Data.Hana
{
    internal class HanaDatabaseInfo
    {
        private String _database = null;
        private String _dataSource = null;
        private String _svrVer = null;

        /*
         * Execute an initial query to get database name, data source and server version 
         * for GetSchema function.
         */
        public HanaDatabaseInfo(HanaConnection conn)
        {
            // Passing conn.Transaction makes the query run inside the connection's current
            // transaction.
            using (HanaCommand cmd = new HanaCommand("SELECT DATABASE_NAME, HOST, VERSION FROM SYS.M_DATABASE", conn, conn.Transaction))
            using (HanaDataReader reader = cmd.ExecuteReader())
            {
                // Only the first row is read.
                reader.Read();
                _database = reader.GetString(0);
                _dataSource = reader.GetString(1);
                // The raw VERSION text is reformatted by GetNormalizedVersion before it is cached.
                _svrVer = HanaMetaDataCollectionNames.GetNormalizedVersion(reader.GetString(2));
            }
        }

        public String Database
        {
            get
            {
                return _database;
            }
        }

        public String DataSource
        {
            get
            {
                return _dataSource;
            }
        }

        public String ServerVersion
        {
            get
            {
                return _svrVer;
            }
        }
    }
}
