/*
 * Represents a local transaction on one native connection, which Commit, Rollback or Dispose ends.
 * Commit and Rollback call the native connection directly, switch the internal connection back to
 * auto-commit and release the transaction through Fini. Dispose instead issues a ROLLBACK
 * statement through a HanaCommand on the HanaConnection attached by SetConnection. After Fini the
 * internal connection reference is null, so a second Commit or Rollback fails in CheckConnection.
 * Static helpers map between ADO.NET isolation levels and HanaIsolationLevel, with ReadCommitted
 * as the default.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Sap.Data.Hana
{
  public sealed class HanaTransaction : DbTransaction
  {
    private HanaConnection _conn;
    private HanaInternalConnection _internalConn;
    private HanaIsolationLevel _il;
    /// <summary>
    /// False once Fini has ended the transaction or the object has been finalized; Dispose does
    /// nothing while it is false.
    /// </summary>
    private bool _isValid;

    private static int s_CurrentId = 0;
    /// <summary>
    /// Per-instance number written into trace and log lines to tell transactions apart; it is taken
    /// from a static counter at construction.
    /// </summary>
    private int _objectId = s_CurrentId++;

    #region Public Methods, Properties

    /// <summary>
    /// The HanaConnection is attached later through SetConnection; until then Connection returns
    /// null.
    /// </summary>
    internal HanaTransaction(HanaInternalConnection internalConn, HanaIsolationLevel il)
    {
      _internalConn = internalConn;
      _il = il;
      _isValid = true;
    }

    /// <summary>
    /// Only marks the object invalid; the finalizer makes no native call.
    /// </summary>
    ~HanaTransaction()
    {
      _isValid = false;
    }

    /// <summary>
    /// Clean up the resource it is holding.
    /// </summary>
    private void Fini()
    {
      // Releases the transaction from the internal connection before dropping the references.
      // SuppressFinalize follows because nothing is left for the finalizer to do.
      _internalConn.CleanUpTransaction();
      _internalConn = null;
      _conn = null;
      _isValid = false;
      GC.SuppressFinalize(this);
    }

    protected override void Dispose(bool disposing)
    {
      if (this._isValid && _internalConn != null)
      {
        try
        {
          // The ROLLBACK and the return to auto-commit run only on an explicit Dispose; Fini runs
          // on every path, even if the rollback throws.
          if (disposing)
          {
            using (HanaCommand rollBack = new HanaCommand("ROLLBACK", this.Connection, this))
              rollBack.ExecuteNonQuery();

            _internalConn.SetAutoCommit(true);
          }
        }
        finally
        {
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

    // public property that returns requested isolation lvl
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
      if (null == _internalConn)
      {
        Exception e = new InvalidOperationException(HanaRes.GetString(10999));
        HanaTrace.Exception(e);
        throw e;
      }
    }

    public override void Commit()
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaTransaction.Commit|API>", _objectId);
        CheckConnection();
        int commitStatus = (IntPtr.Size == 8) ?
                             PInvokeMethods64.HanaConnection_Commit(this._internalConn.ConnectionId) :
                             PInvokeMethods32.HanaConnection_Commit(this._internalConn.ConnectionId);
        HanaException.CheckException(commitStatus);
        // Reached only if the native commit succeeded; a failed commit throws before Fini, so the
        // internal connection is kept and Rollback can still be called.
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
        int rollbackStatus = (IntPtr.Size == 8) ?
                             PInvokeMethods64.HanaConnection_Rollback(this._internalConn.ConnectionId) :
                             PInvokeMethods32.HanaConnection_Rollback(this._internalConn.ConnectionId);
        HanaException.CheckException(rollbackStatus);
        _internalConn.SetAutoCommit(true);
        Fini();
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }
    #endregion


    #region Internal Methods, Properties

    internal static HanaIsolationLevel ConvertToHanaIsolationLevel(IsolationLevel isoLevel)
    {
      // Values not listed below, such as Chaos or Snapshot, keep the ReadCommitted default;
      // CheckIsolationLevel is where they are rejected.
      HanaIsolationLevel hdbilev = DefaultIsolationLevel;

      if (isoLevel == IsolationLevel.ReadCommitted)
        hdbilev = HanaIsolationLevel.ReadCommitted;
      else if (isoLevel == IsolationLevel.ReadUncommitted)
        hdbilev = HanaIsolationLevel.ReadUncommitted;
      else if (isoLevel == IsolationLevel.RepeatableRead)
        hdbilev = HanaIsolationLevel.RepeatableRead;
      else if (isoLevel == IsolationLevel.Serializable)
        hdbilev = HanaIsolationLevel.Serializable;
      else if (isoLevel == IsolationLevel.Unspecified)
        hdbilev = DefaultIsolationLevel;

      return hdbilev;
    }

    internal static IsolationLevel ConvertToIsolationLevel(HanaIsolationLevel isoLevel)
    {
      if (isoLevel == HanaIsolationLevel.ReadCommitted)
        return IsolationLevel.ReadCommitted;

      if (isoLevel == HanaIsolationLevel.ReadUncommitted)
        return IsolationLevel.ReadUncommitted;

      if (isoLevel == HanaIsolationLevel.RepeatableRead)
        return IsolationLevel.RepeatableRead;

      if (isoLevel == HanaIsolationLevel.Serializable)
        return IsolationLevel.Serializable;

      // Any other HanaIsolationLevel value throws the ArgumentException built by
      // InvalidIsolationLevel.
      throw InvalidIsolationLevel();
    }

    // When adding a new isolation level need to update this method also
    internal static Exception InvalidIsolationLevel()
    {
      // Traced before being returned, so callers throw it without tracing it again.
      Exception ex = new ArgumentException(HanaRes.GetString(17016), "isolationLevel");
      HanaTrace.Exception(ex);
      return ex;
    }

    internal static void CheckIsolationLevel(IsolationLevel isoLevel)
    {
      // don't support chaos or snapshot isolation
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
    #endregion
  }
}
