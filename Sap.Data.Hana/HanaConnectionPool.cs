/*
 * Pools internal connections for one connection string. The constructor opens the minimum number
 * of connections, and at least one, into a single group at index 0. AllocateConnection leases the
 * first non-busy connection in that group and checks it again, or opens a new one while the pool
 * is under its maximum size, polling until the connect timeout runs out. ReturnConnection either
 * readies a connection for reuse or removes and closes it, depending on its age, its Pooled flag
 * and whether it is still alive. Counters updated with Interlocked feed GetStatistics, and Empty
 * takes the whole pool apart.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;

namespace Sap.Data.Hana
{
    /// <summary>
    /// A snapshot of one pool's sizes and counters, filled in by HanaConnectionPool.GetStatistics;
    /// it does not change afterwards as the pool does.
    /// </summary>
    public sealed class HanaConnectionPoolStatistics
    {
        private int _maxPoolSize;
        private int _minPoolSize;
        private int _active;
        private int _idle;
        private long _totalCreated;
        private long _totalClosed;
        private long _totalLeased;
        private long _totalReturned;
        private long _totalTimeouts;

        internal HanaConnectionPoolStatistics(
            int max, int min, int active, int idle,
            long created, long closed, long leased, long returned,
            long timeouts)
        {
            _maxPoolSize = max;
            _minPoolSize = min;
            _active = active;
            _idle = idle;
            _totalCreated = created;
            _totalClosed = closed;
            _totalLeased = leased;
            _totalReturned = returned;
            _totalTimeouts = timeouts;
        }

        /// <summary>Maximum configured pool size.</summary>
        public int MaxPoolSize { get { return _maxPoolSize; } }

        /// <summary>Minimum configured pool size.</summary>
        public int MinPoolSize { get { return _minPoolSize; } }

        /// <summary>Connections currently checked out (not in pool).</summary>
        public int ActiveConnections { get { return _active; } }

        /// <summary>Connections currently idle in the pool.</summary>
        public int IdleConnections { get { return _idle; } }

        /// <summary>Total connections created (new SQLDBC_Connection opened).</summary>
        public long TotalCreated { get { return _totalCreated; } }

        /// <summary>Total connections permanently closed (evicted or lifetime exceeded).</summary>
        public long TotalClosed { get { return _totalClosed; } }

        /// <summary>Total leases from pool (new + reused).</summary>
        public long TotalLeased { get { return _totalLeased; } }

        /// <summary>Total connections returned to pool.</summary>
        public long TotalReturned { get { return _totalReturned; } }

        /// <summary>Total times a lease request timed out waiting for a connection.</summary>
        public long TotalTimeouts { get { return _totalTimeouts; } }
    }

    internal sealed class HanaConnectionPool
    {
        private int _connLifetime;
        private bool _enlist;
        private int _maxPoolSize;
        private int _minPoolSize;
        private bool _pooling;
        private string _connStr;
        private string _safeConnectionString;
        private Hashtable _connOpts;
        /// <summary>
        /// Only index 0, NonTranGroup, is ever created here, and Empty sets the list to null.
        /// </summary>
        private ArrayList _connGroups;
        /// <summary>
        /// _active counts leased connections and _idle counts connections opened in advance or
        /// returned; both change only through Interlocked calls.
        /// </summary>
        private int _active;
        private int _idle;
        private long _totalCreated;
        private long _totalClosed;
        private long _totalLeased;
        private long _totalReturned;
        private long _totalTimeouts;

        public HanaConnectionPool(string safeConnectionString, string connectionString,
            Hashtable connectionOption, object credential, HanaInfoMessageDelegate infoMsg)
        {
            _safeConnectionString = safeConnectionString;
            _connStr = connectionString;
            _connOpts = connectionOption;
            _connLifetime = HanaConnectionOptions.GetConnectionLifetime(_connOpts);

            _enlist = HanaConnectionOptions.GetEnlist(_connOpts);

            _pooling = HanaConnectionOptions.GetPooling(_connOpts);

            _maxPoolSize = HanaConnectionOptions.GetMaxPoolSize(_connOpts);

            _minPoolSize = HanaConnectionOptions.GetMinPoolSize(_connOpts);


            HanaConnectionGroup connGroup = new HanaConnectionGroup(null);
            _connGroups = new ArrayList();
            _connGroups.Add(connGroup);

            HanaInternalConnection connection;
            // A min pool size of 0 gives one connection and 5 gives five. Each one opens its
            // native connection in its own constructor, so a failed open propagates out of this
            // constructor.
            int minConnections = _minPoolSize > 0 ? _minPoolSize : 1;
            for (int i = 0; i < minConnections; ++i)
            {
                connection = new HanaInternalConnection(null, true, null,
                    _connStr, connGroup, credential, HanaConnection.GetConnectionOptionsHana(_connOpts), infoMsg);

                connection.SafeConnectionString = _safeConnectionString;
                HanaTrace.AllocateConnection(connection);
                connGroup.AddConnection(connection);
                Interlocked.Increment(ref _totalCreated);
                Interlocked.Increment(ref _idle);
                connection.ConnectionPool = this;
            }
        }

        /// <summary>
        /// Each counter is read on its own with Volatile.Read and without a lock, so under
        /// concurrent use the values may come from slightly different moments and need not add up
        /// exactly.
        /// </summary>
        public HanaConnectionPoolStatistics GetStatistics()
        {
            return new HanaConnectionPoolStatistics(
                _maxPoolSize,
                _minPoolSize,
                Volatile.Read(ref _active),
                Volatile.Read(ref _idle),
                Volatile.Read(ref _totalCreated),
                Volatile.Read(ref _totalClosed),
                Volatile.Read(ref _totalLeased),
                Volatile.Read(ref _totalReturned),
                Volatile.Read(ref _totalTimeouts));
        }

        /// <summary>
        /// A sum over the groups taken without a lock; GetConnectionCount wraps it in lock(this),
        /// while AllocateConnection reads it directly.
        /// </summary>
        private int ConnectionCount
        {
            get
            {
                int totalConnections = 0;
                foreach (HanaConnectionGroup group in _connGroups)
                {
                    totalConnections += group.Count;
                }
                return totalConnections;
            }
        }

        public int GetConnectionCount()
        {
            lock (this)
            {
                return ConnectionCount;
            }
        }

        /// <summary>
        /// A connection still attached to a live HanaConnection is not closed here. Its owner is
        /// unpooled and the connection is marked Pooled = false, so a later ReturnConnection closes
        /// it instead of pooling it. A connection with no live parent is closed at once, and an
        /// exception from Close stops the loop.
        /// </summary>
        public void Empty()
        {
			lock (this)
			{
				if (_connGroups != null)
				{
					foreach (HanaConnectionGroup connGroup in _connGroups)
					{
						while (connGroup.Count != 0)
						{
							HanaInternalConnection hanaInternalConn = (HanaInternalConnection)connGroup[0];
							HanaConnection conn = hanaInternalConn.Parent;

							if (conn != null)
							{
								conn.UnPool();
								hanaInternalConn.Pooled = false;
							}
							else
							{
								hanaInternalConn.Close();
							}
							
							connGroup.RemoveConnection(hanaInternalConn);
						}
					}
					
					// From here on NonTranGroup and ConnectionCount would dereference null, so the
					// pool must not be allocated from again.
					_connGroups = null;
				}
			}
        }

        public HanaConnectionGroup NonTranGroup
        {
            get { return (HanaConnectionGroup)_connGroups[0]; }
        }

        public HanaInternalConnection AllocateConnection(HanaConnection parent, object dtcTran, HanaInfoMessageDelegate msgInfo)
        {
            HanaConnectionGroup connGroup = null;
            HanaInternalConnection connection = null;
            int MaxConnectionTimeout = 60;
            int cTimeout = HanaConnectionOptions.GetConnectionTimeout(_connOpts);
            DateTime startTimeout = DateTime.Now;

            // A connect timeout of 15 waits up to 15 seconds, while 0 and 120 both become 60.
            if (cTimeout == 0 || cTimeout > MaxConnectionTimeout)
                cTimeout = MaxConnectionTimeout;

            while ((DateTime.Now - startTimeout).TotalSeconds < cTimeout)
            {
                connGroup = NonTranGroup;
                connection = null;

                // Busy is tested and set inside the group lock, so two threads cannot lease the
                // same connection.
                lock (connGroup)
                {
                    for (int i = 0; i < connGroup.Count; i++)
                    {
                        if (!connGroup[i].Busy)
                        {
                            connection = connGroup[i];
                            connection.Busy = true;
                            break;
                        }
                    }
                }

                if (connection != null)
                {
                    HanaTrace.ReuseConnection(parent);
                    try
                    {
                        // Reopens the native connection when it can no longer be reused or is not
                        // alive. If that fails, the connection is closed, dropped from the group
                        // and counted as closed and no longer idle, and the error goes to the
                        // caller with no retry.
                        connection.CheckPooledConnection();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            try
                            {
                                connection.Close();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        finally
                        {
                            lock (connGroup)
                            {
                                connGroup.RemoveConnection(connection);
                            }
                            Interlocked.Increment(ref _totalClosed);
                            Interlocked.Decrement(ref _idle);
                        }
                        throw;
                    }

                    // The parent is set only after the check passes; the counters move one
                    // connection from idle to active.
                    connection.Parent = parent;
                    Interlocked.Increment(ref _totalLeased);
                    Interlocked.Increment(ref _active);
                    Interlocked.Decrement(ref _idle);
                    return connection;
                }

                // The limit is read from the options on each pass, and the count includes both
                // busy and idle connections.
                if (ConnectionCount < HanaConnectionOptions.GetMaxPoolSize(_connOpts))
                {
                    HanaTrace.AllocateConnection(parent);
                    // The new connection gets dtcTran and the caller's credential but still goes
                    // into the non-transaction group. It is marked busy before it is added, so no
                    // other caller can pick it.
                    connection = new HanaInternalConnection(parent, true, dtcTran,
                        _connStr, connGroup, parent.GetCredential(), HanaConnection.GetConnectionOptionsHana(_connOpts), msgInfo);
                    connection.SafeConnectionString = _safeConnectionString;
                    connection.Busy = true;

                    lock (connGroup)
                    {
                        connGroup.AddConnection(connection);
                    }
                    Interlocked.Increment(ref _totalCreated);
                    Interlocked.Increment(ref _totalLeased);
                    Interlocked.Increment(ref _active);
                    connection.ConnectionPool = this;

                    return connection;
                }

                // Every connection is busy and the pool is full, so the loop sleeps 1 ms and looks
                // again.
                Thread.Sleep(1);
            }

            // Reached only when the timeout runs out without a lease.
            Interlocked.Increment(ref _totalTimeouts);
            Exception ex = new InvalidOperationException(HanaRes.GetString(10988));
            HanaTrace.Exception(ex);
            throw ex;
        }

        /// <summary>
        /// The first branch is taken when a positive lifetime has been reached, for example a
        /// lifetime of 300 and an age of 301 seconds, or when Pooled is false, as after Empty. The
        /// counters change only while the connection is still Pooled.
        /// </summary>
        public void ReturnConnection(HanaInternalConnection connection)
        {
            HanaConnectionGroup connGroup = connection.ConnectionGroup;
            int lifeTimeTmp = HanaConnectionOptions.GetConnectionLifetime(_connOpts);
            if ((lifeTimeTmp > 0 && connection.LifeTime >= lifeTimeTmp) || !connection.Pooled)
            {
                if (connection.Pooled)
                {
                    Interlocked.Increment(ref _totalClosed);
                    Interlocked.Decrement(ref _active);
                }
                HanaTrace.RemoveConnection(connection);

                lock (connGroup)
                {
                    connGroup.RemoveConnection(connection);
                }

                try
                {
                    connection.Close();
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                // ReturnToPool closes open readers, rolls back a local transaction and resets
                // state through Init, which clears Busy and Parent so AllocateConnection can lease
                // the connection again. A dead connection, whose native handle IsAlive has already
                // freed, or a failure in ReturnToPool removes the connection instead.
                HanaTrace.ReturnConnection(connection);
                try
                {
                    if (connection.IsAlive)
                    {
                        connection.ReturnToPool();
                        Interlocked.Increment(ref _totalReturned);
                        Interlocked.Decrement(ref _active);
                        Interlocked.Increment(ref _idle);
                    }
                    else
                    {
                        RemoveConnection(connGroup, connection);
                    }
                }
                catch (Exception)
                {
                    RemoveConnection(connGroup, connection);
                }
            }
        }

        /// <summary>
        /// The counters change in finally, so they are updated even when Close throws; that
        /// exception then propagates to ReturnConnection's caller.
        /// </summary>
        private void RemoveConnection(HanaConnectionGroup theGroup, HanaInternalConnection connection)
        {
            lock (theGroup)
            {
                theGroup.RemoveConnection(connection);
            }

            try
            {
                connection.Close();
            }
            finally
            {
                Interlocked.Increment(ref _totalClosed);
                Interlocked.Decrement(ref _active);
            }
        }
    }
}
