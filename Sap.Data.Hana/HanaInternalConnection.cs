/*
 * Wraps one native connection, held as an integer id returned by the native open call. Each native
 * call picks the 64-bit or 32-bit P/Invoke entry point by IntPtr.Size and passes its return value
 * to CheckException, which throws a HanaException on error. The constructor turns the provider
 * options into name/value properties and opens the connection at once. ReturnToPool, PoolReuse and
 * CheckPooledConnection reset state on return and reopen on lease when needed. Local transactions
 * turn autocommit off and then run SET TRANSACTION ISOLATION LEVEL, and Enlist gives the
 * connection to a durable resource manager and takes it out of its group.
 */
using System;
using System.Collections;
using System.Transactions;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
	/// <summary>
	/// This class mainly contains the methods used to open and close a connection
	/// or transaction to Hana Server
	/// </summary>

	internal sealed class HanaInternalConnection
	{
		private int _idConn;
		private bool _pooled;
		private bool _disposed;
		private bool _enlisted;
		private bool _busy;
		private string _connStr;
		private string _safeConnStr;
		private DateTime _creationTime;
		private WeakReference _dtcTran;
		private HanaConnectionGroup _connGroup;
		private HanaTransaction _hanaTran;
		private WeakReference _parent;
		private object _credential;
		private Hashtable _connOptsHana;
		private Transaction _enlistedTran;

		private bool _poolCached = false;
		private bool _isNew = true;   // Newly opened pool
		private HanaInfoMessageDelegate _infoMsg = null;

		private HanaConnectionPool _connPool = null;

		/// <summary>
		/// The open runs before _creationTime is set, so LifeTime counts from after the native
		/// open; a failed open throws out of the constructor.
		/// </summary>
		public HanaInternalConnection(HanaConnection parent, bool pooled, object dtcTran,
			string connectionString, HanaConnectionGroup connectionGroup, 
			object credential, Hashtable connOptsHana, HanaInfoMessageDelegate infoMsg)
		{
			Init();
			_pooled = pooled;
			_connStr = connectionString;
			_credential = credential;
			_connGroup = connectionGroup;
			_connOptsHana = connOptsHana;
			_infoMsg = infoMsg;
			_connPool = null;
            _dtcTran = dtcTran == null ? null : new WeakReference(dtcTran);
            _parent = parent == null ? null : new WeakReference(parent);
			_idConn = 0;
			OpenConnection();
			_creationTime = DateTime.Now;
		}

		private void Init()
		{
			_disposed = false;
			_enlisted = false;
			_enlistedTran = null;
			_hanaTran = null;
			_dtcTran = null;
			_parent = null;
			_busy = false;
		}

		/// <summary>
		/// Close suppresses this finalizer. Here errors from freeing are never thrown, and an
		/// enlisted connection keeps its native connection.
		/// </summary>
		~HanaInternalConnection()
		{
			if (_connGroup != null)
			{
				_connGroup.RemoveConnection(this);
			}

			if (!_enlisted)
			{
				FreeConnection(false);
			}
		}

        /// <summary>
        /// Skips the current schema, return hanadecimal and data source entries. The isolation
        /// level name becomes its position under ISOLATIONLEVEL, so "Repeatable Read" gives "2" and
        /// an unknown name gives "-1". All other keys are uppercased and their values passed
        /// through RemoveBraces. Each match uses the first alias of a keys string and exact,
        /// case-sensitive equality.
        /// </summary>
        internal Hashtable GetSqldbcConnectionOptions()
        {  
            string sDataSource = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_dsnKeys)[0] as string;
            string sCurSchema = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_currentSchemaKeys)[0] as string;
            string sReturnHanaDecimal = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_returnHanaDecimalKeys)[0] as string;
            string sIsoLevel = HanaConnectionOptions.GetKeys(HanaConnectionOptions.s_isolationLevelKeys)[0] as string;

			Hashtable resultHash = new Hashtable();

            foreach (DictionaryEntry de in _connOptsHana)
            {
                if (sCurSchema.Equals(de.Key) || sReturnHanaDecimal.Equals(de.Key))
                {
                    continue;
                }

				if (sIsoLevel.Equals(de.Key))
				{
					int isoLevel = HanaConnectionOptions.ConvertIsolationLevel(de.Value as string);
					resultHash.Add("ISOLATIONLEVEL", isoLevel.ToString());
				}
				else
				{
					if (sDataSource.Equals(de.Key))
					{
						continue;
					}
					resultHash.Add((de.Key as string).ToUpper(), HanaUtility.RemoveBraces(de.Value as string));
				}
			}

			return resultHash;
		}

        private unsafe void OpenConnection()
        {
            _isNew = true;
            int index = 0;
            Hashtable resultHash = GetSqldbcConnectionOptions();

            // One HanaConnectionProperty per option in unmanaged memory, because the native open
            // takes a pointer to the array.
            HanaConnectionProperty* props = (HanaConnectionProperty*)HanaUnmanagedMemory.Alloc(resultHash.Count * Marshal.SizeOf(typeof(HanaConnectionProperty)));

            foreach (DictionaryEntry de in resultHash)
            {
				props[index].Name = HanaUtility.GetUnmanagedString(de.Key as string);
                props[index].Value = HanaUtility.GetUnmanagedString(de.Value as string);
                index++;
            }

            int handle = ((IntPtr.Size == 8)
						   ? PInvokeMethods64.HanaConnection_Open(
						   ref _idConn, resultHash.Count, (IntPtr)props, _infoMsg)
						   : PInvokeMethods32.HanaConnection_Open(
						   ref _idConn, resultHash.Count, (IntPtr)props, _infoMsg));

            // The info callback is used only during the open and is cleared right after.
            if (_infoMsg != null) SetMessageCallback(null);  // Do not save callback going forward

            //Release memory after get SQLDBC connection
            for (int i = 0; i < resultHash.Count; i++)
            {
                HanaUnmanagedMemory.Free(props[i].Name);
                HanaUnmanagedMemory.Free(props[i].Value);
            }
			HanaUnmanagedMemory.Free((IntPtr)props);

			// This runs after the unmanaged memory is freed, so a failed open does not leak it;
			// freeConn true also closes any native id already assigned.
			CheckException(handle, true);
        }

		public void Close()
		{
			RollbackTransaction();
			FreeConnection(true);
			GC.SuppressFinalize(this);
		}

		private void RollbackTransaction()
		{
			if (_hanaTran != null && _hanaTran.IsValid)
			{
				_hanaTran.Rollback();
				_hanaTran = null;
			}
		}

		/// <summary>
		/// Stores the transaction so that Close and ReturnToPool roll it back.
		/// </summary>
		public HanaTransaction BeginTransaction(HanaIsolationLevel isolationLevel)
		{
			BeginNewTransaction(isolationLevel);
			_hanaTran = new HanaTransaction(this, isolationLevel);
			return _hanaTran;
		}

		public void BeginNewTransaction(HanaIsolationLevel isolationLevel)
		{
			SetAutoCommit(false);
			string sqlString = "SET TRANSACTION ISOLATION LEVEL ";

			// ReadUncommitted is sent as READ COMMITTED too.
			if (isolationLevel == HanaIsolationLevel.ReadCommitted ||
				isolationLevel == HanaIsolationLevel.ReadUncommitted)
			{
				sqlString += "READ COMMITTED";
			}
			else if (isolationLevel == HanaIsolationLevel.RepeatableRead)
			{
				sqlString += "REPEATABLE READ";
			}
			else if (isolationLevel == HanaIsolationLevel.Serializable)
			{
				sqlString += "SERIALIZABLE";
			}

			// Runs on the Parent HanaConnection, so the parent must still be alive.
			using (HanaCommand cmd = new HanaCommand(sqlString, Parent))
			{
				cmd.ExecuteNonQuery();
			}
		}

		public void SetAutoCommit(bool autoCommit)
		{
			int ex = ((IntPtr.Size == 8) ? PInvokeMethods64.HanaConnection_SetAutoCommit(_idConn, autoCommit) :
						PInvokeMethods32.HanaConnection_SetAutoCommit(_idConn, autoCommit));
			CheckException(ex, false);
		}

		/// <summary>
		/// Readers are closed natively first, and a failure there closes the native connection and
		/// throws. Then comes the rollback, and Init clears Busy, Parent, the transaction and the
		/// enlistment state while keeping the native id for reuse.
		/// </summary>
		public void ReturnToPool()
		{
			int ex = ((IntPtr.Size == 8) ? PInvokeMethods64.HanaConnection_CloseDataReaders(_idConn) :
					 PInvokeMethods32.HanaConnection_CloseDataReaders(_idConn));
			CheckException(ex, true);
			RollbackTransaction();
			_poolCached = true;
			Init();
		}

		/// <summary>
		/// Called by the pool on each lease; a reopen resets the creation time, so LifeTime starts
		/// over.
		/// </summary>
		public void CheckPooledConnection()
		{
			if (!PoolReuse() || !IsAlive)
			{
				OpenConnection();
				_creationTime = DateTime.Now;
			}
		}

		/// <summary>
		/// _idConn is zeroed in finally even when the close fails, so a second call does nothing.
		/// With throwEx true, native errors -85 and -308 are still swallowed; with false, every
		/// error is.
		/// </summary>
		private void FreeConnection(bool throwEx)
		{
			Init();
			_connPool = null;

			if (HanaUtility.IsValidId(_idConn))
			{
				try
				{
					int ex;
					ex = ((IntPtr.Size == 8) ? PInvokeMethods64.HanaConnection_Close(_idConn) :
						PInvokeMethods32.HanaConnection_Close(_idConn));

					CheckException(ex, false);
				}
				catch (HanaException he)
				{
					if (throwEx && he.NativeError != -85 &&
						he.NativeError != -308)
						throw he;
				}
				catch (Exception e)
				{
					if (throwEx)
						throw e;
				}
				finally
				{
					_idConn = 0;
				}
			}
		}

		/// <summary>
		/// With freeConn, closes the native connection and discards any error from that close
		/// before throwing the original error.
		/// </summary>
		private void CheckException(int idEx, bool freeConn)
		{
			if (HanaException.IsException(idEx))
			{
				if (freeConn && HanaUtility.IsValidId(_idConn))
				{
					int ex2 = ((IntPtr.Size == 8) ? PInvokeMethods64.HanaConnection_Close(_idConn) :
							PInvokeMethods32.HanaConnection_Close(_idConn));
					HanaException.FreeException(ex2);
					_idConn = 0;
				}

				HanaException he = HanaException.CreateInstance(idEx);
				HanaTrace.Exception(he);
				throw he;
			}
		}

		public HanaTransaction Transaction
		{
			get { return _hanaTran; }
		}

		/// <summary>
		/// Null when never set or once the parent has been collected.
		/// </summary>
		public HanaConnection Parent
		{
			get
			{
				if (_parent != null && _parent.IsAlive)
					return (HanaConnection)_parent.Target;

				return null;
			}

			set { _parent = new WeakReference(value); }
		}

		public HanaConnectionPool ConnectionPool
		{
			get { return _connPool; }
			set { _connPool = value; }
		}

		public bool IsNew
		{
			get { return _isNew; }
			set { _isNew = value; }
		}

		public bool Busy
		{
			get { return _busy; }
			set { _busy = value; }
		}

		public bool IsCloudEditionServer
		{
			get
			{
				bool isCloudEditionServer = false;
				int ex = ((IntPtr.Size == 8) ? PInvokeMethods64.HanaConnection_IsCloudEditionServer(_idConn, ref isCloudEditionServer) : PInvokeMethods32.HanaConnection_IsCloudEditionServer(_idConn, ref isCloudEditionServer));

				CheckException(ex, true);
				return isCloudEditionServer;
			}
		}

		/// <summary>
		/// When the id is invalid or the server reports not alive, this frees the native
		/// connection, so a later CheckPooledConnection reopens it.
		/// </summary>
		public bool IsAlive
		{
			get
			{
				bool isAlive = false;

				if (HanaUtility.IsValidId(_idConn))
				{
					int ex2 = ((IntPtr.Size == 8) ?
						PInvokeMethods64.HanaConnection_IsAlive(_idConn, ref isAlive) : PInvokeMethods32.HanaConnection_IsAlive(_idConn, ref isAlive));
					HanaException.FreeException(ex2);
				}
				if (!isAlive)
				{
					FreeConnection(false);
				}
				return isAlive;
			}
		}

        /// <summary>
        /// The first lease after an open returns true without checks. After ReturnToPool it returns
        /// true only while the native id is still valid, clearing the flag and counting one reuse.
        /// </summary>
        public bool PoolReuse()
        {
            if (!_poolCached)
                return true;

            bool reusable = false;
            if (HanaUtility.IsValidId(_idConn))
            {
                reusable = true;
                _poolCached = false;
                HanaConnection.AddReuseCount();
            }

            return reusable;
        }

		public bool Pooled
		{
			get { return _pooled; }
			set { _pooled = value; }
		}

		public bool Enlisted
		{
			get { return _enlisted; }
			set { _enlisted = value; }
		}

		public Transaction EnlistedTransaction
		{
			get { return _enlistedTran; }
			set { _enlistedTran = value; }
		}

		public bool Disposed
		{
			get { return _disposed; }
			set { _disposed = true; }
		}

		public bool TransactionIsOver
		{
			// True when there is no distributed transaction or it has been collected.
			get { return (_dtcTran != null) ? ((_dtcTran.Target == null) ? true : false) : true; }
		}

		public string ConnectionString
		{
			get { return _connStr; }
		}

		public string SafeConnectionString
		{
			get { return _safeConnStr; }
			set { _safeConnStr = value; }
		}

		public object Credential
		{
			get { return _credential; }
		}

		public HanaConnectionGroup ConnectionGroup
		{
			get { return _connGroup; }
			set { _connGroup = value; }
		}

		public double LifeTime
		{
			// Seconds since the open or the last reopen.
			get { return (DateTime.Now - _creationTime).TotalSeconds; }
		}
		public int ConnectionId
		{
			get { return _idConn; }
		}

		public void SetMessageCallback(HanaInfoMessageDelegate msgDelegate)
		{
			//SET Message Callback
			int ex = ((IntPtr.Size == 8) ?
					 PInvokeMethods64.HanaConnection_SetMessageCallback(_idConn, msgDelegate) :
					 PInvokeMethods32.HanaConnection_SetMessageCallback(_idConn, msgDelegate));
			CheckException(ex, false);
		}

		public void CleanUpTransaction()
		{
			_hanaTran = null;
		}

		/// <summary>
		/// After enlisting, the connection leaves its group and is marked unpooled, so the pool no
		/// longer lists it. _connGroup becomes null, so the finalizer skips the group.
		/// </summary>
		public void Enlist(Transaction tran)
		{
			HanaDurableResourceManager rm = new HanaDurableResourceManager();
			rm.Enlist(this, tran);
			_enlisted = true;
			_enlistedTran = tran;

			// Doing this immediately because we are already in a transaction, 
			// so we should not return it to the pool.
			if (_connGroup != null)
			{
				lock (_connGroup)
				{
					_connGroup.RemoveConnection(this);
					_pooled = false;
				}
				_connGroup = null;
			}
		}
	}
}
