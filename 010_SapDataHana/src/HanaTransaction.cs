/*
 * Represents a local transaction on one internal connection and ends it with a native commit or
 * rollback, or with a ROLLBACK statement on dispose. After a successful Commit or Rollback, or a
 * Dispose that finds the transaction valid, Fini detaches the internal connection, marks the
 * object invalid and suppresses the finalizer. Later Commit or Rollback calls then fail in
 * CheckConnection. The static helpers map between System.Data.IsolationLevel and
 * HanaIsolationLevel, with ReadCommitted as the default.
 */
using System;
using System.Data;
using System.Data.Common;
namespace Sap.Data.Hana
{
    public sealed class HanaTransaction : DbTransaction
    {
        private static int      s_CurrentId = 0;
        /// <summary>
        /// Ids come from a static counter that starts at 0, and are used only to tag trace output.
        /// </summary>
        private int             _objectId   =   s_CurrentId++;

        private HanaConnection          _conn;
        private HanaInternalConnection  _internalConn;
        private HanaIsolationLevel      _il;
        /// <summary>
        /// Stays true from construction until Fini or the finalizer clears it. Dispose sends its
        /// rollback only while it is true.
        /// </summary>
        private bool                    _isValid;

        /// <summary>
        /// _conn stays null until SetConnection is called. Connection, DbConnection and the
        /// ROLLBACK in Dispose all read it.
        /// </summary>
        internal HanaTransaction(HanaInternalConnection internalConn, HanaIsolationLevel il)
        {
            _internalConn   = internalConn;
            _il             = il;
            _isValid        = true;
        }

        //
        // If the user fail to call Commit/Rollback to complete the transaction,
        // the finalizer will set the transaction to invalid to inhibit the
        // Dispose call from doing the Rollback.
        //
        // This behavior is to be in-line with SqlTransaction.
        //

        ~HanaTransaction()
        {
            _isValid = false;
        }

        private void Fini()
        {
            // Tells the internal connection to clean up before the reference is dropped.
            // SuppressFinalize then keeps the finalizer from running on a finished object.
            _internalConn.CleanUpTransaction();
            _internalConn = null;
            _conn         = null;
            _isValid      = false;
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // A second Dispose, or a Dispose after Commit or Rollback, does nothing because Fini
            // has already cleared both fields.
            if (_isValid && _internalConn != null)
            {
                try
                {
                    if (disposing)
                    {
                        // The rollback runs as a SQL statement through the public connection, not
                        // as a native call, and auto commit is restored after it. When disposing
                        // is false, nothing is sent and only Fini runs.
                        HanaCommand cmd = new HanaCommand("ROLLBACK", Connection, this);
                        using (cmd)
                            cmd.ExecuteNonQuery();

                        _internalConn.SetAutoCommit(true);
                    }
                }
                finally
                {
                    // Runs even when the ROLLBACK fails, so the transaction is detached and
                    // invalid before the exception leaves Dispose.
                    Fini();
                }
            }
        }

        internal void SetConnection(HanaConnection conn)
        {
            _conn = conn;
        }

        protected override DbConnection DbConnection
        {
            get
            {
                HanaTrace.PropertyCall("<HanaTransaction.get_DbConnection|API>", _objectId);
                return _conn;
            }
        }

        public HanaConnection Connection
        {
            get
            {
                HanaTrace.PropertyCall("<HanaTransaction.get_Connection|API>", _objectId);
                return _conn;
            }
        }

        public override IsolationLevel IsolationLevel
        {
            get
            {
                HanaTrace.PropertyCall("<HanaTransaction.get_IsolationLevel|API>", _objectId);
                return ConvertToIsolationLevel(_il);
            }
        }

        public HanaIsolationLevel HanaIsolationLevel
        {
            get
            {
                HanaTrace.PropertyCall("<HanaTransaction.get_HanaIsolationLevel|API>", _objectId);
                return _il;
            }
        }

        internal bool IsValid
        {
            get
            {
                HanaTrace.PropertyCall("<HanaTransaction.get_IsValid|API>", _objectId);
                return _isValid;
            }
        }

