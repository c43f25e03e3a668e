/*
 * Joins a native HANA connection to a System.Transactions transaction as a durable XA resource
 * manager and moves the XA branch through its lifetime. Enlist gives the native connection an XA
 * transaction id, turns auto commit off, marks the connection for DTC, starts the branch and
 * registers this object with the transaction. The transaction manager then calls either
 * SinglePhaseCommit, or Prepare followed by Commit or Rollback. Each of these first ends the
 * branch through XaEnd, and the _ended flag makes the native end run at most once after it
 * succeeds. SinglePhaseCommit, Commit, Rollback and a failed Prepare all finish in FreeConnection,
 * which either readies the connection for auto-commit reuse or closes the native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Transactions;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Holds the state of one enlistment. Enlist must run first, since every other method uses the
    /// _idConn value it sets.
    /// </summary>
    internal sealed class HanaDurableResourceManager : ISinglePhaseNotification
    {
        /// <summary>
        /// XA flag values passed to the native calls: XaStart gets XA_TMNOFLAGS and XaEnd gets
        /// XA_TMSUCCESS.
        /// </summary>
        const int XA_TMENDRSCAN = 0x800000;
        const int XA_TMFAIL = 0x20000000;
        const int XA_TMJOIN = 0x200000;
        const int XA_TMNOFLAGS = 0x00000000;
        const int XA_TMONEPHASE = 0x40000000;
        const int XA_TMRESUME = 0x8000000;
        const int XA_TMSTARTRSCAN = 0x1000000;
        const int XA_TMSUCCESS = 0x4000000;
        const int XA_TMSUSPEND = 0x2000000;

        /// <summary>
        /// The native connection id is copied in Enlist, so native calls can still use it after the
        /// managed connection has been collected, including the final close.
        /// </summary>
        int _idConn;
        System.Transactions.Transaction _tran;
        /// <summary>
        /// The connection is held weakly so this enlistment does not keep the connection object
        /// alive. FreeConnection checks IsAlive to choose between reuse and close.
        /// </summary>
        System.WeakReference _connWeakRef;
        System.Guid _guidResourceManager;
        System.Guid _guidBranchQualifier;
        /// <summary>
        /// _ended lets XaEnd skip the native end when Prepare has already done it. _prepared
        /// chooses the bool that Commit passes to XaCommit.
        /// </summary>
        bool _ended;
        bool _prepared;

        public void Enlist(HanaInternalConnection conn, System.Transactions.Transaction tran)
        {
            _connWeakRef = new System.WeakReference(conn);

            _idConn = conn.ConnectionId;
            _tran = tran;
            _guidResourceManager = System.Guid.NewGuid();
            _guidBranchQualifier = System.Guid.NewGuid();

            // Guid.ToByteArray returns 16 bytes, so both id parts given to XaSetXid are 16 bytes
            // long. The resource-manager guid is also the id passed to EnlistDurable below.
            byte[] fmtid = _guidResourceManager.ToByteArray();
            byte[] gtrid = _guidBranchQualifier.ToByteArray();

            // Each native call chooses the 64-bit or 32-bit entry point by IntPtr.Size, which is 8
            // in a 64-bit process. CheckException turns a failing code into an exception, so
            // Enlist stops before the durable enlistment is made.
            int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaSetXid(_idConn, 0, fmtid.Length, gtrid.Length, fmtid, gtrid)
                                       : PInvokeMethods32.HanaConnection_XaSetXid(_idConn, 0, fmtid.Length, gtrid.Length, fmtid, gtrid);
            Sap.Data.Hana.HanaException.CheckException(ret);

            // turn off auto commit
            ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_SetAutoCommit(_idConn, false)
                                   : PInvokeMethods32.HanaConnection_SetAutoCommit(_idConn, false);
            Sap.Data.Hana.HanaException.CheckException(ret);

            // mark HDBC ready for DTC, which is required before we issue xa_start
            ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_DtcEnlist(_idConn, true)
                                   : PInvokeMethods32.HanaConnection_DtcEnlist(_idConn, true);
            Sap.Data.Hana.HanaException.CheckException(ret);

            // The branch starts only after the xid is set, auto commit is off and the DTC mark is
            // on.
            ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaStart(_idConn, XA_TMNOFLAGS)
                                   : PInvokeMethods32.HanaConnection_XaStart(_idConn, XA_TMNOFLAGS);
            Sap.Data.Hana.HanaException.CheckException(ret);

            _tran.EnlistDurable(_guidResourceManager, this,
                EnlistmentOptions.EnlistDuringPrepareRequired);
        }

        // ISinglePhaseNotification

        public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment)
        {
            // Errors are collected rather than thrown, so the outcome is reported after the lock
            // is released and FreeConnection runs whether the commit worked or not.
            bool ok = true;
            HanaException error = null;

            lock (this)
            {
                ok = XaEnd(false, out error);

                if (ok)
                {
                    // Passes true, the same value Commit passes for a branch that was never
                    // prepared.
                    int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaCommit(_idConn, true)
                                               : PInvokeMethods32.HanaConnection_XaCommit(_idConn, true);

                    if (HanaException.IsException(ret))
                    {
                        ok = false;
                        error = Sap.Data.Hana.HanaException.CreateInstance(ret);
                    }
                }
            }

            if (ok)
            {
                singlePhaseEnlistment.Committed();
            }
            else
            {
                singlePhaseEnlistment.Aborted(error);
            }

            // release connection

            FreeConnection();
        }

        // IEnlistmentNotification

        public void Prepare(PreparingEnlistment preparingEnlistment)
        {
            // On success the connection stays attached until Commit or Rollback. Only a failed end
            // or prepare frees it here, after voting to roll back.
            bool ok = true;
            HanaException error = null;

            lock (this)
            {
                ok = XaEnd(false, out error);

                if (ok)
                {
                    int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaPrepare(_idConn)
                                               : PInvokeMethods32.HanaConnection_XaPrepare(_idConn);

                    if (HanaException.IsException(ret))
                    {
                        ok = false;
                        error = Sap.Data.Hana.HanaException.CreateInstance(ret);
                    }
                    else
                    {
                        // Records that the branch is prepared, so Commit passes false to XaCommit.
                        _prepared = true;
                    }
                }
            }

            if (ok)
            {
                preparingEnlistment.Prepared();
            }
            else
            {
                preparingEnlistment.ForceRollback(error);

                // release connection

                FreeConnection();
            }
        }

        /// <summary>
        /// With throwEx true, XaEnd either throws or returns true. After a successful Prepare it
        /// returns true at once because _ended is already set, so only XaCommit goes to the server.
        /// </summary>
        public void Commit(Enlistment enlistment)
        {
            try
            {
                lock (this)
                {
                    HanaException ex = null;

                    // If XaEnd fails, the transaction is ForceRollback() by Prepare
                    if (XaEnd(true, out ex))
                    {
                        // If the transaction has been prepared, we are responsible for commit,
                        // otherwise, the connection pool is.

                        int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaCommit(_idConn, !_prepared)
                                                   : PInvokeMethods32.HanaConnection_XaCommit(_idConn, !_prepared);

                        // A failure throws here; Done and FreeConnection still run before it propagates.
                        HanaException.CheckException(ret);
                    }
                }
            }
            catch
            {
                enlistment.Done();
                FreeConnection();
                throw;
            }

            enlistment.Done();
            
            // release connection

            FreeConnection();
        }

        /// <summary>
        /// When no Prepare came first, XaEnd here does the native end before XaRollback. A failure
        /// still calls Done and frees the connection before the exception is rethrown.
        /// </summary>
        public void Rollback(Enlistment enlistment)
        {
            try
            {
                lock (this)
                {
                    HanaException ex = null;

                    // If XaEnd fails, the transaction has been ForceRollback() by Prepare
                    if (XaEnd(true, out ex))
                    {
                        int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaRollback(_idConn)
                                                   : PInvokeMethods32.HanaConnection_XaRollback(_idConn);
                        HanaException.CheckException(ret);
                    }
                }
            }
            catch
            {
                enlistment.Done();
                FreeConnection();
                throw;
            }

            enlistment.Done();

            // release connection

            FreeConnection();
        }

        /// <summary>
        /// Only tells the transaction manager that this enlistment is done. The connection is
        /// neither freed nor closed here.
        /// </summary>
        public void InDoubt(Enlistment enlistment)
        {
            enlistment.Done();
        }

        /// <summary>
        /// Returns whether the branch has ended. Example: a first call with throwEx false and a
        /// failing native code leaves _ended false, fills ex and returns false, and a later call
        /// tries the native end again. With throwEx true, a failure throws from CheckException
        /// before _ended is set.
        /// </summary>
        bool XaEnd(bool throwEx, out HanaException ex)
        {
            ex = null;

            if (!_ended)
            {
                int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_XaEnd(_idConn, XA_TMSUCCESS)
                                           : PInvokeMethods32.HanaConnection_XaEnd(_idConn, XA_TMSUCCESS);

                if (throwEx)
                {
                    HanaException.CheckException(ret);
                    _ended = true;
                }
                else
                {
                    if (HanaException.IsException(ret))
                    {
                        ex = HanaException.CreateInstance(ret);
                    }
                    else
                    {
                        _ended = true;
                    }
                }
            }

            return _ended;
        }

        /// <summary>
        /// Locks the connection object while its enlistment fields are cleared and its native mode
        /// is reset. A disposed or collected connection instead has its native handle closed
        /// through the cached id.
        /// </summary>
        void FreeConnection()
        {
            int retCode = 0;

            // set the transaction on the HanaInternalConnection to 0
            // set HDBC to auto commit mode

            if (_connWeakRef != null && _connWeakRef.IsAlive)
            {
                HanaInternalConnection conn = (HanaInternalConnection)_connWeakRef.Target;

                lock (conn)
                {
                    if (!conn.Disposed)
                    {
                        conn.EnlistedTransaction = null;
                        conn.Enlisted = false;

                        // set to auto commit mode
                        retCode = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_SetAutoCommit(_idConn, true)
                                                   : PInvokeMethods32.HanaConnection_SetAutoCommit(_idConn, true);
                        // A failing code throws from here, so neither the return below nor the
                        // close is reached.
                        HanaException.CheckException(retCode);

                        // ready for reuse
                        retCode = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_DtcEnlist(_idConn, false)
                                                   : PInvokeMethods32.HanaConnection_DtcEnlist(_idConn, false);
                        HanaException.CheckException(retCode);

                        // Returning here skips the close, so a live connection keeps its native
                        // handle for reuse.
                        return;
                    }
                }
            }

            // pooled component no longer exists

            retCode = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Close(_idConn)
                                       : PInvokeMethods32.HanaConnection_Close(_idConn);

            HanaException.CheckException(retCode);
        }
    }
}
