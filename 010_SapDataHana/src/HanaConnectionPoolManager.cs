namespace Sap.Data.Hana {
    using System;
    using System.Collections.Generic;
    using System.Collections;

    internal sealed class HanaConnectionPoolManager
    {
        // HanaConnectionPoolManager class encapsulates and contains an array list of HanaConnectionPool objects

        // creates and initializes an instance of HanaConnectionPoolManager class
        public HanaConnectionPoolManager()
        {
            _connPools = new List<PoolListElement>();
        } // HanaConnectionPoolManager

        /// <summary>
        /// Pools are keyed by exact string equality plus credential reference identity. Two
        /// distinct credential objects with equal contents therefore get separate pools. The caller
        /// must hold the _connPools lock.
        /// </summary>
        private HanaConnectionPool FindConnectionPool(string connectionString, object credential)
        {
            foreach (PoolListElement element in _connPools)
            {
                if (connectionString.Equals(element.ConnectionString) && ReferenceEquals(credential, element.Credential))
                    return element.Pool;
            }
            return null;
        }

        // Allocate a connection for this particular connection string from the connection pool
        public HanaInternalConnection AllocateConnection(HanaConnection parent, object dtcTran, string safeConnectionString, string connectionString,
                                                  Hashtable connectionOptions,
                                                  object credential, HanaInfoMessageDelegate msgInfo)
        {
            HanaConnectionPool connPool = null;
            // Lookup and creation share one lock, so concurrent callers with the same key never
            // create two pools.
            lock (_connPools)
            {
                connPool = FindConnectionPool(connectionString, credential);
                //no pool exists, create one pool per connection string 
                if (connPool == null)
                {
                    connPool = new HanaConnectionPool(safeConnectionString, connectionString, connectionOptions, credential, msgInfo);
                    _connPools.Add(new PoolListElement(connectionString, credential, connPool));
                } // if
            } // lock
            
            // get the actual connection
            return connPool.AllocateConnection(parent, dtcTran, msgInfo);
        } // AllocateConnection

        // return an internal native connection back to the connection pool
        public void ReturnConnection(HanaInternalConnection connection)
        {
            HanaConnectionPool connPool = null;
            lock (_connPools)
            {
                connPool = FindConnectionPool(connection.ConnectionString, connection.Credential);
            } // lock
            // a cleared pool is gone from the list, so its connection is closed here
            if (connPool == null)
                connection.Close();
            else
                connPool.ReturnConnection(connection);
        } // ReturnConnection

        // empty all connections in the pools
        public void ClearAllPools()
        {
            HanaConnectionPool connPool;
            lock (_connPools)
            {
                foreach (PoolListElement element in _connPools)
                {
                    connPool = element.Pool;
                    connPool.Empty();
                }
                _connPools.Clear();
            } // lock
        } // ClearAllPools

        // get the number of connection pools
        public int GetPoolCount()
        {
            int nCount = 0;
            lock (_connPools)
            {
                nCount = _connPools.Count;
            } // lock

            return nCount;
        } // GetPoolCount

        // get the number of connections in the pools
        public int GetConnectionCount()
        {
            int nCount = 0;
            lock (_connPools)
            {
                nCount = 0;
                foreach (PoolListElement element in _connPools)
                {
                    nCount += element.Pool.GetConnectionCount();
                }
            } // lock

            return nCount;
        } // GetConnectionCount

        /// <summary>
        /// Matches the same key as FindConnectionPool, using HanaConnectionString and the
        /// credential reference. Only the first match is emptied and removed, and nothing happens
        /// if no pool matches.
        /// </summary>
        public void ClearPool(HanaConnection conn)
        {
            int nIndex = -1;
            lock (_connPools)
            {
                for (int i = 0; i < _connPools.Count; i++)
                {
                    if (_connPools[i].ConnectionString.Equals(conn.HanaConnectionString) 
                        && object.ReferenceEquals(_connPools[i].Credential, conn.GetCredential()))
                    {
                        nIndex = i;
                        break;
                    }
                }
                if (nIndex >= 0)
                {
                    _connPools[nIndex].Pool.Empty();
                    _connPools.RemoveAt(nIndex);
                }
            } // lock
        } // ClearPool


        private List<PoolListElement> _connPools;

        private class PoolListElement
        {
            public string ConnectionString;
            public object Credential;
            public HanaConnectionPool Pool;
            public PoolListElement(string connectionString, object credential, HanaConnectionPool pool)
            {
                ConnectionString = connectionString;
                Credential = credential;
                Pool = pool;
            }
        }
    } // HanaConnectionPoolManager
}
