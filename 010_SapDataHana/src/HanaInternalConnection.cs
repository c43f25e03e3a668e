/*
 * Wraps one native database connection, held as an integer id that every call passes to the 64-bit
 * or 32-bit P/Invoke entry points, picked by IntPtr.Size. The constructor turns the client options
 * into native name/value pairs and opens the connection; native error ids go through
 * CheckException, which turns them into a HanaException. For pooling, ReturnToPool closes open
 * readers, rolls back and resets per-use state, and CheckPooledConnection reopens the connection
 * on the next checkout if it is no longer usable. Close or the finalizer frees the native id.
 * Enlisting in a distributed transaction takes the object out of its connection group and out of
 * pooling.
 */
namespace Sap.Data.Hana {
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Transactions;
    using System.Data.Common;
    internal sealed class HanaInternalConnection
    {
        /// <summary>
        /// Native connection id; it is set to 0 whenever the native connection is closed here.
        /// </summary>
        int _idConn = 0;
        bool _pooled = false;
        bool _disposed = false;        
        bool _enlisted =  false; //flag that the connection is being enlisted or not
        bool _busy = false;
        bool _isNew = true;
        string _connStr = null;
        string _safeConnStr = null;
        DateTime _creationTime;
        /// <summary>
        /// Held weakly, so this object does not keep the distributed transaction alive;
        /// TransactionIsOver reports when it has been collected.
        /// </summary>
        WeakReference _dtcTran; //transaction that the connection is enlisted with
        HanaConnectionGroup _connGroup;
        HanaTransaction _hanaTran = null; //indicates if the connection has a transaction
        /// <summary>
        /// Held weakly, so a pooled internal connection does not keep its last public
        /// HanaConnection alive.
        /// </summary>
        WeakReference _parent; //connection object that has created this InternalConnection object.
        object _credential = null;
        /// <summary>
        /// Set by ReturnToPool and cleared by PoolReuse, so the reuse counter goes up once for each
        /// checkout from the pool.
        /// </summary>
        bool _poolCached = false;
        Hashtable _connOptsHana;
        Transaction _enlistedTran = null; //Reference to the distributed transaction object
        HanaInfoMessageDelegate _infoMsg = null;

        public HanaInternalConnection(HanaConnection parent, bool pooled, object dtcTran, string connectionString,
                                HanaConnectionGroup connectionGroup, object credential, Hashtable connOptsHana, HanaInfoMessageDelegate infoMsg)
        {
            // Init runs first so the assignments below are not undone; _safeConnStr is not set
            // here and has to be set through SafeConnectionString.
            Init();
            _pooled = pooled;
            _connStr = connectionString;
            _credential = credential;
            _connGroup = connectionGroup;
            _connOptsHana = connOptsHana;
            _infoMsg = infoMsg;

            _dtcTran = (dtcTran != null) ? new WeakReference(dtcTran) : null;
            _parent = (parent != null) ? new WeakReference(parent) : null;
            _idConn = 0;
            OpenConnection();
            // Stamped after a successful open, so LifeTime counts from when the native connection
            // came up.
            _creationTime = DateTime.Now;
        } // HanaInternalConnection
        
        /// <summary>
        /// Resets only per-use state; the native id, group, pooled and pool-cached flags survive,
        /// which lets ReturnToPool and FreeConnection both call it.
        /// </summary>
        private void Init()
        {
            _disposed = false; 
    		_enlisted=false; 
	    	_enlistedTran = null;
	    	_hanaTran = null;
	    	_dtcTran = null;
    		_parent  = null;
    		_busy = false;
        } // Init
    
        ~HanaInternalConnection()
        {
            // The group's list holds this object, so the entry is removed before the native
            // connection is freed.
            if(_connGroup != null)
                _connGroup.RemoveConnection(this);
            // Enlisted connections are skipped here. Frees quietly (throwEx false) because an
            // exception must not escape a finalizer.
            if(!_enlisted)
    		    FreeConnection(false);
        } // Destructor
    
