using System;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Transactions;

namespace Sap.Data.Hana
{
    /// <summary>
    /// One instance per connection enlistment. It drives the native XA branch through the
    /// System.Transactions durable enlistment callbacks and keeps only a weak reference to the
    /// connection.
    /// </summary>
    internal sealed class HanaDurableResourceManager : ISinglePhaseNotification {
        #region Private members
        private int _idConn;
        private bool _ended = false;
        private bool _prepared = false;
        private Transaction _tran;
        private WeakReference _connWeakRef;
        private Guid _guidResourceManager;
        private Guid _guidBranchQualifier;

        /* XA flags */
        private const int XA_TMENDRSCAN = 0x00800000;
        private const int XA_TMFAIL = 0x20000000;
        private const int XA_TMJOIN = 0x00200000;
        private const int XA_TMNOFLAGS = 0;
        private const int XA_TMONEPHASE = 0x40000000;
        private const int XA_TMRESUME = 0x08000000;
        private const int XA_TMSTARTRSCAN = 0x01000000;
        private const int XA_TMSUCCESS = 0x04000000;
        private const int XA_TMSUSPEND = 0x02000000;
        #endregion

        #region Internal methods
        /// <summary>
        /// The order matters: set the XID, turn off auto-commit, mark the connection as
        /// DTC-enlisted, then XA start. Only after that is the transaction manager told about the
        /// enlistment. If any native step fails, it throws before EnlistDurable, and the
        /// transaction manager never calls back.
        /// </summary>
        public void Enlist(HanaInternalConnection conn, Transaction tran) {
            _connWeakRef = new WeakReference(conn);
            _idConn = conn.ConnectionId;
            _tran = tran;
            // Two fresh GUIDs form the XID, one for the resource manager and one for the branch.
            // The resource manager GUID is also the id given to EnlistDurable, so recovery never
            // matches a previous run.
            _guidResourceManager = Guid.NewGuid();  // resource manager ID
            _guidBranchQualifier = Guid.NewGuid();  // branch qualifier of the transaction

            byte[] GuidResourceManager = _guidResourceManager.ToByteArray();
            byte[] GuidBranchQualifier = _guidBranchQualifier.ToByteArray();

            int set_xaid_status = (IntPtr.Size == 8) ?
                                   PInvokeMethods64.HanaConnection_XaSetXid(conn.ConnectionId, 0, GuidResourceManager.Length, GuidBranchQualifier.Length, GuidResourceManager, GuidBranchQualifier) :
                                    PInvokeMethods32.HanaConnection_XaSetXid(conn.ConnectionId, 0, GuidResourceManager.Length, GuidBranchQualifier.Length, GuidResourceManager, GuidBranchQualifier);
            HanaException.CheckException(set_xaid_status);

            //Disable the transaction for the connection
            set_xaid_status = (IntPtr.Size == 8) ?
                               PInvokeMethods64.HanaConnection_SetAutoCommit(conn.ConnectionId, false) :
                               PInvokeMethods32.HanaConnection_SetAutoCommit(conn.ConnectionId, false);
            HanaException.CheckException(set_xaid_status);

            //set the dtc enlist on to indiacte to the engine that this connection will be enlisted in a DTC transaction
            set_xaid_status = (IntPtr.Size == 8) ?
                               PInvokeMethods64.HanaConnection_DtcEnlist(conn.ConnectionId, true) :
                               PInvokeMethods32.HanaConnection_DtcEnlist(conn.ConnectionId, true);
            HanaException.CheckException(set_xaid_status);

            // the call the XA-Start so that the engine initiates a XA trasficking protocol
            set_xaid_status = (IntPtr.Size == 8) ?
                               PInvokeMethods64.HanaConnection_XaStart(conn.ConnectionId, XA_TMNOFLAGS) :
                               PInvokeMethods32.HanaConnection_XaStart(conn.ConnectionId, XA_TMNOFLAGS);
            HanaException.CheckException(set_xaid_status);

            // EnlistDuringPrepareRequired lets the transaction manager ask for further enlistments
            // while Prepare is running.
            _tran.EnlistDurable(_guidResourceManager, this, EnlistmentOptions.EnlistDuringPrepareRequired);
        }
        #endregion

