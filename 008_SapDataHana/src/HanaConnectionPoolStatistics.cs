namespace Sap.Data.Hana
{
    /// <summary>  
    /// Represents runtime statistics and configuration information for the 
    /// SAP HANA Data Provider’s connection pool.
    /// </summary>  
    public sealed class HanaConnectionPoolStatistics
    {
        /// <summary>
        /// Configured limits, not live usage; MinPoolSize is expected to be at most MaxPoolSize.
        /// </summary>
        private int _maxPoolSize;
        private int _minPoolSize;

        /// <summary>
        /// Current counts at snapshot time; Active plus Idle is the number of connections the pool
        /// held at that moment.
        /// </summary>
        private int _active, _idle;
        /// <summary>
        /// Cumulative counters are long so they keep counting in long-lived processes. For example,
        /// 1,000 checkouts a second passes int.MaxValue within a month.
        /// </summary>
        private long _totalCreated, _totalClosed;
        /// <summary>
        /// TotalLeased minus TotalReturned roughly gives the connections still out. For example,
        /// 500 leased and 480 returned means 20 outstanding.
        /// </summary>
        private long _totalLeased, _totalReturned;
        private long _totalTimeouts;

        /// <summary>
        /// Copies the values once, so each instance is a fixed snapshot that never changes after it
        /// is handed out; read it again to see newer values.
        /// </summary>
        internal HanaConnectionPoolStatistics(
            int max, int min, int active, int idle,
            long created, long closed,
            long leased, long returned, long timeouts)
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

        /// <summary>
        /// Gets the maximum number of connections allowed in the pool.
        /// </summary>
        public int MaxPoolSize => _maxPoolSize;

        /// <summary>
        /// Gets the minimum number of connections to maintain in the pool.
        /// </summary>
        public int MinPoolSize => _minPoolSize;

        /// <summary>
        /// Gets the number of connections currently checked out from the pool.
        /// </summary>
        public int ActiveConnections => _active;

        /// <summary>
        /// Gets the number of available (idle) connections in the pool.
        /// </summary>
        public int IdleConnections => _idle;

        /// <summary>
        /// Gets the total number of connections ever created for this pool.
        /// Useful for tracking peak usage or lifetime connection behavior.
        /// </summary>
        public long TotalCreated => _totalCreated;

        /// <summary>
        /// Gets the total number of connections that were closed or disposed.
        /// Combined with <see cref="TotalCreated"/>, it indicates churn.
        /// </summary>
        public long TotalClosed => _totalClosed;

        /// <summary>
        /// Gets the cumulative number of times a connection was leased to a caller.
        /// Represents successful pool checkouts.
        /// </summary>
        public long TotalLeased => _totalLeased;

        /// <summary>
        /// Gets the cumulative number of times a connection was returned to the pool.
        /// Helps detect imbalances (e.g. leaks if this stays flat).
        /// </summary>
        public long TotalReturned => _totalReturned;

        /// <summary>
        /// Gets the number of times a request to the pool timed out.
        /// </summary>
        public long TotalTimeouts => _totalTimeouts;
    }
}