        internal Hashtable GetSqldbcConnectionOptions()
        {
            // The first key of each synonym set is taken as the canonical keyword that the parsed
            // options are stored under.
            String dsnKeyword = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_dsnKeys)[0] as String;
            String curSchemaKeyword = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_currentSchemaKeys)[0] as String;
            String retDecimalKeyword = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_returnHanaDecimalKeys)[0] as String;
            String isolationKeyword = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_isolationLevelKeys)[0] as String;
            
            Hashtable result = new Hashtable();
            int isolationLevel;
            // Hashtable.Add throws ArgumentException on a duplicate key, for example when the same
            // option comes both directly and through the DSN.
            foreach (DictionaryEntry option in _connOptsHana)
            {
                // Current schema and the decimal return option are handled by the client and are
                // not sent to the native layer.
                if (curSchemaKeyword.Equals(option.Key) || retDecimalKeyword.Equals(option.Key))
                    continue;   // ignore if a client connection only option

                if (isolationKeyword.Equals(option.Key))//Isolation
                {
                    isolationLevel = HanaConnectionOptions.ConvertIsolationLevel(option.Value as String); 
                    // The isolation option goes down as a number in string form, under the fixed
                    // name ISOLATIONLEVEL.
                    result.Add("ISOLATIONLEVEL", isolationLevel.ToString());
                }
                else if (dsnKeyword.Equals(option.Key)) //DSN, consolidate DSN and other odbc connection options
                {
                    HanaOdbcDataSource ds = option.Value as HanaOdbcDataSource;
                    // The DSN entry is replaced by its own options, so a data source's settings
                    // sit flat beside the other options.
                    foreach (DictionaryEntry ds_option in ds.ConnectionOptions)
                    {
                        result.Add((ds_option.Key as String).ToUpper() , HanaUtility.RemoveBraces(ds_option.Value as String));
                    }
                }
                else
                {
                    result.Add((option.Key as String).ToUpper(), HanaUtility.RemoveBraces(option.Value as String));
                }

            }
            
            return result;
        }


        private unsafe void OpenConnection()
        {
            // A freshly opened physical connection is marked new again, and that includes reopens
            // from CheckPooledConnection.
            _isNew = true;
            int nIndex = 0;
            Hashtable connOptions = GetSqldbcConnectionOptions();
            // One native property struct per option; with 3 options this is 3 structs holding 6
            // unmanaged strings, and all of them are freed below.
            HanaConnectionProperty* conProps = (HanaConnectionProperty*)(void*)HanaUnmanagedMemory.Alloc(connOptions.Count * Marshal.SizeOf(typeof(HanaConnectionProperty)));
            foreach (DictionaryEntry option in connOptions)
            {
                conProps[nIndex].Name = HanaUtility.GetUnmanagedString(option.Key as String);
                conProps[nIndex].Value = HanaUtility.GetUnmanagedString(option.Value as String);
                nIndex++;
            }
            // On success the native call writes the new connection id into _idConn through the ref
            // argument.
            int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Open(ref _idConn, connOptions.Count, new IntPtr(conProps), _infoMsg) 
                                        : PInvokeMethods32.HanaConnection_Open(ref _idConn, connOptions.Count, new IntPtr(conProps), _infoMsg);
            // Reset the msg callback
            if (_infoMsg != null)
                SetMessageCallback(null);

            // The strings and the array are freed before the error check, so a failed open still
            // releases them.
            for (int nConn = 0; nConn < connOptions.Count; nConn++)
            {
                HanaUnmanagedMemory.Free(conProps[nConn].Name);
                HanaUnmanagedMemory.Free(conProps[nConn].Value);
            }

            HanaUnmanagedMemory.Free(new IntPtr(conProps));
            
            // freeConn true closes a partly opened native connection before the exception is
            // thrown.
            CheckException(idEx, true);
        } // OpenConnection
        
        
        public void Close()
        {
            // An open local transaction is rolled back before the native connection is freed.
            RollbackTransaction();
            
    		// Close passes true so failures reach the caller, except the two native codes that
    		// FreeConnection ignores.
    		FreeConnection(true);
    		// The native connection is already freed, so the finalizer is not run again.
    		GC.SuppressFinalize(this);
        } // Close
    
        private void RollbackTransaction()
        {
            // IsValid guards against rolling back a transaction that has already finished; the
            // reference is cleared either way.
            if(_hanaTran != null && _hanaTran.IsValid)
            {
                _hanaTran.Rollback();
                _hanaTran = null;
            }
        }

        public HanaTransaction BeginTransaction(HanaIsolationLevel isolationLevel)
        {
            BeginNewTransaction(isolationLevel);
            // Kept so that Close and ReturnToPool can roll it back if the caller never finishes
            // it.
            _hanaTran = new HanaTransaction(this, isolationLevel);
            return _hanaTran;
        } // BeginTransaction
        
        /// <summary> 
        /// Start a new transaction with the given isolationLevel 
        /// </summary> 
        public void BeginNewTransaction(HanaIsolationLevel isolationLevel)
        {
            // Autocommit is turned off first, so the statements that follow run inside one
            // transaction until commit or rollback.
            SetAutoCommit(false);
            string cmd = "SET TRANSACTION ISOLATION LEVEL ";
            // An isolation level of 0 is treated the same as ReadCommitted.
            if(isolationLevel == HanaIsolationLevel.ReadCommitted || isolationLevel == 0)
                cmd += "READ COMMITTED";
            else if (isolationLevel == HanaIsolationLevel.RepeatableRead)
                cmd += "REPEATABLE READ";
            else if (isolationLevel == HanaIsolationLevel.Serializable)
                cmd += "SERIALIZABLE";
            // The statement runs through the public parent connection, taken from its weak
            // reference.
            using (HanaCommand command = new HanaCommand(cmd, Parent))
            {
                command.ExecuteNonQuery();
            }
        }

        public void SetAutoCommit(bool autoCommit)
        {
            int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_SetAutoCommit(_idConn, autoCommit) 
                                        : PInvokeMethods32.HanaConnection_SetAutoCommit(_idConn, autoCommit);
            CheckException(idEx, false);
        } // SetAutoCommit
        

        // Reset and Cleanup the connection for pool reuse
        public void ReturnToPool()
        {
            // Readers left open by the last user are closed natively; if that fails, the native
            // connection is closed and the exception is thrown.
            int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_CloseDataReaders(_idConn) 
                                        : PInvokeMethods32.HanaConnection_CloseDataReaders(_idConn);
            CheckException(idEx, true);
            RollbackTransaction();
            // PoolReuse will now count the next checkout as a reuse.
            _poolCached = true;
            // Parent, busy, enlistment and transaction references are cleared so the next user
            // starts with none of them.
            Init();
        } // ReturnToPool
        /// <summary> 
        ///  validate the physical connection
        /// </summary> 
        public void CheckPooledConnection()
        {
            // Re-open a physical connection if the current one is not alive
            if (!PoolReuse() || !IsAlive)
            {
                // PoolReuse runs first and clears the cached flag. When the connection is not
                // alive, IsAlive has already freed it, so the open starts from a zero id.
                OpenConnection();
                _creationTime = DateTime.Now;
            } // if
        }


        // Free the native connection
        private void FreeConnection(bool throwEx)
        {
            // Per-use state is cleared even when there is no native connection to close.
            Init();
            if(HanaUtility.IsValidId(_idConn))
            {
                try
                {
                    int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Close(_idConn) 
                                                : PInvokeMethods32.HanaConnection_Close(_idConn);
                    // Checked without freeConn, since this call is itself the close.
                    CheckException(idEx, false);
                }
                // ID -85 => connection in bad condition can only wait for END TRANSACTION call -308  => connection already closed
                catch (HanaException ex) { if (throwEx && (ex.NativeError != -85) && (ex.NativeError != -308)) throw ex; }
                catch(Exception ex) { if(throwEx) throw ex; }
                finally
                {
                    // The id is reset even when the close fails, so later calls do not use a stale
                    // native handle.
                    _idConn = 0;
                }
            }
        } // FreeConnection

        private void CheckException(int idEx, bool freeConn)
        {
            // Anything that is not an error id returns quietly.
            if(HanaException.IsException(idEx))
            {
                // When freeConn is set, the native connection is closed and any error from that
                // close is discarded, so the original error is the one reported.
                if(freeConn && HanaUtility.IsValidId(_idConn))
                {
                    int idExTemp = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Close(_idConn) 
                                                    : PInvokeMethods32.HanaConnection_Close(_idConn);
                    HanaException.FreeException(idExTemp);
                    _idConn = 0;
                }
                // The exception is traced before it is thrown.
                HanaException ex = HanaException.CreateInstance(idEx);
                HanaTrace.Exception(ex);
                throw ex;
            }
        } // CheckException
        
        public HanaTransaction Transaction
        {
            get
            {
                return _hanaTran;
            }
        } // Transaction

        public HanaConnection Parent
        {
            get
            {
                // Returns null once the public connection has been collected.
                if(_parent != null && _parent.IsAlive)
                    return _parent.Target as HanaConnection;
                return null;
            }
            set
            {
                _parent = new WeakReference(value);
            }
        } // Parent

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        } // IsNew

        public bool Busy
        {
            get
            {
                return _busy;
            }
            set
            {
                _busy = value;
            }
        } // Busy

        public bool IsCloudEditionServer
        {
            get
            {
                bool bCloudServer = false;
                int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_IsCloudEditionServer(_idConn, ref bCloudServer)
                                            : PInvokeMethods32.HanaConnection_IsCloudEditionServer(_idConn, ref bCloudServer);
                // A failed query closes the native connection and throws.
                CheckException(idEx, true);
                return bCloudServer;
            }
        } // IsCloudEditionServer

        public bool IsAlive
        {
            get
            {
                bool isConnected = false;
                // With no valid id the connection counts as dead and no native call is made.
                if(HanaUtility.IsValidId(_idConn))
                {
                    int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_IsAlive(_idConn, ref isConnected) : PInvokeMethods32.HanaConnection_IsAlive(_idConn, ref isConnected);
                    // A native error here is freed and treated as not connected.
                    HanaException.FreeException(idEx);
                }
                // Free connection
                if(!isConnected)
                    FreeConnection(false);
                // A dead connection is freed as a side effect, so the id drops to 0.
                return isConnected;
            }
        } // IsAlive

        /// <summary>
        /// Returns true for a connection that has not been through the pool; for a pooled one it
        /// returns true only if the native id is still valid, then consumes the cached flag and
        /// bumps the global reuse count.
        /// </summary>
        public bool PoolReuse()
        {
            if(!_poolCached)
                return true;
            bool isReusable = false;
            if(HanaUtility.IsValidId(_idConn))
            {
                isReusable = true;
                _poolCached = false;
                HanaConnection.AddReuseCount();
            }
            return isReusable;
        }

        public bool Pooled
        {
            get
            {
                return _pooled;
            }
            set
            {
                _pooled = value;
            }
        }
        
        // Accessors
        public bool Enlisted
        {
            get
            {
                return _enlisted;
            }
            set
            {
                _enlisted = value;
            }
        }

        public Transaction EnlistedTransaction
        {
            get
            {
                return _enlistedTran;
            }
            set
            {
                _enlistedTran = value;
            }
        }
        
        public bool Disposed
        {
            get
            {
                return _disposed;
            }
            set
            {
                // Setting always stores true whatever value is assigned; only Init clears the
                // flag.
                _disposed = true;
            }
        }

        public bool TransactionIsOver
        {
            get
            {
                // True when no distributed transaction was given or when the weakly held one has
                // been collected.
                if (_dtcTran != null)
                {
                    if (_dtcTran.Target != null)
                        return false;
                    return true;
                } // if
                return true;
            }
        }
        
        public string ConnectionString
        {
            get
            {
                return _connStr;
            }
        } // ConnectionString

        public string SafeConnectionString
        {
            get
            {
                return _safeConnStr;
            }
            set
            {
                _safeConnStr = value;
            }
        } // SafeConnectionString

        
        public object Credential
        {
            get
            {
                return _credential;
            }
        } // Credential
			
        public HanaConnectionGroup ConnectionGroup
        {
            get
            {
                return _connGroup;
            }
            set
            {
                _connGroup = value;
            }
        } // ConnectionGroup


        public double LifeTime
        {
            get
            {
                // Seconds since the last successful open; for a connection opened 90 seconds ago
                // this returns 90.0.
                return (DateTime.Now - _creationTime).TotalSeconds;
            }
        } // LifeTime

        public int ConnectionId
        {
            get
            {
                return _idConn;
            }
        } // ConnectionId

        // MessageCallback is usually for global registration, but set to null to unregiter it after connection has been established.
        public void SetMessageCallback(HanaInfoMessageDelegate msgDelegate)
        {
            // Passing null takes the callback off the native connection, as OpenConnection does
            // once the open is done.
            int idEx = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_SetMessageCallback(_idConn, msgDelegate) 
                                        : PInvokeMethods32.HanaConnection_SetMessageCallback(_idConn, msgDelegate);
            CheckException(idEx, false); 
        } // SetMessageCallback

        public void CleanUpTransaction() 
        {
            _hanaTran = null;
        } // CleanUpTransaction
        
        // Enlist in the specified transaction
        public void Enlist(Transaction tran)
        {
            //create the instance per connection
            HanaDurableResourceManager drm = new HanaDurableResourceManager();

            //Enlist this connection in a transaction.
            drm.Enlist(this, tran);

            //set the flag   
            _enlisted = true;
            // Enlisted is set, which also makes the finalizer skip freeing this native connection.
            _enlistedTran = tran;
            // Group members are locked on the group object, since the group's list has no locking
            // of its own.
            if (_connGroup != null)
            {
                // de-associate it from any group if we enlist
                lock (_connGroup)
                {
                    _connGroup.RemoveConnection(this);
                    // An enlisted connection is no longer pooled, and its group link is dropped so
                    // the finalizer will not touch the group.
                    _pooled = false;
                }
                _connGroup = null;
            }
        } // Enlist
    } // HanaInternalConnection
}