        #region ISinglePhaseNotification implementaton

        /// <summary>
        /// Errors are never thrown from here. They are reported through Aborted, because throwing
        /// out of this callback would leave the transaction manager without an outcome. The final
        /// true argument asks for a one-phase XA commit.
        /// </summary>
        public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment) {
            bool success = true;
            HanaException lastException = null;

            // Everything is serialized before going into these routines, 
            // but we need thread-safety when invoking methods on the connection
            lock (this) {
                // end the XA transaction -- if this has already occurred, nothing will take place
                success = XaEnd(/*throwEx=*/false, out lastException);

                if (success) {
                    // commit the XA transaction
                    int commitStatus = (IntPtr.Size == 8) ?
                                        PInvokeMethods64.HanaConnection_XaCommit(this._idConn, true) :
                                        PInvokeMethods32.HanaConnection_XaCommit(this._idConn, true);
                    if (HanaException.IsException(commitStatus)) {
                        success = false;
                        lastException = HanaException.CreateInstance(commitStatus);
                    }
                }
            }

            //It can happen that the above procedure could be run during a connection pool drain, which would contend for the connection lock
            if (success)
                // return success to the Transaction Manager
                singlePhaseEnlistment.Committed();
            else
                // return failure to the Transaction Manager
                singlePhaseEnlistment.Aborted(lastException);

            // Runs after the outcome has been reported, whether the commit succeeded or failed. An
            // exception from FreeConnection comes out after the transaction manager already has
            // its answer.
            FreeConnection();
        }

        /// <summary>
        /// _prepared is set only when the native prepare succeeds. Commit uses it to pick a
        /// one-phase or two-phase XA commit. Failures go back as ForceRollback instead of being
        /// thrown; the branch is then rolled back and the connection freed here.
        /// </summary>
        public void Prepare(PreparingEnlistment preparingEnlistment) {
            bool success = true;
            HanaException lastException = null;

            // Everything is serialized before going into these routines, 
            // but we need thread-safety when invoking methods on the connection
            lock (this) {
                // end the XA transaction -- if this has already occurred, nothing will take place
                success = XaEnd(/*throwEx=*/false, out lastException);

                if (success) {
                    // prepare this XA transaction
                    int preparedStatus = (IntPtr.Size == 8) ?
                                          PInvokeMethods64.HanaConnection_XaPrepare(this._idConn) :
                                          PInvokeMethods32.HanaConnection_XaPrepare(this._idConn);
                    if (HanaException.IsException(preparedStatus)) {
                        success = false;
                        lastException = HanaException.CreateInstance(preparedStatus);
                    }
                    else {
                        _prepared = true;
                    }
                }
            }

            if (success)
                // return success to the Transaction Manager
                preparingEnlistment.Prepared();
            else {
                // no rollback notification follows this vote, so abort the XA branch here
                lock (this) {
                    int rollbackStatus = (IntPtr.Size == 8) ?
                                          PInvokeMethods64.HanaConnection_XaRollback(_idConn) :
                                          PInvokeMethods32.HanaConnection_XaRollback(_idConn);
                }
                // return failure to the Transaction Manager
                preparingEnlistment.ForceRollback(lastException);
                FreeConnection();
            }
        }

        /// <summary>
        /// Unlike the single-phase path, errors from XA end or XA commit are thrown, after Done
        /// and FreeConnection have run. If XaEnd returns false, no commit is sent.
        /// </summary>
        public void Commit(Enlistment enlistment) {
            // If this wasn't a single phase commit, then we were using XA to control the commits.  
            try {
                lock (this) {
                    HanaException lastException = null;
                    if (XaEnd(/*throwEx=*/true, out lastException)) {
                        // commit the local transaction, doing a 1 phase commit if we aren't in 2-phase mode (token/prepared)
                        int commitStatus = (IntPtr.Size == 8) ?
                                            PInvokeMethods64.HanaConnection_XaCommit(this._idConn, !(_prepared)) :
                                            PInvokeMethods32.HanaConnection_XaCommit(this._idConn, !(_prepared));
                        HanaException.CheckException(commitStatus);
                    }
                }
            }
            finally {
                enlistment.Done();
                FreeConnection();
            }
        }

