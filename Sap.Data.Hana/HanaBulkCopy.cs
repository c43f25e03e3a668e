/*
 * Copies rows from a DataRow array, a DataTable or an IDataReader into a database table by
 * building one parameterized INSERT per write call and executing it either row by row or in
 * batches of BatchSize rows. Each public WriteToServer rejects a null source, calls Reset to drop
 * cached state, then splits the rows into batches that all go through _WriteToServer. The first
 * non-empty batch reads the destination schema, builds the statement and the parameter list, and
 * fixes the column order; later batches only refill parameter values. A connection built from a
 * string is opened before each batch and closed after it, while a caller's connection must already
 * be open. Progress goes out through HanaRowsCopied, whose handler gets a HanaRowsCopiedEventArgs
 * and can stop the copy by setting Abort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Event data for HanaRowsCopied. It carries the row count at the moment the event is raised,
    /// and a handler can ask for the copy to stop by setting Abort.
    /// </summary>
    public sealed class HanaRowsCopiedEventArgs
    {
        private long _rowsCopied;
        private bool _shouldAbort = false;

        public HanaRowsCopiedEventArgs( long rowsCopied )
        {
            _rowsCopied = rowsCopied;
        }

        /// <summary>
        /// FireNotifyAfterEvent reads this right after the handler returns. True makes the copy
        /// throw, which rolls back an internal transaction if one is open.
        /// </summary>
        public bool Abort
        {
            get
            {
                return _shouldAbort;
            }
            set
            {
                _shouldAbort = value;
            }
        }

        /// <summary>
        /// FireNotifyAfterEvent passes this count in. In batch mode it is the running total for the
        /// current WriteToServer call; in row-by-row mode it includes the row about to be inserted.
        /// </summary>
        public long RowsCopied
        {
            get
            {
                return _rowsCopied;
            }
        }
    }

    public sealed class HanaBulkCopy : IDisposable
    {
        /// <summary>
        /// Raised from FireNotifyAfterEvent when a NotifyAfter threshold is passed. The handler
        /// runs synchronously, before the matching insert is sent.
        /// </summary>
        public event HanaRowsCopiedEventHandler HanaRowsCopied;
        /// <summary>
        /// With no mappings, source columns map to destination columns by position. AllowChanges is
        /// switched off while a batch is being written.
        /// </summary>
        private HanaBulkCopyColumnMappingCollection _mappings;

        /// <summary>
        /// Zero means no batching: rows are inserted one at a time through a single parameter set.
        /// </summary>
        private int             _batchSize                  = 0;
        /// <summary>
        /// Seconds allowed for each _WriteToServer call; zero turns the check off.
        /// </summary>
        private int             _bulkCopyTimeout            = c_TimeoutDefaultValue;
        private HanaConnection    _conn                       = null;
        private string          _destinationTableName       = null;
        /// <summary>
        /// Zero turns progress events off.
        /// </summary>
        private int             _notifyAfter                = 0;
        /// <summary>
        /// True only when this object built the connection from a string. Only in that case does it
        /// open and close the connection.
        /// </summary>
        private bool            _ownConnection              = false;
        private bool            _closed                     = false;
        /// <summary>
        /// Set while a HanaRowsCopied handler runs, so a Close() call from inside the handler
        /// throws instead of disposing in the middle of a copy.
        /// </summary>
        private bool            _cantClose                  = false;
        private HanaTransaction   _externalTransaction        = null;
        /// <summary>
        /// Built by the first non-empty batch of a WriteToServer call, reused by later batches and
        /// cleared by Reset, as is _insertCmd.
        /// </summary>
        private string          _insertStatement            = null;
        private HanaCommand       _insertCmd                  = null;
        private HanaBulkCopyOptions     _options                    = 0;
        private bool            _lockTable                  = false;
        private bool            _useInternalTransaction     = false;
        /// <summary>
        /// Holds one entry per inserted column, in statement order: either an int source ordinal
        /// or, with name-based mappings, a source column name. Both the parameter type lookup and
        /// FindColumnVal read it.
        /// </summary>
        private ArrayList       _sourceColumnOrder          = new ArrayList();
        /// <summary>
        /// Holds the IsIdentity flag of each destination column, indexed by destination position.
        /// </summary>
        private bool[]          _isIdentity                 = null;
        /// <summary>
        /// Running total across the batches of one WriteToServer call; batch-mode notify thresholds
        /// are measured against it.
        /// </summary>
        private long            _rowsCopied                 = 0;

        private const int       c_TimeoutDefaultValue       = 30;
        
        private static int      s_CurrentId;
        /// <summary>
        /// Each instance takes the next value of a static counter and passes it as the id to the
        /// trace scope calls.
        /// </summary>
        private int             _objectId                   = s_CurrentId++;

        public HanaBulkCopy( HanaConnection connection ) : this( connection, HanaBulkCopyOptions.Default, null )
        {
        }

        public HanaBulkCopy( string connectionString ) : this( connectionString, HanaBulkCopyOptions.Default )
        {
        }

        /// <summary>
        /// Builds and owns its own connection. The connection is not opened here but by the first
        /// batch that is written.
        /// </summary>
        public HanaBulkCopy( string connectionString, HanaBulkCopyOptions copyOptions )
        {
            if ( connectionString == null )
            {
                Exception e    =   new ArgumentNullException( "connectionString" );
                HanaTrace.Exception( e );
                throw e;
            }

            _conn   =   new HanaConnection( connectionString );
            _ownConnection = true;

            _mappings   =   new HanaBulkCopyColumnMappingCollection();
            _externalTransaction = null;
            _options    =   copyOptions;
        }


        /// <summary>
        /// Uses the caller's connection, which WriteToServer requires to be open already. An
        /// external transaction is attached to every command this object creates, and it cannot be
        /// combined with UseInternalTransaction.
        /// </summary>
        public HanaBulkCopy( HanaConnection connection, HanaBulkCopyOptions copyOptions, HanaTransaction externalTransaction )
        {
            if ( connection == null )
            {
                Exception   e   =   new ArgumentNullException( "connection" );
                HanaTrace.Exception( e );
                throw e;
            }

            if ( ( copyOptions & HanaBulkCopyOptions.UseInternalTransaction ) != 0  &&  externalTransaction != null )
            {
                Exception   e   =   new ArgumentException( HanaRes.GetString( 15017 ), "externalTransaction" );
                HanaTrace.Exception( e );
                throw e;
            }

            _mappings   =   new HanaBulkCopyColumnMappingCollection();
            _conn       =   connection;
            _externalTransaction = externalTransaction;
            _options    =   copyOptions;
        }

        /// <summary>
        /// On the finalizer path, Dispose(false) only marks the object closed and does not touch
        /// the connection.
        /// </summary>
        ~HanaBulkCopy()
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.Finalize|API>", _objectId );
                Dispose( false );
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public void Dispose()
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.Dispose|API>", _objectId );
                Dispose( true );
                GC.SuppressFinalize( this );
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Repeated calls do nothing once _closed is set. Only an explicit dispose closes an owned,
        /// open connection; a caller's connection is never closed here. After this runs, any write
        /// throws.
        /// </summary>
        private void Dispose( bool disposing )
        {
            if ( !_closed )
            {
                if ( disposing )
                {
                    if ( _ownConnection  &&  _conn.GetConnectionState() == ConnectionState.Open )
                    {
                        _conn.Close();
                    }
                }
                
                _closed = true;
            }
        }

        /// <summary>
        /// Every WriteToServer calls this first, so each call rebuilds the statement, column order
        /// and parameters against its own source and restarts the row total at zero. The lock and
        /// internal-transaction flags are re-read from _options here.
        /// </summary>
        private void Reset()
        {
            _lockTable = ( _options & HanaBulkCopyOptions.TableLock ) != 0;
            _useInternalTransaction = ( _options & HanaBulkCopyOptions.UseInternalTransaction ) != 0;
            _insertStatement = null;
            _insertCmd = null;
            _sourceColumnOrder.Clear();
            _isIdentity = null;
            _rowsCopied = 0;
        }

        public int BatchSize
        {
            get
            {
                return _batchSize;
            }

            set
            {
                if ( value < 0 )
                {
                    Exception   e   =   new ArgumentOutOfRangeException( "BatchSize", HanaRes.GetString( 15008, "BatchSize" ) );
                    HanaTrace.Exception( e );
                    throw e;
                }
                
                _batchSize = value;
            }
        }

        public int BulkCopyTimeout
        {
            get
            {
                return _bulkCopyTimeout;
            }

            set
            {
                if ( value < 0 )
                {
                    Exception   e   =   new ArgumentOutOfRangeException( "BulkCopyTimeout", HanaRes.GetString( 15008, "BulkCopyTimeout" ) );
                    HanaTrace.Exception( e );
                    throw e;
                }
                
                _bulkCopyTimeout = value;
            }
        }

        public HanaBulkCopyColumnMappingCollection ColumnMappings
        {
            get
            {
                return _mappings;
            }
        }

        public string DestinationTableName
        {
            get
            {
                return _destinationTableName;
            }

            set
            {
                if ( value == null )
                {
                    Exception   e   =   new ArgumentNullException( "DestinationTableName" );
                    HanaTrace.Exception( e );
                    throw e;
                }
                else if ( value.Length == 0 )
                {
                    Exception   e   =   new ArgumentOutOfRangeException( "DestinationTableName" );
                    HanaTrace.Exception( e );
                    throw e;
                }
                
                _destinationTableName = value;
            }
        }

        public int NotifyAfter
        {
            get
            {
                return _notifyAfter;
            }

            set
            {
                if ( value < 0 )
                {
                    Exception   e   =   new ArgumentOutOfRangeException( "NotifyAfter", HanaRes.GetString( 15008, "NotifyAfter" ) );
                    HanaTrace.Exception( e );
                    throw e;
                }
                
                _notifyAfter = value;
            }
        }

        /// <summary>
        /// Throws while a progress handler is running (see _cantClose); otherwise it behaves like
        /// Dispose.
        /// </summary>
        public void Close()
        {                    
            if ( _cantClose )
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 15013 ) );
                HanaTrace.Exception( e );
                throw e;
            }
            
            Dispose();
        }

        public void WriteToServer( DataRow[] rows )
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.WriteToServer|API>", _objectId, "rows");

                // Only null is rejected here. An empty array reaches _WriteToServer, which returns
                // without writing anything.
                CheckSource( rows );
                Reset();
                _WriteToServerDataRows( rows );
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public void WriteToServer( DataTable table )
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.WriteToServer|API>", _objectId, "table");

                CheckSource( table );
                Reset();
                
                // The whole table goes in one call when there is no batching or when it fits in
                // one batch. Batch mode is used only if BatchSize is set and there is more than
                // one row, so a single row still takes the row-by-row path.
                if ( _batchSize == 0 || table.Rows.Count <= _batchSize )
                {
                    DataRow[]   rows    =   FindRowsFromTable( table );
                    _WriteToServer( rows, _batchSize != 0 && rows.Length > 1 );
                    return;
                }

                // Example: 25 rows with BatchSize 10 gives 25 / 10 = 2, so the loop runs passes 0,
                // 1 and 2. The last pass reallocates the array to 25 % 10 = 5 rows, giving batches
                // of 10, 10 and 5. With 20 rows the last array has length 0, and _WriteToServer
                // returns at once.
                DataRow[]   batchRows   =   new DataRow[_batchSize];
                for ( int rows = 0; rows <= table.Rows.Count / _batchSize; rows++ )
                {
                    if ( rows == table.Rows.Count / _batchSize )
                        batchRows = new DataRow[ table.Rows.Count % _batchSize ];
                        
                    for ( int rowIndex = 0; rowIndex < batchRows.Length; rowIndex++ )
                    {
                        batchRows[rowIndex] = table.Rows[ rows * _batchSize + rowIndex ];
                    }

                    _WriteToServer( batchRows, true );
                }
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Without batching, the whole reader is loaded into a DataTable and inserted row by row.
        /// With batching, rows are read into a table shaped by FillSchema, BatchSize rows at a
        /// time, and each full or partial batch is written before more rows are read.
        /// </summary>
        public void WriteToServer( IDataReader reader )
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.WriteToServer|API>", _objectId, "reader");

                CheckSource( reader );
                Reset();
                
                if ( _batchSize <= 0 )
                {
                    DataRow[]   rows    =   FindRowsFromReader( reader );
                    _WriteToServer( rows, false );
                    return;
                }

                // One value buffer serves every row, because Rows.Add copies the values into a new
                // row.
                object[]    itemArray   =   new object[reader.FieldCount];
                DataTable   schemaTable =   new DataTable();
                
                HanaDataAdapter adapter = new HanaDataAdapter();
                adapter.FillSchema( schemaTable, SchemaType.Source, reader, null );
                for (;;)
                {
                    int rows = 0;
                    // The same schema table is cleared and refilled for each batch. Its columns,
                    // which the first batch used to build the statement, therefore stay the same.
                    schemaTable.Rows.Clear();
                    
                    schemaTable.BeginLoadData();                    
                    while ( reader.Read() )
                    {
                        rows++;
                        reader.GetValues( itemArray );
                        schemaTable.Rows.Add( itemArray );
                        if ( rows == _batchSize )
                            break;
                    }
                    
                    schemaTable.EndLoadData();
                
                    if ( rows > 0 )
                    {
                        DataRow[]   batchRows   =   new DataRow[rows];
                        schemaTable.Rows.CopyTo( batchRows, 0 );
                        
                        _WriteToServer( batchRows, true );
                    }

                    // A short batch means the reader has run out. When the row count is an exact
                    // multiple of BatchSize, one more pass reads zero rows, writes nothing and
                    // then stops.
                    if ( rows < _batchSize )
                        break;
                }
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Only rows whose RowState equals rowState exactly are copied. For example, Added picks
        /// newly added rows and skips Unchanged and Modified ones. The selected rows are then
        /// batched the same way as a row array.
        /// </summary>
        public void WriteToServer( DataTable table, DataRowState rowState )
        {
            try
            {
                HanaTrace.FunctionScopeEnter( "<HanaBulkCopy.WriteToServer|API>", _objectId, "table", "rowState");

                CheckSource( table );
                Reset();
                
                List<DataRow>   rows    =   new List<DataRow>();
                for ( int i = 0; i < table.Rows.Count; i++ )
                {
                    if ( table.Rows[i].RowState == rowState )
                    {
                        rows.Add( table.Rows[i] );
                    }
                }
                
                DataRow[]   rowArray    =   new DataRow[rows.Count];
                rows.CopyTo( rowArray );
                _WriteToServerDataRows( rowArray );
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        /// <summary>
        /// Uses the same batching as WriteToServer(DataTable): 7 rows with BatchSize 3 gives
        /// batches of 3, 3 and 1. An exact multiple ends with an empty pass, which _WriteToServer
        /// ignores.
        /// </summary>
        private void _WriteToServerDataRows( DataRow[] rows )
        {
            if ( _batchSize == 0  ||  rows.Length <= _batchSize )
            {
                _WriteToServer( rows, _batchSize != 0 && rows.Length > 1 );
                return;
            }

            DataRow[]   batchRows   =   new DataRow[_batchSize];
            for ( int i = 0; i <= rows.Length / _batchSize; i++ )
            {
                if ( i == rows.Length / _batchSize )
                    batchRows = new DataRow[ rows.Length % _batchSize ];
                    
                for ( int j = 0; j < batchRows.Length; j++ )
                {
                    batchRows[j] = rows[ i * _batchSize + j ];
                }

                _WriteToServer( batchRows, true );
            }
        }

        private void CheckSource( object source )
        {
            if ( source == null )
            {
                Exception   e   =   new ArgumentNullException( "source" );
                HanaTrace.Exception( e );
                throw e;
            }
        }

        /// <summary>
        /// Writes either one batch (writeOneBatch) or every row one at a time. The checks run in
        /// this order: closed object, connection state, destination name, then empty input, which
        /// returns before any statement is built.
        /// </summary>
        private void _WriteToServer( DataRow[] source, bool writeOneBatch )
        {
            Debug.Assert( _conn != null, "_conn != null" );

            if ( _closed )
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 15012 ) );
                HanaTrace.Exception( e );
                throw e;
            }

            // An owned connection is opened here on every call, because the finally block below
            // closes it after each batch. A caller's connection that is closed is an error.
            if ( _ownConnection  &&  _conn.GetConnectionState() == ConnectionState.Closed )
            {
                _conn.Open();
            }
            else if ( _conn.GetConnectionState() == ConnectionState.Closed )
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 10993, "WriteToServer" ) );
                HanaTrace.Exception( e );
                throw e;
            }

            if ( _destinationTableName == null )
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 10987, "DestinationTableName", "WriteToServer" ) );
                HanaTrace.Exception( e );
                throw e;
            }

            if ( source.Length == 0 )
                return;

            HanaTransaction   trans   =   null;

            try
            {
                // Freezes the mappings so they cannot change while the cached column order built
                // from them is in use.
                _mappings.AllowChanges = false;
                int notifyAfter = _notifyAfter;                
                // The timeout clock starts again on each call, so BulkCopyTimeout limits each
                // batch, or the whole row-by-row pass, on its own.
                DateTime    start       =   DateTime.Now;

                // Row-by-row mode needs one parameter set. Batch mode allocates BatchSize sets,
                // even when this batch is shorter.
                int batchSize = writeOneBatch ? _batchSize : 1;

                // Only the first non-empty batch after Reset builds the statement. Each parameter
                // type comes from the .NET DataType of the matching source column, taken in
                // _sourceColumnOrder order.
                if ( _insertStatement == null )
                {
                    _insertStatement = BuildInsertStmt( source[0], _sourceColumnOrder );

                    HanaDbType[]    dbTypes =   new HanaDbType[ _sourceColumnOrder.Count ];
                    for ( int i = 0; i < dbTypes.Length; i++ )
                    {
                        DataColumn  col = null;
                        if ( _sourceColumnOrder[i] is int )
                        {
                            col = source[0].Table.Columns[ ( int ) _sourceColumnOrder[i] ];
                        }
                        else
                        {
                            col = source[0].Table.Columns[ ( string ) _sourceColumnOrder[i] ];
                        }
                        dbTypes[i] = HanaDataConvert.GetHanaDataTypeFromNetType( col.DataType );
                    }
                    
                    _insertCmd  =   CreateCommand( _insertStatement );

                    // Example: BatchSize 100 with 12 columns gives 1200 parameters, which is above
                    // 1024, so the large parameter list is used.
                    int countOfClm = batchSize * _sourceColumnOrder.Count;
                    if ( countOfClm > 1024 )
                        _insertCmd.Parameters.UseLargeList( countOfClm, 1024 );
                     
                    
                    // Parameters are laid out row by row: the value for row i and column j sits at
                    // index i * columns + j, and the fill loop below relies on this.
                    for ( int i = 0; i < batchSize; i++ )
                    {
                        for ( int j = 0; j < ( int ) _sourceColumnOrder.Count; j++ )
                        {
                            HanaParameter param =   new HanaParameter();
                            param.HanaDbType    =   dbTypes[j];
                            _insertCmd.Parameters.QuickAdd( param);
                        }
                    }
                    
                    if ( _externalTransaction != null )
                    {
                        _insertCmd.Transaction = _externalTransaction;
                    }
                    
                    // With an external transaction, the lock is taken inside it. With no
                    // transaction, it is taken once here. With an internal transaction, it is
                    // taken below, inside each batch's own transaction.
                    if ( _lockTable == true )
                    {
                        if ( _externalTransaction != null )
                            LockTable( _externalTransaction );
                        else
                        {
                            if ( _useInternalTransaction == false )
                                LockTable( null);
                        }
                    }
                }
                
                // An internal transaction covers one batch only. It is committed after that
                // batch's insert and rolled back on any exception, including a timeout or an abort
                // requested by the progress handler.
                if ( _useInternalTransaction == true )
                {
                    trans = _conn.BeginTransaction();                    
                    _insertCmd.Transaction = trans;
                    if ( _lockTable == true )
                    {
                        LockTable( trans);
                    }
                }
                
                if ( writeOneBatch )
                {
                    int rows = source.Length < _batchSize ? source.Length : _batchSize;
                    for ( int i = 0; i < rows; i++ )
                    {
                        DataRow row     =   source[i];
                        int offset  =   i * ( int ) _sourceColumnOrder.Count;
                        for ( int j = 0; j < _sourceColumnOrder.Count; j++ )
                            _insertCmd.Parameters[ offset + j ].Value = FindColumnVal( row, _sourceColumnOrder[j] );
                    }

                    // Only the last batch of a call can be short, and it drops the trailing
                    // parameter sets so that just rows * columns values remain. Example: BatchSize
                    // 10, 4 rows and 3 columns remove parameters 12 to 29, leaving 12.
                    if ( rows < _batchSize )
                    {
                        for ( int i = _insertCmd.Parameters.Count - 1; i >= _sourceColumnOrder.Count * rows; i-- )
                            _insertCmd.Parameters.RemoveAt( i );
                    }

                    // In batch mode the notify check runs once per batch with the running total
                    // of the WriteToServer call, and fires when the batch passes a multiple of
                    // NotifyAfter.
                    _rowsCopied += rows;
                    FireNotifyAfterEvent( _rowsCopied - rows, _rowsCopied, ref notifyAfter );
                    // The elapsed time is checked before the batch insert is sent.
                    CheckBulkCopyRunTime( start );                    
                    _insertCmd.ExecuteNonQuery();

                }
                else
                {
                    // In row-by-row mode, one parameter set is refilled and executed for each row.
                    // The local count restarts at zero on every call, which matches this mode
                    // running once per WriteToServer. With NotifyAfter 100, the handler sees 100
                    // just before the hundredth row is sent.
                    long rows = 0;
                    for ( int rowIndex = 0; rowIndex < source.Length; rowIndex++ )
                    {
                        CheckBulkCopyRunTime( start );
                        DataRow row     =   source[rowIndex];
                        for ( int i = 0; i < _sourceColumnOrder.Count; i++ )
                            _insertCmd.Parameters[i].Value = FindColumnVal( row, _sourceColumnOrder[i] );


                        FireNotifyAfterEvent( rows, rows + 1, ref notifyAfter );
                        _insertCmd.ExecuteNonQuery();                        
                        rows++;
                    }
                }
                
                // Commits only a transaction this call began; an external transaction is left for
                // its owner.
                if ( trans != null )
                {
                    trans.Commit();
                }           

            }
            catch ( System.Exception )
            {
                // Rolls back only the internal transaction of this batch, then rethrows the
                // exception unchanged. Batches committed earlier in the same WriteToServer call
                // stay committed.
                if ( trans != null )
                {
                    trans.Rollback();
                }
                
                throw;
            }
            finally
            {
                // Closing an owned connection after each batch means the next batch reopens it.
                // The mappings are unlocked again even when the write failed.
                if ( _ownConnection )
                {
                    _conn.Close();
                }
                
                _mappings.AllowChanges    = true;
            }
        }

        /// <summary>
        /// Issues an exclusive, no-wait table lock in the given transaction, or in none when tran
        /// is null. CreateCommand may already attach the external transaction, and the assignment
        /// here replaces it.
        /// </summary>
        private void LockTable( HanaTransaction tran )
        {
            HanaCommand  cmd =  CreateCommand( string.Format( "LOCK TABLE {0} IN EXCLUSIVE MODE NOWAIT", _destinationTableName ) );
            cmd.Transaction = tran;
            cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Every command made here joins the external transaction when one was given.
        /// </summary>
        private HanaCommand CreateCommand( string stmt )
        {
            HanaCommand     cmd     =   new HanaCommand( stmt, _conn );
            if ( _externalTransaction != null)
            {
                cmd.Transaction = _externalTransaction;
            }
            return cmd;
        }

        /// <summary>
        /// Compares the wall-clock time since start with BulkCopyTimeout in seconds, and throws a
        /// HanaException once it is exceeded. For example, a timeout of 30 with 31.2 seconds
        /// elapsed throws.
        /// </summary>
        private void CheckBulkCopyRunTime( DateTime start )
        {
            if ( _bulkCopyTimeout > 0 )
            {
                if ( ( ( TimeSpan ) ( DateTime.Now - start ) ).TotalSeconds > _bulkCopyTimeout )
                {
                    Exception   e   =   new HanaException( HanaRes.GetString( 15015 ) );
                    HanaTrace.Exception( e );
                    throw e;
                }
            }
        }
        
        /// <summary>
        /// Example with NotifyAfter 100: batches going from 0 to 250 and from 250 to 500 give
        /// 250/100 = 2 &gt; 0 and 5 &gt; 2, so both fire, reporting 250 and 500. Row by row, it
        /// fires at counts 100, 200 and so on. An abort request is thrown only after _cantClose has
        /// been reset.
        /// </summary>
        private void FireNotifyAfterEvent( long rowsBefore, long rowCount, ref int notifyAfter )
        {
            // Zero disables notifications. The event fires when the count passes a multiple of
            // NotifyAfter, reporting the count. The local copy is restored from _notifyAfter
            // after each firing.
            if ( notifyAfter != 0 && rowCount / notifyAfter > rowsBefore / notifyAfter )
            {
                if ( HanaRowsCopied != null )
                {
                    HanaRowsCopiedEventArgs e   =   new HanaRowsCopiedEventArgs( rowCount );
                    _cantClose = true;
                    try
                    {
                        HanaRowsCopied( this, e );
                    }
                    finally
                    {
                        _cantClose = false;
                    }
            
                    if ( e.Abort == true )
                    {
                        Exception   ex   =   new SystemException( HanaRes.GetString( 17032 ) );
                        HanaTrace.Exception( ex );
                        throw ex;
                    }
                }
                notifyAfter = _notifyAfter;
            }
        }
        
        /// <summary>
        /// An int indicator is a column position in the row's table; anything else is used as a
        /// column name.
        /// </summary>
        private object FindColumnVal( DataRow row, object columnIndicator )
        {
            object              val     =   null;            
            if ( columnIndicator is int )
            {
                val = row[ ( int ) columnIndicator ];
            }
            else
            {
                Debug.Assert( columnIndicator is string, "columnIndicator is string" );
                Debug.Assert( row.Table.Columns.Contains( ( string ) columnIndicator), "row.Table.Columns.Contains( ( string ) columnIndicator )" );
                val = row[ ( string ) columnIndicator ];
            }
            return val;
        }
        
        /// <summary>
        /// Builds INSERT INTO table (columns) VALUES (?, ...) with one placeholder per inserted
        /// column. It fills sourceColumnOrdering in the same order, so each value lines up with its
        /// placeholder, and it records which destination columns are identity columns.
        /// </summary>
        private string BuildInsertStmt( DataRow sourceRow, ArrayList sourceColumnOrdering )
        {
            string databaseName = string.Empty;
            string tableName = string.Empty;
            string qualifiedTableName = string.Empty;            
            // Splits the destination name into a qualifier and a table name, and wraps each part
            // in double quotes. When the qualifier is empty, only the table name is used.
            HanaCommandBuilder.ParseProcedureName( _destinationTableName, out databaseName, out tableName );
            if (string.IsNullOrEmpty(databaseName))
                qualifiedTableName = string.Format("\"{0}\"", tableName);
            else
                qualifiedTableName = string.Format("\"{0}\".\"{1}\"", databaseName, tableName);
            
            StringBuilder   insertStmt = new StringBuilder();
            insertStmt.Append( "INSERT INTO " );
            insertStmt.Append( qualifiedTableName );
            insertStmt.Append( " " );
            
            StringBuilder query     =   new StringBuilder();
            // This query returns no rows. Run schema-only, it yields the destination's column
            // metadata without reading any data.
            query.Append( "SELECT * FROM " + qualifiedTableName + " WHERE 0=1" );
            HanaCommand         cmd         =   CreateCommand( query.ToString() );
            DataTable           destSchema;
            
            using ( HanaDataReader reader = cmd.ExecuteReader( CommandBehavior.SchemaOnly ) )
            {
                destSchema = reader.GetSchemaTable();
                _isIdentity = new bool[destSchema.Rows.Count];
                for ( int i = 0; i < destSchema.Rows.Count; i++ )
                {
                    _isIdentity[i] = (bool)destSchema.Rows[i]["IsIdentity"];
                }
            }

            DataTable           sourceSchema;
            using ( var reader = sourceRow.Table.CreateDataReader())
            {
                sourceSchema = reader.GetSchemaTable();
            }
            
            // Without mappings, source column i goes to destination column i. Example: with 3
            // source columns, an identity in destination column 0 and KeepIdentity off, column 0
            // is skipped. The list then names destination columns 1 and 2, the order becomes [1,
            // 2] and the clause is VALUES (?, ?).
            if ( _mappings == null  ||  _mappings.Count == 0)
            {
                CheckThatSchemaMatch( sourceSchema, destSchema );

                insertStmt.Append( "(");
                for ( int i = 0; i < sourceSchema.Rows.Count; i++ )
                {
                    if ( _isIdentity[i] == true  &&  !KeepIdentity() )
                    {
                        continue;
                    }

                    // sourceColumnOrdering starts empty because Reset cleared it, so its count
                    // shows whether a comma is needed. This still works when the first column was
                    // skipped.
                    if ( sourceColumnOrdering.Count > 0 )
                    {
                        insertStmt.Append( ", ");
                    }

                    string columnName = destSchema.Rows[i]["BaseColumnName"] as string;
                    columnName = HanaUtility.IsQuoted(columnName) ? columnName : HanaUtility.QuoteName(columnName);
                    
                    insertStmt.Append( columnName);
                    sourceColumnOrdering.Add( i );
                }
                insertStmt.Append( ") ");                
                insertStmt.Append( GenerateValueClause( sourceColumnOrdering.Count ) );
            }
            else
            {
                // With mappings, each mapping is type-checked first, even one that is then skipped
                // as an identity column. Its source indicator, an ordinal or a name, is recorded
                // for the value lookup.
                insertStmt.Append( "( ");
                for ( int i = 0; i < _mappings.Count; i++ )
                {
                    CheckTypesMatch( _mappings[i], sourceSchema, destSchema );
                                                            
                    if ( IsIdentityColumn( _mappings[i].Destination, destSchema ) == true  &&  !KeepIdentity() )
                    {
                        continue;
                    }

                    if ( sourceColumnOrdering.Count > 0 )
                    {
                        insertStmt.Append( ", ");
                    }
                    
                    string clmName = ColumnName( _mappings[i], destSchema );
                    clmName = HanaUtility.IsQuoted(clmName) ? clmName : HanaUtility.QuoteName(clmName);
                    insertStmt.Append( clmName );
                    sourceColumnOrdering.Add( _mappings[i].Source );
                }
                
                insertStmt.Append( ") " );
                insertStmt.Append( GenerateValueClause( sourceColumnOrdering.Count ) );
            }
            
            return insertStmt.ToString();
        }

        private bool KeepIdentity()
        {
            return ( _options & HanaBulkCopyOptions.KeepIdentity ) != 0;
        }
        
        /// <summary>
        /// Finds the destination column by ordinal or by exact name. A destination that matches no
        /// column counts as not being an identity.
        /// </summary>
        private bool IsIdentityColumn( object destination, DataTable schemaTable )
        {
            foreach ( DataRow column in schemaTable.Rows)
            {
                if (   ( destination is int  &&  ( int ) column["ColumnOrdinal"] == ( int ) destination )
                    || ( destination is string  &&  ( string ) column["ColumnName"] == ( string ) destination ) )
                {
                    return ( bool ) column["IsIdentity"];
                }
            }
            return false;
        }
        
        /// <summary>
        /// For example, 3 gives "VALUES (?, ?, ?)".
        /// </summary>
        private string GenerateValueClause( int columnCount)
        {
            StringBuilder   stmt      =   new StringBuilder( "VALUES (" );
            for ( int i             =   0; i < columnCount; i++)
            {
                if ( i > 0 )
                {
                    stmt.Append( ", ");
                }
                stmt.Append( "?" );
            }
            stmt.Append( ")");
            return stmt.ToString();
        }

        /// <summary>
        /// Looks up a schema row by ColumnOrdinal for an int marker, or by ColumnName for a string.
        /// Because Equals compares the boxed values, names must match exactly, including case.
        /// Returns null when nothing matches.
        /// </summary>
        private DataRow FindSchemaRow( object columnMarker, DataTable schema )
        {
            string columnIndicator;
            if (columnMarker is int )
            {
                columnIndicator = "ColumnOrdinal";
            }
            else
            {
                Debug.Assert( columnMarker is string, "columnMarker is string" );
                columnIndicator = "ColumnName";
            }


            foreach ( DataRow column in schema.Rows)
            {
                if ( ( ( column [ columnIndicator ] ).Equals( columnMarker)) == true )
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Throws when either side of the mapping names a column that does not exist, then requires
        /// both types to be identical.
        /// </summary>
        private void CheckTypesMatch( HanaBulkCopyColumnMapping mapping, DataTable sourceSchema, DataTable destinationSchema )
        {
            DataRow sourceRow   =   FindSchemaRow( mapping.Source, sourceSchema );
            if ( sourceRow == null )
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 15010, mapping.Source.ToString() ) );
                HanaTrace.Exception( e );
                throw e;
            }
            
            DataRow destinationRow = FindSchemaRow( mapping.Destination, destinationSchema );
            if ( destinationRow == null)
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 15009, mapping.Destination.ToString() ) );
                HanaTrace.Exception( e );
                throw e;
            }
            
            CheckTypesMatch( sourceRow, destinationRow );
        }

        /// <summary>
        /// The two .NET types must be identical, with no widening, so an Int32 source against an
        /// Int64 destination throws.
        /// </summary>
        private void CheckTypesMatch( DataRow sourceRow, DataRow destinationRow )
        {
            object sourceType   = sourceRow["DataType"];
            object destType     = destinationRow["DataType"];

            if ( sourceType.Equals( destType) == false)
            {
                Exception   e   =   new InvalidOperationException( HanaRes.GetString( 15018, sourceType.ToString(), destType.ToString() ) );
                HanaTrace.Exception( e );
                throw e;
            }
        }

        /// <summary>
        /// The destination may have more columns than the source but not fewer. Each source column
        /// is compared with the destination column at the same position.
        /// </summary>
        private void CheckThatSchemaMatch( DataTable sourceSchema, DataTable destinationSchema )
        {
            if ( sourceSchema.Rows.Count > destinationSchema.Rows.Count )
            {
                Exception e   =   new InvalidOperationException( HanaRes.GetString( 15016 ) );
                HanaTrace.Exception( e );
                throw e;
            }

            for ( int i = 0; i < sourceSchema.Rows.Count; i++ )
            {
                DataRow sourceRow       =   sourceSchema.Rows[i];
                DataRow destinationRow  =   destinationSchema.Rows[i];
                CheckTypesMatch( sourceRow, destinationRow );
            }
        }
        
        /// <summary>
        /// Returns null when no column has that ordinal.
        /// </summary>
        private string ColumnName( int destinationOrdinal, DataTable schema )
        {
            string  columnName = null;
            foreach ( DataRow column in schema.Rows )
            {
                if ( ( int ) column[ "ColumnOrdinal" ] == destinationOrdinal )
                {
                    columnName = ( string ) column[ "ColumnName" ];
                    break;
                }
            }         
            return columnName;
        }

        /// <summary>
        /// A destination name, when set, is used as given without checking it against the schema.
        /// Otherwise the ordinal is resolved to a name.
        /// </summary>
        private string ColumnName( HanaBulkCopyColumnMapping mapping, DataTable schema)
        {
            if ( mapping.DestinationColumn != null )
            {
                return mapping.DestinationColumn;
            }
            else
            {
                return ColumnName( mapping.DestinationOrdinal, schema );
            }
        }

        private DataRow[] FindRowsFromTable( DataTable source )
        {
            DataRow[]       rows    =   new DataRow[ source.Rows.Count ];
            source.Rows.CopyTo( rows, 0 );
            return rows;
        }

        /// <summary>
        /// DataTable.Load reads the reader through to its end, so the rows are fully in memory
        /// before any insert.
        /// </summary>
        private DataRow[] FindRowsFromReader( IDataReader source )
        {
            DataTable       filler  =   new DataTable();
            filler.Load( source );
            // don't call Close() on the reader!
            return FindRowsFromTable( filler );
        }

    }
}
