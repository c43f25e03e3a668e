/*
 * Keeps one connection pool for each pair of pool key and credential object, creating the pool the
 * first time a pair is requested and then passing allocation to it. Lookups, inserts, counts and
 * clears all lock on the list itself, so two callers cannot create duplicate pools for the same
 * pair. The actual allocation and return run inside the individual pool, outside that lock.
 * Clearing empties a pool before its entry is dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace Sap.Data.Hana
{
    internal sealed class HanaConnectionPoolManager
    {
        /// <summary>
        /// Pairs a pool with the key and credential it was created for; the key is the poolKey
        /// passed to AllocateConnection.
        /// </summary>
        private class PoolListElement
        {
            public String ConnectionString;
            public Object Credential;
            public HanaConnectionPool Pool;

            public PoolListElement(String connectionString, Object credential, HanaConnectionPool pool)
            {
                ConnectionString = connectionString;
                Credential = credential;
                Pool = pool;
            }
        }

        /// <summary>
        /// Searched linearly; every member except ReturnConnection locks on this list object before
        /// touching it.
        /// </summary>
        private List<PoolListElement> _connPools;

        public HanaConnectionPoolManager()
        {
            _connPools = new List<PoolListElement>();
        }

        private HanaConnectionPool FindConnectionPool(String connectionString, Object credential)
        {
            foreach (PoolListElement elem in _connPools)
            {
                // The credential is compared by reference, so two distinct credential objects with
                // equal contents get separate pools; a null connectionString throws a
                // NullReferenceException here.
                if (connectionString.Equals(elem.ConnectionString) && credential == elem.Credential)
                    return elem.Pool;
            }
            return null;
        }

        //Allocate connection from connection pool, insert connection pool if not exist
        public HanaInternalConnection AllocateConnection(HanaConnection parent, Object dtcTran, String poolKey, String safeConnectionString, String connectionString, 
                Hashtable connectionOptions, Object credential, HanaInfoMessageDelegate msgInfo)
        {
            HanaConnectionPool pool = null;
            lock(_connPools)
            {
                // Find and insert happen under one lock, so at most one entry can exist per key
                // and credential pair.
                pool = FindConnectionPool(poolKey, credential);
                if (pool == null)
                {
                    pool = new HanaConnectionPool(safeConnectionString, connectionString, connectionOptions, credential, msgInfo);
                    _connPools.Add(new PoolListElement(poolKey, credential, pool));
                }
            }
            
            // Runs after the lock is released, so allocation in one pool does not hold up lookups
            // for other pools.
            return pool.AllocateConnection(parent, dtcTran, msgInfo);
        }

        //Unallocate connection from connection pool
        public void ReturnConnection(HanaInternalConnection connection)
        {
            // A connection with no pool is left untouched.
            if (connection.ConnectionPool != null)
            {
                connection.ConnectionPool.ReturnConnection(connection);
            }
        }


        public void ClearAllPools()
        {
            lock(_connPools)
            {
                HanaConnectionPool pool;
                foreach (PoolListElement elem in _connPools)
                {
                    pool = elem.Pool;
                    // Each pool is emptied before the list is cleared, so no pool is dropped while
                    // it still holds connections.
                    pool.Empty();
                }

                _connPools.Clear();
            }
        }

        public int GetPoolCount()
        {
            lock(_connPools)
            {
                return _connPools.Count;
            }
        }

        public int GetConnectionCount()
        {
            lock(_connPools)
            {
                int count = 0;
                foreach (PoolListElement elem in _connPools)
                {
                    // Sums each pool's own count while holding the list lock; pools added after
                    // this call are not counted.
                    count += elem.Pool.GetConnectionCount();                   
                }

                return count;
            }
        }

        //Remove all connections from pool
        public void ClearPool(HanaConnection conn)
        {
            int  index = -1;

            lock(_connPools)
            {
                for (int i = 0; i < _connPools.Count; i++)
                {
                    // Matches the connection's OriginalConnectionString against the stored key and
                    // compares the credential by reference; only the first match is emptied and
                    // removed, and nothing happens when there is no match.
                    if (_connPools[i].ConnectionString.Equals(conn.OriginalConnectionString) && _connPools[i].Credential == conn.GetCredential())
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    _connPools[index].Pool.Empty();
                    _connPools.RemoveAt(index);
                }
            }
        }
    }
}