        /// <summary>
        /// This follows the XA steps of Commit. A thrown native error comes after Done and
        /// FreeConnection have run.
        /// </summary>
        public void Rollback(Enlistment enlistment) {
            // If this wasn't a single phase commit, then we were using XA to control the commits.  
            try {
                lock (this) {
                    HanaException lastException = null;
                    if (XaEnd(/*throwEx=*/true, out lastException)) {
                        // abort the XA branch
                        int rollbackStatus = (IntPtr.Size == 8) ?
                                              PInvokeMethods64.HanaConnection_XaRollback(_idConn) :
                                              PInvokeMethods32.HanaConnection_XaRollback(_idConn);
                        HanaException.CheckException(rollbackStatus);
                    }
                }
            }
            finally {
                enlistment.Done();
                FreeConnection();
            }
        }

        /// <summary>
        /// The outcome is unknown, so the connection is not freed and neither XA end nor XA
        /// rollback is called.
        /// </summary>
        public void InDoubt(Enlistment enlistment) {
            enlistment.Done();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// XaEnd()
        /// returns:
        ///    false, the transaction has already been terminated
        ///    true,  the XA transaction was ended successfully
        ///    exception if throwEx is true
        /// </summary>
        private bool XaEnd(bool throwEx, out HanaException ex) {
            ex = null;
            if (!_ended) {
                // cease current work on this transaction
                int endStatus = (IntPtr.Size == 8) ?
                                  PInvokeMethods64.HanaConnection_XaEnd(_idConn, XA_TMSUCCESS) :
                                  PInvokeMethods32.HanaConnection_XaEnd(_idConn, XA_TMSUCCESS);
                if (throwEx) {
                    HanaException.CheckException(endStatus);
                    _ended = true;
                }
                else {
                    if (HanaException.IsException(endStatus))
                        ex = HanaException.CreateInstance(endStatus);
                    else
                        _ended = true;
                }
            }
            return _ended;
        }

        /// <summary>
        /// FreeConnection()
        /// Undoes the enlistment when the transaction is done. If the connection is still alive and not
        /// disposed, it is returned to auto-commit mode and released from the distributed transaction;
        /// otherwise the native connection is closed.
        /// </summary>
        private void FreeConnection() {
            int status = 0;

            // undo the enlistment -- clear out the state created by Enlist()
            if (_connWeakRef != null && _connWeakRef.IsAlive) {
                HanaInternalConnection conn = (HanaInternalConnection)_connWeakRef.Target;

                // Taken under the connection's lock so a concurrent dispose can't run between the
                // Disposed check and resetting the native state.
                lock (conn) {
                    if (!conn.Disposed) {
                        conn.EnlistedTransaction = null;
                        conn.Enlisted = false;
                        status = (IntPtr.Size == 8) ?
                                  PInvokeMethods64.HanaConnection_SetAutoCommit(_idConn, true) :
                                  PInvokeMethods32.HanaConnection_SetAutoCommit(_idConn, true);
                        // If restoring auto-commit throws, the DTC enlist flag is never cleared
                        // for this connection.
                        HanaException.CheckException(status);

                        status = (IntPtr.Size == 8) ?
                                  PInvokeMethods64.HanaConnection_DtcEnlist(_idConn, false) :
                                  PInvokeMethods32.HanaConnection_DtcEnlist(_idConn, false);
                        HanaException.CheckException(status);
                        return;
                    }
                }
            }

            // close the connection when notified by the native layer
            status = (IntPtr.Size == 8) ?
                      PInvokeMethods64.HanaConnection_Close(_idConn) :
                      PInvokeMethods32.HanaConnection_Close(_idConn);
            HanaException.CheckException(status);
        }
        #endregion
    }
}