        private void CheckConnection()
        {
            if (_internalConn == null)
            {
                Exception ex = new InvalidOperationException(HanaRes.GetString(10999));
                HanaTrace.Exception(ex);
                throw ex;
            }
        }

        public override void Commit()
        {
            try
            {
                // Entering the trace scope inside try lets the finally close it even when
                // CheckConnection or the commit throws.
                HanaTrace.FunctionScopeEnter("<HanaTransaction.Commit|API>", _objectId);

                CheckConnection();

                int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Commit(_internalConn.ConnectionId)
                                           : PInvokeMethods32.HanaConnection_Commit(_internalConn.ConnectionId);

                // A failing commit throws here, before auto commit is restored and before Fini.
                // The transaction then stays valid and attached and can still be rolled back or
                // disposed.
                HanaException.CheckException(ret);

                _internalConn.SetAutoCommit(true);

                Fini();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        public override void Rollback()
        {
            try
            {
                HanaTrace.FunctionScopeEnter("<HanaTransaction.Rollback|API>", _objectId);

                CheckConnection();

                int ret = IntPtr.Size == 8 ? PInvokeMethods64.HanaConnection_Rollback(_internalConn.ConnectionId)
                                           : PInvokeMethods32.HanaConnection_Rollback(_internalConn.ConnectionId);

                HanaException.CheckException(ret);

                // Same order as Commit: auto commit is restored and Fini runs only after a
                // successful native rollback.
                _internalConn.SetAutoCommit(true);

                Fini();
            }
            finally
            {
                HanaTrace.FunctionScopeLeave();
            }
        }

        internal static HanaIsolationLevel ConvertToHanaIsolationLevel(IsolationLevel isoLevel)
        {
            // Values not matched below, such as Chaos, Snapshot or an undefined number, fall back
            // to the default. Rejecting Chaos and Snapshot is left to CheckIsolationLevel.
            HanaIsolationLevel lvl = DefaultIsolationLevel;

            if (isoLevel == IsolationLevel.ReadCommitted)
            {
                lvl = HanaIsolationLevel.ReadCommitted;
            }
            else if (isoLevel == IsolationLevel.ReadUncommitted)
            {
                lvl = HanaIsolationLevel.ReadUncommitted;
            }
            else if (isoLevel == IsolationLevel.RepeatableRead)
            {
                lvl = HanaIsolationLevel.RepeatableRead;
            }
            else if (isoLevel == IsolationLevel.Serializable)
            {
                lvl = HanaIsolationLevel.Serializable;
            }
            else if (isoLevel == IsolationLevel.Unspecified)
            {
                lvl = DefaultIsolationLevel;
            }

            return lvl;
        }

        internal static IsolationLevel ConvertToIsolationLevel(HanaIsolationLevel isoLevel)
        {
            // Unlike the forward mapping, this direction has no fallback. Any value other than the
            // four listed throws.
            if (isoLevel == HanaIsolationLevel.ReadCommitted)
            {
                return IsolationLevel.ReadCommitted;
            }
            else if (isoLevel == HanaIsolationLevel.ReadUncommitted)
            {
                return IsolationLevel.ReadUncommitted;
            }
            else if (isoLevel == HanaIsolationLevel.RepeatableRead)
            {
                return IsolationLevel.RepeatableRead;
            }
            else if (isoLevel == HanaIsolationLevel.Serializable)
            {
                return IsolationLevel.Serializable;
            }
            else
            {
                throw InvalidIsolationLevel();
            }
        }

        internal static Exception InvalidIsolationLevel()
        {
            // Returns the exception instead of throwing it, so callers write "throw
            // InvalidIsolationLevel()". The exception is traced once, when it is created.
            Exception ex = new ArgumentException(HanaRes.GetString(17016), "isolationLevel");
            HanaTrace.Exception(ex);
            return ex;
        }

        internal static void CheckIsolationLevel(IsolationLevel isoLevel)
        {
            if (isoLevel == IsolationLevel.Chaos || isoLevel == IsolationLevel.Snapshot)
            {
                throw InvalidIsolationLevel();
            }
        }

        internal static HanaIsolationLevel DefaultIsolationLevel
        {
            get
            {
                return HanaIsolationLevel.ReadCommitted;
            }
        }
    }
}
