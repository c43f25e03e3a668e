using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using Sap.Data.Hana.Support.Diagnostics;
using Sap.Data.Hana.Resources;

namespace Sap.Data.Hana
{
  /// <summary>
  /// Class HanaDataAdapter provide a way to fill up the data from HANA database to
  /// HanaDataSet, or update data from HanaDataSet to database.
  /// </summary>
  [DesignerCategory("Code")]
  public sealed class HanaDataAdapter : DbDataAdapter, ICloneable
  {
    #region CommandRowPair
    private struct CommandRowPair
    {
      public IDbCommand Cmd;
      public DataRow Row;

      public CommandRowPair(IDbCommand cmd, DataRow row)
      {
        Cmd = cmd;
        Row = row;
      }
    }
    private List<CommandRowPair> _batchInsertCommands = new List<CommandRowPair>();
    #endregion

    #region Members

    /// <summary>
    /// The HanaCommandBuilder object
    /// </summary>
    private HanaCommandBuilder _cmdBuilder;

    private int _batchSize;
    private int _currentBatchCommand;
    private HanaCommand _batchCommand;

    private const string DefaultSourceTableName = "Table";

    private string _methodName;
    /// <summary>
    /// Ids increase across instances for tracing. The increment is not synchronized between
    /// threads.
    /// </summary>
    private int _objectId = s_CurrentId++;
    private static int s_CurrentId;
    private bool _disposed;

    /// <summary>
    /// Occurs after a row has been sent to the database.
    /// </summary>
    public event HanaRowUpdatedEventHandler RowUpdated;

    /// <summary>
    /// Occurs before a row is sent to the database.
    /// </summary>
    public event HanaRowUpdatingEventHandler RowUpdating;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the HanaDataAdapter class.
    /// </summary>
    /// <overloads>
    /// This class constructor can be used for following purpose:\
    /// 1.Without parameter, to construct a null object with SelectCommand property set to null.\
    /// 2.With SelectCommand specified by a HanaCommand object.\
    /// 3.With SelectCommand and HanaConnection objects provided by the developer.\
    /// 4.With the SelectCommand object created from the parameters provided by the developer, 
    ///   include the SQL string from SelectCommandText, and HanaConnection object create from SelectConnectionString.  
    /// </overloads>
    public HanaDataAdapter()
      : base()
    {
      Init();
    }

    /// <summary>
    /// Initializes a new instance of the HanaDataAdapter class.
    /// </summary>
    /// <param name="selectCommand">
    /// HanaCommand object represent the Select SQL string and HanaConnection information.
    /// </param>
    public HanaDataAdapter(HanaCommand selectCommand)
      : base()
    {
      Init();
      SelectCommand = selectCommand;
    }

    /// <summary> 
    /// Initializes a new instance of the HanaDataAdapter class.
    /// </summary>
    /// <param name="selectCommandText">
    /// A string holding the Select SQL script. 
    /// </param>
    /// <param name="selectConnection">
    /// HanaConnection object.
    /// </param>
    public HanaDataAdapter(string selectCommandText, HanaConnection selectConnection)
      : base()
    {
      Init();
      SelectCommand = new HanaCommand(selectCommandText);
      SelectCommand.Connection = selectConnection;
    }

    /// <summary>
    /// Initializes a new instance of the HanaDataAdapter class.
    /// </summary>
    /// <param name="selectCommandText">
    /// A string holding the Select SQL script. 
    /// </param>
    /// <param name="selectConnectionString">
    /// A string holding the connection string.
    /// </param>
    public HanaDataAdapter(string selectCommandText, string selectConnectionString)
      : base()
    {
      Init();
      SelectCommand = new HanaCommand(selectCommandText);
      SelectCommand.Connection = new HanaConnection(selectConnectionString);
    }

    /// <summary>
    /// Initializes a new instance of the HanaDataAdapter class.
    /// </summary>
    /// <param name="other">HanaDataAdapter object.
    /// </param>
    private HanaDataAdapter (HanaDataAdapter other) : base(other)
    {
      // The copy starts with a batch size of 1, so batching is not carried over to the clone.
      _batchSize = 1;
    }
    #endregion

    #region Lifetime and events

    /// <summary>
    /// Creates a copy of this HanaDataAdapter.
    /// </summary>
    object ICloneable.Clone()
    {
      return new HanaDataAdapter(this);
    }

    /// <summary>
    /// Releases the resources used by this HanaDataAdapter.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.Dispose|API>", _objectId,
                                     new string[] { "disposing" });
        if (!_disposed)
        {
          try
          {
            if (disposing)
            {
              // Disposing resets the builder reference and the batch size. It does not touch the
              // command objects.
              Init();
            }
            // This flag makes repeated Dispose calls skip the reset. base.Dispose still runs once,
            // in the finally block.
            _disposed = true;
          }
          finally
          {
            base.Dispose(disposing);
          }
        }
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Raises the RowUpdated event.
    /// </summary>
    protected override void OnRowUpdated(RowUpdatedEventArgs value)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.OnRowUpdated|API>", _objectId,
                                     new string[] { "value" });
        base.OnRowUpdated(value);
        if (RowUpdated != null)
        {
          // The cast expects this adapter's own event argument types, which come from the two
          // Create methods below.
          RowUpdated(this, (HanaRowUpdatedEventArgs)value);
        }
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Raises the RowUpdating event.
    /// </summary>
    protected override void OnRowUpdating(RowUpdatingEventArgs value)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.OnRowUpdating|API>", _objectId,
                                     new string[] { "value" });
        base.OnRowUpdating(value);
        if (RowUpdating != null)
        {
          RowUpdating(this, (HanaRowUpdatingEventArgs)value);
        }
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Resets the adapter state to its defaults.
    /// </summary>
    private void Init()
    {
      _cmdBuilder = null;
      _batchSize = 1;
      _methodName = null;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The HanaCommandBuilder object.
    /// </summary>
    internal HanaCommandBuilder CommandBuilder
    {
      get
      {
        return _cmdBuilder;
      }
      set
      {
        _cmdBuilder = value;
      }
    }

    /// <summary>
    /// The UpdateBatchSize property.
    /// </summary>
    public override int UpdateBatchSize
    {
      get
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.get_UpdateBatchSize|API>", _objectId);
        return _batchSize;
      }
      set
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.set_UpdateBatchSize|API>", _objectId);
        // Values from 1 to 100 are kept as given. Zero, negatives and anything above 100 all
        // become 100, so asking for 0 ("unlimited") gives batches of 100.
        int MAX_BATCHSIZE = 100;
        _batchSize = (value <= MAX_BATCHSIZE && value > 0) ? value : MAX_BATCHSIZE;
      }
    }

    /// <summary>
    /// The mapping between a source table and databse tables.
    /// </summary>
    public new DataTableMappingCollection TableMappings
    {
      get
      {
        return base.TableMappings;
      }
    }

    /// <summary>
    /// The HanaCommand used in delete the rows of the datasource table.
    /// </summary>
    public new HanaCommand DeleteCommand
    {
      get
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.get_DeleteCommand|API>", _objectId);
        return (HanaCommand)base.DeleteCommand;
      }

      set
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.set_DeleteCommand|API>", _objectId);
        base.DeleteCommand = value;
      }
    }

    /// <summary>
    /// The HanaCommand used in insert rows to the datasource table.
    /// </summary>
    public new HanaCommand InsertCommand
    {
      get
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.get_InsertCommand|API>", _objectId);
        return (HanaCommand)base.InsertCommand;
      }

      set
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.set_InsertCommand|API>", _objectId);
        base.InsertCommand = value;
      }
    }

    /// <summary>
    /// The HanaCommand used in select rows in the datasource table.
    /// </summary>
    public new HanaCommand SelectCommand
    {
      get
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.get_SelectCommand|API>", _objectId);
        return (HanaCommand)base.SelectCommand;
      }

      set
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.set_SelectCommand|API>", _objectId);
        base.SelectCommand = value;
      }
    }

    /// <summary>
    /// The HanaCommand used in update rows to the datasource table.
    /// </summary>
    public new HanaCommand UpdateCommand
    {
      get
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.get_UpdateCommand|API>", _objectId);
        return (HanaCommand)base.UpdateCommand;
      }

      set
      {
        HanaTrace.PropertyCall("<HanaDataAdapter.set_UpdateCommand|API>", _objectId);
        base.UpdateCommand = value;
      }
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// This method adds a HanaCommand and the associated row containing parameters to the batch.
    /// </summary>
    private void AddToBatch(HanaCommand cmd, DataRow row)
    {
      // A batched insert cannot copy results back per row from a combined execution, so only
      // commands with UpdateRowSource.None may be queued.
      if (cmd.UpdatedRowSource != UpdateRowSource.None)
      {
        HanaException exc = new HanaException(HanaRes.GetString(14970));
        HanaTrace.Exception(exc);
        throw exc;
      }

      // create the batchcommand if necessary
      if (_batchCommand == null)
      {
        // The first queued command becomes the template for the shared batch command. Commands
        // queued later are assumed to carry the same text.
        _batchCommand = new HanaCommand(cmd);
      }

      // Each row keeps its own copy of the command, so the parameter values copied from this row
      // survive when the same command object is filled for the next row.
      CommandRowPair pair = new CommandRowPair(new HanaCommand(cmd, true), row);
      _batchInsertCommands.Add(pair);
    }

    /// <summary>
    /// This method performs any cleanups necessary to terminate a batch.
    /// </summary>
    protected override void ClearBatch()
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.ClearBatch|API>", _objectId);
        _batchInsertCommands.Clear();
        _currentBatchCommand = 0;
        _batchCommand = null;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method executes the current bach and updates the .
    /// </summary>
    private int ExecuteBatch(Hashtable srcColMapToDataCol, out DataRow lastRow)
    {
      int retVal = 0;
      lastRow = null;

      // The guard also accepts a command builder. The batch itself runs from the commands that
      // were already queued.
      if ((InsertCommand != null || _cmdBuilder != null) && _batchInsertCommands.Count > 0)
      {
        retVal += ExecuteBatch(srcColMapToDataCol, _batchInsertCommands, out lastRow);
      }

      return retVal;
    }

    private void CheckBatchCommand(HanaCommand cmd)
    {
      Debug.Assert(cmd.CommandText != null);

      // Leading whitespace is ignored and the keyword match ignores case, but a trailing space is
      // required, so "INSERT\n" is rejected.
      if (!cmd.CommandText.Trim().StartsWith("INSERT ", StringComparison.OrdinalIgnoreCase))
      {
        HanaException exc = new HanaException(HanaRes.GetString(14971));
        HanaTrace.Exception(exc);
        throw exc;
      }
    }

    private int ExecuteBatch(Hashtable srcColMapToDataCol, List<CommandRowPair> batchCommands, out DataRow lastRow)
    {
      int len = 0;
      int recAffected;

      // The shared batch command is cloned from the first queued insert, so only its text is
      // checked. A command that does not begin with "INSERT " fails here before anything is sent.
      CheckBatchCommand(_batchCommand);
      // Parameters left from the previous slice are removed first, so each execution carries only
      // the parameters of the current slice.
      _batchCommand.Parameters.Clear();

      // Every parameter from every queued insert is renamed to a running ordinal and appended to
      // the one shared batch command. With a batch size of 3 and an insert that has 2 parameters
      // each, the names run "0" to "5". The batch command's text is then executed once with all of
      // them.
      for (int i = 0; (i < UpdateBatchSize || UpdateBatchSize == 0) && (i + _currentBatchCommand) < batchCommands.Count; i++)
      {
        CommandRowPair commandRowPair = batchCommands[i + _currentBatchCommand];
        for (int j = 0; j < commandRowPair.Cmd.Parameters.Count; j++)
        {
          var param = commandRowPair.Cmd.Parameters[j] as DbParameter;

          // Renaming changes the parameter object taken from the per-row command, so after this
          // call that command's parameter names no longer match their original ones.
          param.ParameterName = len.ToString();
          _batchCommand.Parameters.Add(param);
          len++;
        }
      }

      _batchCommand.Prepare();
      recAffected = _batchCommand.ExecuteNonQuery();

      // This walks the same slice as the loop above, because _currentBatchCommand is only advanced
      // after both loops.
      for (int i = 0; (i < UpdateBatchSize || UpdateBatchSize == 0) && (i + _currentBatchCommand) < batchCommands.Count; i++)
      {
        CommandRowPair commandRowPair = batchCommands[i + _currentBatchCommand];

        if (commandRowPair.Cmd.UpdatedRowSource == UpdateRowSource.OutputParameters)
        {
          // Get output
          CopyOutputParmsToDataRow((HanaCommand)commandRowPair.Cmd, commandRowPair.Row, srcColMapToDataCol);
        }
      }

      // The cursor moves one slice forward. With 7 queued inserts and a batch size of 3, it goes
      // 0, 3, 6 and then 9, which is clamped to 7, so the final slice holds a single row.
      _currentBatchCommand = _currentBatchCommand + UpdateBatchSize;
      // UpdateBatchSize is never 0 through its setter, but a zero is still treated as "everything
      // left", which consumes the whole remaining list in one pass.
      if (_currentBatchCommand > batchCommands.Count || UpdateBatchSize == 0)
      {
        _currentBatchCommand = batchCommands.Count;
      }

      // The row reported for the slice is the last row it covered, and that is the row passed to
      // RowUpdated for the whole batch.
      lastRow = batchCommands[_currentBatchCommand - 1].Row;

      return recAffected;
    }

    /// <summary>
    /// This method performs any initializations necessary to perform an update.
    /// </summary>
    protected override void InitializeBatching()
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.InitializeBatching|API>", _objectId);
        ClearBatch();
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method performs any cleanups necessary to terminate a batch.
    /// </summary>
    protected override void TerminateBatching()
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.TerminateBatching|API>", _objectId);
        ClearBatch();
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method checks whether the DataSet is null, if it null,
    /// an ArgumentNullException will be thrown.
    /// </summary>
    private void CheckDataSet(DataSet dataSet, string parmName)
    {
      if (dataSet == null)
      {
        ArgumentNullException exc = new ArgumentNullException(parmName);
        HanaTrace.Exception(exc);
        throw exc;
      }
    }

    /// <summary>
    /// This method checks whether the DataTable is null, if it null,
    /// an ArgumentNullException will be thrown.
    /// </summary>
    private void CheckDataTable(DataTable dataTable, string parmName)
    {
      if (dataTable == null)
      {
        ArgumentNullException exc = new ArgumentNullException(parmName);
        HanaTrace.Exception(exc);
        throw exc;
      }
    }

    /// <summary>
    /// This method checks if the source table name is either null or an empty string.
    /// In this case an ArgumentException exception will be thrown
    /// </summary>
    private void CheckSourceTableName(string srcTable, string parmName)
    {
      if (( null == srcTable) || (srcTable.Length < 1))
      {
        ArgumentException exc = new ArgumentException(HanaRes.GetString(11018, _methodName), parmName);
        HanaTrace.Exception(exc);
        throw exc;
      }
    }

    /// <summary>
    /// This method checks whether the Command is null, if it null, different exceptions will be thrown.
    /// If the Command's Connection is a null reference, an InvalidOperationException will be thrown.
    /// </summary>
    private void CheckCommand(HanaCommand cmd, string cmdName, StatementType stmtType)
    {
      if (cmd == null)
      {
        if (stmtType == StatementType.Select)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(10987, cmdName, _methodName));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else if (stmtType == StatementType.Insert)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11027));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else if (stmtType == StatementType.Delete)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11029));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else if (stmtType == StatementType.Update)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11028));
          HanaTrace.Exception(exc);
          throw exc;
        }
      }

      // HanaDataAdapter requires Command.Connection property to be non null
      if (cmd.Connection == null)
      {
        InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(10987, cmdName + ".Connection", _methodName));
        HanaTrace.Exception(exc);
        throw exc;
      }
    }

    /// <summary>
    /// This method gets the DataTable to use.
    /// </summary>
    /// <param name="dataSet">DataSet object</param>
    /// <param name="srcTableName">Source table name</param>
    /// <param name="dataTable">DataTable to return</param>
    /// <param name="tm">Data Table mapping</param>
    /// <param name="newTable">indicate whether it is a new table</param>
    private void FindDataTable(DataSet dataSet, string srcTableName, out DataTable dataTable, out DataTableMapping tm, out bool newTable)
    {
      Debug.Assert(dataSet != null);
      Debug.Assert(null != srcTableName);

      string dstTableName = null;
      tm = null;
      dataTable = null;
      newTable = false;

      // Do table mapping if needed.
      if (TableMappings.Contains(srcTableName))
      {
        tm = TableMappings[srcTableName];
        dstTableName = TableMappings[srcTableName].DataSetTable;
      }
      else
      {
        // Passthrough uses the source name. Ignore leaves the table null, and the caller then
        // skips the result.
        if (MissingMappingAction.Error == MissingMappingAction)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11023, srcTableName));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else
        {
          if (MissingMappingAction.Ignore == MissingMappingAction)
          {
            return;
          }
          else if (MissingMappingAction.Passthrough == MissingMappingAction)
          {
            dstTableName = srcTableName;
          }
        }
      }

      // Table names in the data set are looked up under the rules of DataTableCollection.
      if (dataSet.Tables.Contains(dstTableName))
      {
        dataTable = dataSet.Tables[dstTableName];
      }
      else
      {
        if (MissingSchemaAction.Add == MissingSchemaAction ||
            MissingSchemaAction.AddWithKey == MissingSchemaAction)
        {
          // Create a new table
          dataTable = new DataTable(dstTableName);
          newTable = true;
        }
        else if (MissingSchemaAction.Error == MissingSchemaAction)
        {
          InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11021, dstTableName,
                                                           srcTableName));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else if (MissingSchemaAction.Ignore == MissingSchemaAction)
        {
          return;
        }
      }
    }

    /// <summary>
    /// This method gets the DataColumn to use in the dataTable.
    /// </summary>
    /// <param name="dataTable">DataTable object</param>
    /// <param name="srcColName">Source column name</param>
    /// <param name="tm">Data table mapping</param>
    /// <param name="dataType">DataColumn Type</param>
    /// <param name="dataCol">DataColumn object to return</param>
    /// <param name="newCol">indicate whether it is a new column</param>
    private void FindDataColumn(DataTable dataTable, string srcColName, DataTableMapping tm, Type dataType, out DataColumn dataCol, out bool newCol)
    {
      Debug.Assert(dataTable != null);
      Debug.Assert(null != srcColName);

      dataCol = null;
      newCol = false;

      // Do column mapping if needed.
      if (tm == null || !(tm.ColumnMappings.Contains(srcColName)))
      {
        if (MissingMappingAction.Error == MissingMappingAction)
        {
          InvalidOperationException exc = new InvalidOperationException(
                HanaRes.GetString(11025, srcColName));
          HanaTrace.Exception(exc);
          throw exc;
        }
        else
        {
          if (MissingMappingAction.Ignore == MissingMappingAction)
          {
            return;
          }
          else if (MissingMappingAction.Passthrough == MissingMappingAction)
          {
            // In Passthrough mode an existing column is matched without regard to case.
            int colIdx = FindColumn(dataTable.Columns, srcColName);

            if (colIdx >= 0)
            {
              dataCol = dataTable.Columns[colIdx];
            }
            else
            {
              if (MissingSchemaAction.Add == MissingSchemaAction ||
                  MissingSchemaAction.AddWithKey == MissingSchemaAction)
              {
                dataCol = dataTable.Columns.Add(srcColName, dataType);
                newCol = true;
              }
              else if (MissingSchemaAction.Error == MissingSchemaAction)
              {
                InvalidOperationException exc = new InvalidOperationException(
                    HanaRes.GetString(11022, srcColName, dataTable.TableName, srcColName));
                HanaTrace.Exception(exc);
                throw exc;
              }
              else if (MissingSchemaAction.Ignore == MissingSchemaAction)
              {
                return;
              }
            }
          }
        }
      }
      else
      {
        string dstColName = tm.ColumnMappings[srcColName].DataSetColumn;
        if (dataTable.Columns.Contains(dstColName))
        {
          dataCol = dataTable.Columns[dstColName];
        }
        else
        {
          if (MissingSchemaAction.Add == MissingSchemaAction ||
              MissingSchemaAction.AddWithKey == MissingSchemaAction)
          {
            dataCol = dataTable.Columns.Add(dstColName, dataType);
            newCol = true;
          }
          else if (MissingSchemaAction.Error == MissingSchemaAction)
          {
            InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(
                11022, dstColName, dataTable.TableName, srcColName));
            HanaTrace.Exception(exc);
            throw exc;
          }
          else if (MissingSchemaAction.Ignore == MissingSchemaAction)
          {
            // Nothing need to be done
            return;
          }
        }
      }
    }

#endregion
    #region IColumnMapping

    bool _canceled;
    internal void CancelFill()
    {
      _canceled = true;
    }

    #endregion

    #region Fill

    /// <summary>
    /// This method is an overridden method. This will gather schema information
    /// from the IDataReader(selectCommand.ExecuteReader(SchemaOnly)) and adds it to
    /// the supplied DataSet specified by the given DataTable name.
    /// </summary>
    /// <param name="dataSet">DataSet  contains the
    /// schema. DataSet is populated with a new DataTable,
    /// or matches to an existing DataTable.
    /// </param>
    /// <param name="startRecord">Number of rows to skip before filling: starting Record.</param>
    /// <param name="maxRecords">Max number of rows to record.</param>
    /// <param name="srcTable">Source Table name.</param>
    /// <param name="command">Abstract IDbCommand issued by the user.
    /// IDbCommand must be assignable to HanaCommand.</param>
    /// <param name="behavior">The CommandBehavior.</param>
    /// <returns>Number of rows correctly added to the DataTable or updated.</returns>
    protected override int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable,
                                  IDbCommand command, CommandBehavior behavior)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.Fill|API>", _objectId,
                                     new string[] { "dataSet", "startRecord", "maxRecords", "srcTable", "command", "behavior" });
        HanaCommand cmd = (HanaCommand)command;
        _methodName = "Fill";

        //Check whether the input is valid
        CheckDataSet(dataSet, "dataSet");
        if (startRecord < 0)
        {
          ArgumentException exc = new ArgumentException(HanaRes.GetString(11019, startRecord.ToString()), "startRecord");
          HanaTrace.Exception(exc);
          throw exc;
        }
        if (maxRecords < 0)
        {
          ArgumentException exc = new ArgumentException(HanaRes.GetString(11020, maxRecords.ToString()), "maxRecords");
          HanaTrace.Exception(exc);
          throw exc;
        }
        CheckSourceTableName(srcTable, "srcTable");
        CheckCommand(cmd, "SelectCommand", StatementType.Select);

        int rowsCount = 0;
        int tableCount = 0;
        bool hasDataSchema = false;
        DataTable dataTable = null;
        HanaDataReader dataReader;
        Exception exception = null;
        bool closeConnection;

        // Open connection and create a HanaDataReader
        dataReader = OpenDataReader(false, out closeConnection);

        // A reader that is missing or fake means the select failed to open. The connection this
        // method opened is already closed by this point.
        if (!EnsureDataReader(dataReader, cmd, closeConnection))
        {
          return 0;
        }

        _canceled = false;
        // The command holds a back-reference to the adapter while reading. It is cleared after the
        // loop.
        cmd.DataAdapter = this;

        // At least one of data tables in HanaDataReader has data to process
        do 
        {
          try
          {
            string srcTableName = GetSourceTableName(srcTable, tableCount);
            DataTableMapping tableMapping;
            FindDataTable(dataSet, srcTableName, out dataTable, out tableMapping, out hasDataSchema);

            if (dataTable != null)
            {  
              // Filling up the DataTable from HanaDataReader
              rowsCount += _Fill(dataTable, startRecord, maxRecords, dataReader, tableMapping);
              if (_canceled)
                break;

              // A table created during fill is attached to the data set only if it got at least
              // one column.
              if (hasDataSchema && dataTable.Columns.Count > 0)
              {
                // Filled this dataTable with schema by MissingSchemaAction.Add.
                // Because the table is new, we need to add this dataTable to
                // the table collection on DataSet                  
                dataSet.Tables.Add(dataTable);
              }
            }
          }
          catch (Exception e) 
          {
            exception = e;
            break;
          }

          // prepare for next table
          ++tableCount;
        }
        while (dataReader.NextResult());

        // close the data reader
        dataReader.Close();

        if (closeConnection)
        {
          cmd.Connection.Close();
        }

        // Throw the exception if any 
        cmd.DataAdapter = null;
        if (exception != null)
        {
          HanaTrace.Exception(exception);
          throw exception;
        }

        return rowsCount;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method is an overridden method. This will gather schema information
    /// from the IDataReader(selectCommand.ExecuteReader(SchemaOnly)) and adds it to
    /// the supplied DataSet specified by the given DataTable name.
    /// </summary>
    /// <param name="dataTables">The DataTable list that contains the
    /// schema. The DataTable is populated with a new DataTable,
    /// or matches to an existing DataTable.
    /// </param>
    /// <param name="startRecord">Number of rows to skip before filling: starting Record.</param>
    /// <param name="maxRecords">Max number of rows to record.</param>
    /// <param name="command">An IDbCommand used to retrieve rows from selectCommand.ExecuteReader(SchemaOnly).</param>
    /// <param name="behavior">The CommandBehavior.</param>
    /// <returns>Number of rows correctly added to the DataTable or updated.</returns>
    protected override int Fill(DataTable[] dataTables, int startRecord, int maxRecords,
                                IDbCommand command, CommandBehavior behavior)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.Fill|API>", _objectId,
                                     new string[] { "dataTables", "startRecord", "maxRecords", "command", "behavior" });
        _methodName = "Fill";
        HanaCommand cmd = (HanaCommand)command;

        //Check whether the input is valid
        CheckDataTable(dataTables[0], "dataTable");
        CheckCommand(cmd, "SelectCommand", StatementType.Select);

        int rowsCount = 0;
        int tableCount = 0;

        // Open connection and create a HanaDataReader
        bool closeConnection;
        HanaDataReader dataReader = OpenDataReader(false, out closeConnection, cmd);
        if (!EnsureDataReader(dataReader, cmd, closeConnection))
        {
          return 0;
        }

        try
        {
          _canceled = false;
          cmd.DataAdapter = this;

          do
          {
            // Extra results beyond the supplied tables are skipped. Because tableCount no longer
            // changes, every later result also hits this check until the reader ends.
            if (tableCount == dataTables.Length)
            {
              continue;
            }

            DataTable dataTable = dataTables[tableCount];
            CheckDataTable(dataTable, "dataTable");
            // get the TableMapping used on this DataTable
            DataTableMapping tableMapping = GetTableMapping(dataTable);
            if (tableMapping == null)
            {
              // if we could not get the tableMapping, then deal with MissingMapping
              if (MissingMappingAction.Error == MissingMappingAction)
              {
                InvalidOperationException exc1 = new InvalidOperationException(HanaRes.GetString(11024, dataTable.TableName));
                HanaTrace.Exception(exc1);
                throw exc1;
              }

              // An ignored mapping skips the table without incrementing tableCount, so the next
              // result is matched against the same table.
              if (MissingMappingAction.Ignore == MissingMappingAction)
                continue;
            }

            // Filling up the DataTable from HanaDataReader
            rowsCount += _Fill(dataTable, startRecord, maxRecords, dataReader, GetTableMapping(dataTable));
            if (_canceled)
              break;

            // prepare for next table
            ++tableCount;
          }
          while (dataReader.NextResult());
        }
        finally
        {
          cmd.DataAdapter = null;
          dataReader.Close();

          if (closeConnection)
          {
            cmd.Connection.Close();
          }
        }

        return rowsCount;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method is an overridden method. This will gather schema information
    /// from the IDataReader(selectCommand.ExecuteReader(SchemaOnly)) and adds it to
    /// the supplied DataSet specified by the given DataTable name.
    /// </summary>
    /// <param name="dataTable">The DataTable that contains the
    /// schema. The DataTable is populated with a new DataTable,
    /// or matches to an existing DataTable.
    /// </param>
    /// <param name="startRecord">Number of rows to skip before filling: starting Record.</param>
    /// <param name="maxRecords">Max number of rows to record.</param>
    /// <param name="dataReader">The IDataReader with data.</param>
    /// <param name="tm">The DataTableMapping.</param>
    /// <returns>Number of rows correctly added to the DataTable or updated.</returns>
    private int _Fill(DataTable dataTable, int startRecord, int maxRecords,
                        HanaDataReader dataReader, DataTableMapping tm)
    {
      Debug.Assert(dataTable != null);
      Debug.Assert(dataReader != null);
      Debug.Assert(startRecord >= 0);
      Debug.Assert(maxRecords >= 0);

      //Declarations
      bool newCol;
      DataTable schemaTable = null;
      ArrayList primaryKey = null;
      ArrayList rowVals = new ArrayList();
      ArrayList readerFieldIndices = new ArrayList();

      bool hasMultipleBaseTables = false;

      int fieldCount = dataReader.FieldCount;
      string[] sourceColumnNames = GetSourceColumnNames (dataReader);
      // A primary key is inferred only when AddWithKey is in effect and the table has no key yet.
      // An existing key is never replaced.
      if ((MissingSchemaAction.AddWithKey == MissingSchemaAction) && 
          (dataTable.PrimaryKey == null || dataTable.PrimaryKey.Length < 1))
      {
        primaryKey = new ArrayList();
      }

      // Create temporary stores ...
      for (int i = 0; i < fieldCount; i++ )
      {
        string fieldName = sourceColumnNames[i];
        DataColumn dataCol;
        FindDataColumn(dataTable, fieldName, tm, dataReader.GetFieldType(i), out dataCol, out newCol);

        if (dataCol != null)
        {
          // These two lists run in parallel. Entry i holds the reader field index and the target
          // column ordinal. Fields whose column was ignored are left out of both.
          readerFieldIndices.Add(i);
          rowVals.Add(dataCol.Ordinal);

          if (MissingSchemaAction.AddWithKey == MissingSchemaAction)
          {
            // Get the schema table from the data reader ...
            if (schemaTable == null)
            {
              schemaTable = dataReader.GetSchemaTable();
              hasMultipleBaseTables = HasMultipleBaseTables(schemaTable);
            }
            SetDataColumnProperties(dataCol, schemaTable, i, newCol, hasMultipleBaseTables);

            // Identify if this is a key column for adding primary key constraint ...
            if ((primaryKey != null) && IsKeyColumn(schemaTable, i))
            {
              primaryKey.Add(dataCol);
            }
          }
        }
      }

      // When every field was ignored by mapping or schema rules, the reader is not consumed for
      // this result.
      if (rowVals.Count < 1)
      {
        // no data needed in in data table
        return 0;
      }

      int index = 0;
      int rowsAdded = 0;
      
      // Process all rows ...
      bool[] shouldConvert = new bool[rowVals.Count];
      // This buffer is sized to the whole table. Columns with no reader field stay null, which
      // LoadDataRow treats as "leave unchanged or use the default".
      object[] rowValues = new object[dataTable.Columns.Count];
      for (int i = 0; i < shouldConvert.Length; i++)
      {
        // Conversion is decided once per column by comparing types, so the read loop does not look
        // up types again for each value.
        if (dataReader.GetFieldType((int)readerFieldIndices[i]) == dataTable.Columns[(int)rowVals[i]].DataType)
        {
          shouldConvert[i] = false;
        }
        else
        {
          shouldConvert[i] = true;
        }
      }

      dataTable.BeginLoadData();
      while (dataReader.Read())
      {
        if (_canceled)
        {
          // A cancelled fill returns without calling EndLoadData, so the table is left in load
          // mode.
          return rowsAdded;
        }

        // Rows before startRecord are read and thrown away. With startRecord 5, the first five
        // rows are skipped.
        if (index >= startRecord)
        {
          Array.Clear(rowValues, 0, rowValues.Length);
          for (int i=0; i<rowVals.Count; i++)
          {
            object data = dataReader.GetValue((int)readerFieldIndices[i]);
            if (shouldConvert[i] && data != null && !data.Equals(DBNull.Value))
            {
              Type columnType = dataTable.Columns[(int)rowVals[i]].DataType;
              // A string column takes ToString() of any value. Other mismatched types go through
              // Convert.ChangeType, which throws for types that cannot be converted.
              if (columnType.Equals(typeof(string)))
              {
                rowValues[(int)rowVals[i]] = data.ToString();
              }
              else
              {
                rowValues[(int)rowVals[i]] = Convert.ChangeType(data, columnType, null);
              }
            }
            else
            {
              rowValues[(int)rowVals[i]] = data;
            }
          }

          try
          {
            // Add the row to the data table
            dataTable.LoadDataRow(rowValues, AcceptChangesDuringFill);
          }
          catch (Exception e)
          {
            // FillError event
            FillErrorEventArgs args = new FillErrorEventArgs(dataTable, rowValues);
            args.Errors = e;
            OnFillError(args);
            // A FillError handler that sets Continue keeps the fill going. That row is still
            // counted in rowsAdded.
            if (!(args.Continue))
              throw e;
          }

          ++rowsAdded;
          // A maxRecords of 0 means no limit. Otherwise reading stops after exactly that many rows
          // have been loaded.
          if (maxRecords > 0 && rowsAdded == maxRecords)
          {
            // Leaving early skips the rest of this result, but the caller still advances to the
            // next result.
            break;
          }
        }

        ++index;
      }

      dataTable.EndLoadData();
      if (MissingSchemaAction.AddWithKey == MissingSchemaAction &&
          primaryKey != null && primaryKey.Count > 0)
      {
        // The inferred key is applied only after all data is loaded.
        SetPrimaryKey(dataTable, primaryKey);
      }

      return rowsAdded;
    }

    /// <summary>
    /// This method returns whether the schemaTable has multiple base tables: for MissingSchemaAction.Add.
    /// </summary>
    private bool HasMultipleBaseTables(DataTable schemaTable)
    {
      Debug.Assert(schemaTable != null);

      object baseTableName;
      string baseTableStr;
      ArrayList baseTable = new ArrayList();

      foreach (DataRow schemaRow in schemaTable.Rows)
      {
        baseTableName = schemaRow["BaseTableName"];
        Debug.Assert(baseTableName != null);

        // Database may not provide baseTableName information in a result
        // that was produced from executing a non-trivial SQL command.
        if (!DBNull.Value.Equals(baseTableName))
        {
          baseTableStr = (string)baseTableName;

          if (!baseTable.Contains(baseTableStr))
          {
            baseTable.Add(baseTableStr);
            if (baseTable.Count > 1)
            {
              return true;
            }
          }
        }
      }

      return (baseTable.Count > 1);
    }

    /// <summary>
    /// This method returns the source table name according to the index.
    /// </summary>
    /// <param name="srcTable">The source table name.</param>
    /// <param name="tableIndex">The index of multiple result sets.</param>
    /// <returns>The appropriate source table name for a given index.</returns>
    private string GetSourceTableName(string srcTable, int tableIndex)
    {
      Debug.Assert(null != srcTable);

      string sourceTableName = null;

      if (tableIndex == 0)
      {
        sourceTableName = srcTable;
      }
      else
      {
        // Each result after the first takes the table name plus its index. For "Table", the later
        // results are "Table1", "Table2" and so on.
        sourceTableName = srcTable + tableIndex.ToString();
      }

      return sourceTableName;
    }

    /// <summary>
    /// This method returns the source column names.
    /// </summary>
    /// <param name="dataReader">The IDataReader.</param>
    /// <returns>An array of source column names.</returns>
    private string[] GetSourceColumnNames(IDataReader dataReader)
    {
      Debug.Assert(dataReader != null);

      string[] sourceColNames = new string[dataReader.FieldCount];
      for (int i = 0; i < dataReader.FieldCount; i++)
      {
        int srcColIndex = 0;
        string srcCol =  dataReader.GetName(i);

        // Check duplicated column name
        for (int j = 0; j < i; j++)
        {
          if (srcCol.Equals(dataReader.GetName(j)))
          {
            ++srcColIndex;
          }
        }

        if (0 == srcColIndex)
        {
          sourceColNames[i] = srcCol;
          continue;
        }

        // extend source column name until it is not duplicated ...
        while (true)
        {
          bool foundColumn = false;

          string newSrcColName = srcCol + srcColIndex.ToString();

          // Check if there is a column in the result that has this name
          for (int colIdx = 0; colIdx < dataReader.FieldCount; colIdx++)
          {
            if (newSrcColName.Equals(dataReader.GetName(colIdx)))
            {
              foundColumn = true;
              break;
            }
          }

          // Check if we have already mapped a column to this name
          if (!foundColumn)
          {
            for (int colIdx = 0; colIdx < i; colIdx++)
            {
              if (newSrcColName.Equals(sourceColNames[colIdx]))
              {
                foundColumn = true;
                break;
              }
            }
          }

          if (foundColumn)
          {
            ++srcColIndex;
            continue;
          }

          // We now have a good source column name ...
          sourceColNames[i] = newSrcColName;
          break;
        }
      }

      return sourceColNames;
    }

    /// <summary>
    /// This method ensures that either the dataReader is not null or not fake
    /// </summary>
    /// <remarks>
    /// Close connection and DataReader due to exception.
    /// False: could not open a HanaDataReader, e.g., the table does not exist.
    /// true : there is no excepiton happened in open HanaDataReader
    /// </remarks>
    private bool EnsureDataReader(HanaDataReader dataReader, HanaCommand selectCommand,
                                    bool closeConnection)
    {
      if ((dataReader == null) || (dataReader.IsFake))
      {
        // Due to exception
        if (closeConnection)
        {
          selectCommand.Connection.Close();
        }

        if (dataReader != null && dataReader.IsFake)
        {
          dataReader.Close();
        }
        return false;
      }

      return true;
    }

#endregion

#region FillSchema
    /// <summary>
    /// This method is an overridden method. Add the schema information from IDataReader
    /// (selectCommand.ExecuteReader(SchemaOnly)) to an specified DataSet.
    /// </summary>
    /// <param name="dataSet">The DataSet contains the schema information.
    /// </param>
    /// <param name="schemaType">SchemaType.Source or SchemaType.Mapped.</param>
    /// <param name="command">An IDbCommand used to retrieve rows from
    /// selectCommand.ExecuteReader(SchemaOnly).</param>
    /// <param name="srcTable">The source table name.</param>
    /// <param name="behavior">CommandBehavior.</param>
    /// <returns>An array of DataTables that contains schema information.
    /// </returns>
    protected override DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType,
                                                 IDbCommand command, String srcTable, CommandBehavior behavior)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.FillSchema|API>", _objectId,
                                     new string[] { "dataSet", "schemaType", "command", "srcTable", "behavior" });
        HanaCommand cmd = (HanaCommand)command;
        _methodName = "FillSchema";

        //Check whether the input is valid
        CheckDataSet(dataSet, "dataSet");
        CheckSourceTableName(srcTable, "srcTable");
        CheckCommand(cmd, "SelectCommand", StatementType.Select);

        bool closeConnection;
        HanaDataReader dataReader = OpenDataReader(true, out closeConnection, cmd);
        if (!EnsureDataReader(dataReader, cmd, closeConnection))
        {
          return null;
        }

        DataTable dataTable = null;
        int tableCount = 0;
        bool newTable = false;
        string sourceTableName;
        DataTableMapping tm;
        Exception exception = null;
        DataTable schemaTable = null;
        ArrayList dataTableList = new ArrayList();

        do
        {
          try
          {
            tm = null;
            sourceTableName = GetSourceTableName(srcTable, tableCount);
            if (schemaType == SchemaType.Source)
            {
              // user want to get the schema information only,
              // then just copy it from HanaDataReader
              if (dataSet.Tables.Contains(sourceTableName))
              {
                dataTable = dataSet.Tables[sourceTableName];
              }
              else
              {
                dataTable = new DataTable(sourceTableName);
                newTable = true;
              }
            }
            else if (schemaType == SchemaType.Mapped)
            {
              // try to match the table and column with some existing table or column
              // in Fill case
              FindDataTable(dataSet, sourceTableName, out dataTable, out tm, out newTable);
            }

            if (dataTable != null)
            {
              schemaTable = FillSchema(dataTable, schemaType, dataReader, tm);

              if (schemaTable != null)
              {
                dataTableList.Add(schemaTable);

                // A new table is added to the data set only after its schema has been filled.
                if (newTable)
                {
                  dataSet.Tables.Add(schemaTable);
                }
              }
            }
          }
          catch (Exception e)
          {
            exception = e;
            break;
          }

          // prepare for next table
          ++tableCount;
        }
        while (dataReader.NextResult());

        dataReader.Close();

        if (closeConnection)
        {
          // This closes the adapter's SelectCommand connection, not the command that was passed
          // in.
          SelectCommand.Connection.Close();
        }

        // Throw the exception if any 
        if (exception != null)
        {
          throw exception;
        }

        DataTable[] ret = new DataTable[dataTableList.Count];
        for (int i = 0; i < dataTableList.Count; i++)
        {
          ret[i] = (DataTable)dataTableList[i];
        }

        return ret;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method is an overridden method. Add the schema information from IDataReader
    /// (selectCommand.ExecuteReader(SchemaOnly)) to an specified DataTable.
    /// </summary>
    /// <param name="dataTable">The DataTable contains the schema information.
    /// </param>
    /// <param name="schemaType">SchemaType.Source or SchemaType.Mapped.</param>
    /// <param name="command">An IDbCommand used to retrieve rows from
    /// selectCommand.ExecuteReader(SchemaOnly).</param>
    /// <param name="behavior">CommandBehavior.</param>
    /// <returns>The DataTable that contains schema information.
    /// </returns>
    protected override DataTable FillSchema(DataTable dataTable, SchemaType schemaType,
                                  IDbCommand command, CommandBehavior behavior)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.FillSchema|API>", _objectId,
                                     new string[] { "dataTable", "schemaType", "command", "behavior" });
        HanaCommand cmd = (HanaCommand)command;
        _methodName = "FillSchema";

        //Check whether the input is valid
        CheckDataTable(dataTable, "dataTable");
        CheckCommand(cmd, "SelectCommand", StatementType.Select);

        DataTableMapping tableMapping = null;
        DataTable ret = null;

        if (schemaType == SchemaType.Source)
        {
          // user want to get the schema information only,
          // then just copy it from HanaDataReader
        }
        else if (schemaType == SchemaType.Mapped)
        {
          tableMapping = GetTableMapping(dataTable);
          if (tableMapping == null)
          {
            // if we could not get the tableMapping, then deal with MissingMapping
            if (MissingMappingAction.Error == MissingMappingAction)
            {
              InvalidOperationException exc1 = new InvalidOperationException(HanaRes.GetString(11024, dataTable.TableName));
              HanaTrace.Exception(exc1);
              throw exc1;
            }

            // Ignore yields no schema and opens no reader.
            if (MissingMappingAction.Ignore == MissingMappingAction)
              return null;

            // It does not matter if MissingMappingAction is Passthrough
            // since we do not fill data into DataTable.
          }
        }

        Exception exception = null;

        bool closeConnection;
        HanaDataReader dataReader = OpenDataReader(true, out closeConnection, cmd);
        if (!EnsureDataReader(dataReader, cmd, closeConnection))
        {
          return null;
        }

        try
        {
          ret = FillSchema(dataTable, schemaType, dataReader, tableMapping);
        }
        catch (Exception e)
        {
          exception = e;
        }

        dataReader.Close();

        if (closeConnection)
        {
          cmd.Connection.Close();
        }

        // Throw the exception if any 
        if (exception != null)
        {
          throw exception;
        }

        return ret;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// This method is a real method that start to add the schema information from
    /// IDataReader(selectCommand.ExecuteReader(SchemaOnly)) to an specified DataTable.
    /// </summary>
    /// <param name="dataTable">The DataTable contains the schema information.
    /// </param>
    /// <param name="schemaType">SchemaType.Source or SchemaType.Mapped.</param>
    /// <param name="dataReader">The IDataReader object that
    /// performs actually schema adding to the DataTable.</param>
    /// <param name="tm">The DataTableMapping.</param>
    /// <returns>SchemaTable.
    /// </returns>
    internal DataTable FillSchema(DataTable dataTable, SchemaType schemaType,
                                  IDataReader dataReader, DataTableMapping tm)
    {
      // This method assumes DataTable & IDataReader have been verified to be non-null
      Debug.Assert(dataReader != null);
      Debug.Assert(dataTable != null);

      bool newCol;
      string sourceColumnName;
      DataColumn dataCol = null;
      DataTable resultTable = null;
      DataTable schemaTable = dataReader.GetSchemaTable();
      ArrayList primaryKey = null;

      bool hasMultipleBaseTables = HasMultipleBaseTables(schemaTable);
      object per;
      Type typ;
      int allowedKey = 0;
      string[] sourceColumnNames = GetSourceColumnNames (dataReader);
      // A key is proposed only for a table that has no primary key yet.
      if (null == dataTable.PrimaryKey || dataTable.PrimaryKey.Length < 1)
      {
        primaryKey = new ArrayList();
      }

      for (int i = 0; i < schemaTable.Rows.Count; i++)
      {
        newCol = false;
        sourceColumnName = sourceColumnNames[i];
        per = schemaTable.Rows[i]["IsKey"];
        if (!per.Equals(DBNull.Value) && (bool)per)
        {
          ++allowedKey;
        }

        typ = (Type)schemaTable.Rows[i]["DataType"];

        // the table has no schema information, just get it from HanaDataReader
        if (schemaType == SchemaType.Source)
        {
          if (dataTable.Columns.Contains(sourceColumnName))
          {
            // if data column exist, use it
            dataCol = dataTable.Columns[sourceColumnName];
          }
          else
          {
            // data column doesn't exist, create a new one ...
            dataCol = dataTable.Columns.Add(sourceColumnName, typ);
            newCol = true;
          }
        }
        else if (schemaType == SchemaType.Mapped)
        {
          // Find a matched dataCol
          FindDataColumn(dataTable, sourceColumnName, tm, typ, out dataCol, out newCol);
        }

        if (dataCol != null)
        {
          // Now deal with all properties
          SetDataColumnProperties(dataCol, schemaTable, i, newCol, hasMultipleBaseTables);

          // Identify if this is a key column for adding primary key constraint ...
          if ((primaryKey != null) && IsKeyColumn(schemaTable, i))
          {
            primaryKey.Add(dataCol);
          }

          // A table is returned only when at least one column matched. Otherwise the result is
          // null.
          resultTable = dataTable;
        }
      }

      // The key is applied only when every key column reported by the schema was mapped. If a
      // mapping dropped any key column, no partial key is set.
      if ((null != primaryKey) && primaryKey.Count > 0 && allowedKey == primaryKey.Count)
      {
        SetPrimaryKey(dataTable, primaryKey);
      }

      return resultTable;
    }
         
    /// <summary>
    /// This method checks the value in the row in the schemaTable to see if it can
    /// be treated as a key column.
    /// </summary>
    /// <param name="schemaTable">The SchemaTable which contains column schema information.
    /// </param>
    /// <param name="columnIndex">The index of a row in schema table contains the interested column.</param>
    /// <returns>Whether the column is a key column as a boolean.</returns>
    private bool IsKeyColumn(DataTable schemaTable, int columnIndex)
    {
      Debug.Assert(schemaTable != null);
      Debug.Assert(columnIndex >= 0 && columnIndex < schemaTable.Rows.Count);

      object isKey = schemaTable.Rows[columnIndex]["IsKey"];
      Debug.Assert(isKey != null);
      if (!isKey.Equals(DBNull.Value) && (bool)isKey)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// This method sets the DataTable's primary key which contains the column
    /// that this method gets.
    /// </summary>
    /// <param name="dataTable">DataTable to set the primary key in.</param>
    /// <param name="primaryKey">The column to set primary key for the DataTable.</param>
    private void SetPrimaryKey(DataTable dataTable, ArrayList primaryKey)
    {
      Debug.Assert(dataTable != null);
      Debug.Assert(primaryKey != null && primaryKey.Count > 0);

      DataColumn[] dataColumns = new DataColumn[primaryKey.Count];
      for (int i = 0; i < dataColumns.Length; i++)
      {
        dataColumns[i] = (DataColumn)primaryKey[i];
      }

      dataTable.PrimaryKey = dataColumns;
    }

    /// <summary>
    /// This method sets the DataColumn properties using schema information from HanaDataReader.
    /// </summary>
    /// <param name="dataCol">DataColumn to set the properties in.</param>
    /// <param name="schemaTable">The SchemaTable which contains the interested DataColumn schema information.</param>
    /// <param name="fieldIndex">The index of a row in SchemaTable contains the interested DataColumn.</param>
    /// <param name="newCol">True if the DataColumn is newly created.</param>
    /// <param name="hasMultipleBaseTables">True if there are multiple base tables.</param>
    private void SetDataColumnProperties(DataColumn dataCol, DataTable schemaTable,
                                          int fieldIndex, bool newCol, bool hasMultipleBaseTables)
    {
      Debug.Assert(dataCol != null);
      Debug.Assert(schemaTable != null);
      Debug.Assert(fieldIndex >= 0 && fieldIndex < schemaTable.Rows.Count);

      object per = schemaTable.Rows[fieldIndex]["AllowDBNull"];
      Debug.Assert(per != null);
      if (!per.Equals(DBNull.Value))
      {
        dataCol.AllowDBNull = (bool)per;
      }

      per = schemaTable.Rows[fieldIndex]["IsAutoIncrement"];
      Debug.Assert(per != null);
      if (!per.Equals(DBNull.Value))
      {
        if (!((bool)per))
        {
          dataCol.AutoIncrement = false;
        }
        else
        {
          // Auto-increment is turned on only for integer or decimal columns with no expression and
          // no default value.
          if (dataCol.Expression == null || dataCol.Expression.Trim().Length < 1)
          {
            if ((DBNull.Value == dataCol.DefaultValue || null == dataCol.DefaultValue) &&
                ((dataCol.DataType == typeof(Int16))  ||
                 (dataCol.DataType == typeof(Int32))  ||
                 (dataCol.DataType == typeof(Int64))  ||
                 (dataCol.DataType == typeof(Decimal))  
                )  
               )
            {
              dataCol.AutoIncrement = true;
            }
          }
        }
      }

      //if it's string type, then set the length specified in schema information to it,
      //otherwise fail to fill string value
      Type stringType = typeof(string);
      if (stringType.Equals(dataCol.DataType) && stringType.Equals(schemaTable.Rows[fieldIndex]["DataType"]))
      {
        per = schemaTable.Rows[fieldIndex]["ColumnSize"];
        Debug.Assert(per != null);
        if (!per.Equals(DBNull.Value))
        {
          int maxLen = (int)per;
          // MaxLength is only ever raised from the schema, never lowered.
          if (maxLen > dataCol.MaxLength)
          {
            dataCol.MaxLength = maxLen;
          }
        }
      }

      per = schemaTable.Rows[fieldIndex]["IsReadOnly"];
      Debug.Assert(per != null);
      if (!per.Equals(DBNull.Value))
      {
        dataCol.ReadOnly = (bool)per;
      }

      // With several base tables, a column's uniqueness in its own table does not hold for the
      // joined rows, so IsUnique is ignored.
      if (!hasMultipleBaseTables)
      {
        per = schemaTable.Rows[fieldIndex]["IsUnique"];
        Debug.Assert(per != null);
        if (!per.Equals(DBNull.Value))
        {
          dataCol.Unique = (bool)per;
        }
      }
    }

#endregion

#region Miscellaneous
    /// <summary>
    /// This method gets a DataTableMapping object associated with a specific DataTable object.
    /// </summary>
    private DataTableMapping GetTableMapping(DataTable dataTable)
    {
      // The match compares data set table names and is case-sensitive.
      foreach (DataTableMapping tm in TableMappings)
      {
        if (tm.DataSetTable.Equals(dataTable.TableName))
        {
          return tm;
        }
      }

      return null;
    }

    /// <summary>
    /// This method gets a DataTable object associated with a specific dataset name.
    /// </summary>
    private DataTable GetDataTable(DataSet dataSet, string dataTableName)
    {
      foreach (DataTable dataTable in dataSet.Tables)
      {
        // The match compares table names exactly and is case-sensitive.
        if (dataTable.TableName.Equals(dataTableName))
        {
          return dataTable;
        }
      }

      return null;
    }
    #endregion

#region DataReader
    /// <summary>
    /// This method returns a HanaDataReader instance so that the DataTable in the dataset can be filled up.
    /// </summary>
    /// <remarks>
    /// Based on closeConnection, the caller need to close the underneath HanaConnection also.
    /// If the connection state in HanaCommand is Open already, this method won't open it again.
    /// </remarks>
    private HanaDataReader OpenDataReader(bool schemaOnly, out bool closeConnection)
    {
      return OpenDataReader(schemaOnly, out closeConnection, SelectCommand);
    }

    private HanaDataReader OpenDataReader(bool schemaOnly, out bool closeConnection, HanaCommand selectCommand)
    {
      // A connection that was closed is opened here and reported through closeConnection, so that
      // the caller closes it again.
      if (selectCommand.Connection.GetConnectionState() == ConnectionState.Closed)
      {
        selectCommand.Connection.Open();
        closeConnection = true;
      }
      else
      {
        closeConnection = false;
      }

      try
      {
        if (schemaOnly)
        {
          // A schema-only reader describes the columns without returning data rows.
          return selectCommand.ExecuteReader(CommandBehavior.SchemaOnly);
        }
        else
        {
          return selectCommand.ExecuteReader();
        }
      }
      catch
      {
        if (closeConnection)
        {
          selectCommand.Connection.Close();
        }
        throw;
      }
    }

#endregion

#region HanaDataAdapter specific: GetFillParameters
    /// <summary>
    /// This method returns the HanaParameter object of the SelectCommand.
    /// </summary>
    public HanaParameter[] GetFillParameters()
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.GetFillParameters|API>", _objectId);
        if (SelectCommand == null)
        {
          // When there is no select command, msdn-doc demands that a new array must be created for every invocation.
          return new HanaParameter[0];
        }
        HanaParameter[] parms = new HanaParameter[SelectCommand.Parameters.Count];
        for (int i = 0; i < parms.Length; i++)
        {
          parms[i] = SelectCommand.Parameters[i];
        }

        return parms;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

#endregion
           
#region DataTable Update

    /// <summary>
    /// Creates a new HanaRowUpdatedEventArgs instance.
    /// </summary>
    /// <param name="dataRow">The DataRow.</param>
    /// <param name="command">The IDbCommand.</param>
    /// <param name="statementType">The StatementType.</param>
    /// <param name="tableMapping">The DataTableMapping.</param>
    protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command,
                                       StatementType statementType, DataTableMapping tableMapping)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.CreateRowUpdatedEvent|API>", _objectId,
                                     new string[] { "dataRow", "command", "statementType", "tableMapping" });
        return new HanaRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Creates a new HanaRowUpdatingEventArgs instance.
    /// </summary>
    /// <param name="dataRow">The DataRow.</param>
    /// <param name="command">The IDbCommand.</param>
    /// <param name="statementType">The StatementType.</param>
    /// <param name="tableMapping">The DataTableMapping.</param>
    protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.CreateRowUpdatingEvent|API>", _objectId,
                                     new string[] { "dataRow", "command", "statementType", "tableMapping" });
        return new HanaRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Copy the given Array of DataRow into another Array of DataRow.
    /// </summary>
    private DataRow[] GetDataRows(DataTable dataTable)
    {
      Debug.Assert(dataTable != null);

      DataRow[] rows = new DataRow[dataTable.Rows.Count];
      for (int i = 0; i < rows.Length; i++)
      {
        rows[i] = dataTable.Rows[i];
      }

      return rows;
    }

    /// <summary>
    /// This method is an overridden method. This will update each row by row from a specific DataTable.
    /// </summary>
    /// <param name="dataRows">A DataRow list, which indicate which rows in the cached table to update in the database.
    /// </param>
    /// <param name="tableMapping">The DataTableMapping.</param>
    /// <returns> Number of rows successfully updated.</returns>
    protected override int Update(DataRow[] dataRows, DataTableMapping tableMapping)
    {
      try
      {
        HanaTrace.FunctionScopeEnter("<HanaDataAdapter.Update|API>", _objectId,
                                     new string[] { "dataRows", "tableMapping" });
        Debug.Assert(dataRows.Length != 0);
        Debug.Assert(dataRows[0].Table != null);

        // Pre processing variables
        bool applyInsertEvent = true;
        bool applyUpdateEvent = true;
        bool applyDeleteEvent = true;
        bool closeConnectionOnInsert = false;
        bool closeConnectionOnDelete = false;
        bool closeConnectionOnUpdate = false;
        bool closeConnectionOnSelect = false;
        bool closeSelectCommandConnection = CloseCommandConnection(SelectCommand);

        int rowsUpdated        = 0;
        int rowsUpdatedAttempt = 0;
        DataTable dataTable = dataRows[0].Table;
        HanaCommand cmd = null;
        Hashtable srcColMapToDataCol = new Hashtable();
        StatementType cmdType = StatementType.Select;
        Exception errUpdate = null;

        // Current command type/name
        string cmdName = null;

        HanaRowUpdatingEventArgs updateEvent;
        HanaRowUpdatedEventArgs updatedEvent;

        // Batching is active for any size other than 1. Only rows in the Added state are queued;
        // deleted and modified rows still run one at a time.
        bool doBatch = (_batchSize != 1);
        int numberBatchCommands = 0;
        bool stopUpdating = false;

        if (doBatch)
        {
          InitializeBatching();
        }

        // Process all the rows in the given DataRow List
        foreach (DataRow row in dataRows)
        {
          // Rows that are unchanged or detached have nothing to send and are skipped before any
          // command or event.
          if (row.RowState == DataRowState.Detached || row.RowState == DataRowState.Unchanged)
          {
            continue;
          }

          // Keep current error for the database operation
          errUpdate = null;
          closeConnectionOnSelect = false;

          try
          {
            // Select corresponding command working for current row according to the row state
            if (row.RowState == DataRowState.Added)
            {
              // For a newly added row, use InsertCommand
              // or CommandBuilder's InsertCommand
              cmd = InsertCommand;
              cmdName = "InsertCommand";
              cmdType = StatementType.Insert;

              if (cmd == null && CommandBuilder != null)
              {
                cmd = CommandBuilder.GetInsertCommand();
              }

              if (applyInsertEvent)
              {
                // Whether to close the connection afterwards is decided once, from the state of
                // the InsertCommand before the first insert runs. It is closed at the end only if
                // it was closed at this point.
                closeConnectionOnInsert = CloseCommandConnection(InsertCommand);

                // With a RowUpdating handler present and no command found, validation is left to
                // the handler, which may supply a command through the event arguments.
                if (cmd != null || RowUpdating == null)
                {
                  CheckCommand(cmd, cmdName, cmdType);
                  // The map from source column to table ordinal is shared across the insert,
                  // delete and update commands. Entries are added on first sight and never
                  // removed.
                  MapSrcColToDataColumn(cmd, dataTable, tableMapping, srcColMapToDataCol);
                }
                // Mapping and the connection check happen only for the first row of each statement
                // type. Later rows reuse the cached column map.
                applyInsertEvent = false;
              }
            }
            else if (row.RowState == DataRowState.Deleted)
            {
              // For a deleted row, use DeleteCommand or CommandBuilder's DeleteCommand
              cmd = DeleteCommand;
              cmdName = "DeleteCommand";
              cmdType = StatementType.Delete;

              if (cmd == null && CommandBuilder != null)
              {
                cmd = CommandBuilder.GetDeleteCommand();
              }

              if (applyDeleteEvent)
              {
                closeConnectionOnDelete = CloseCommandConnection(DeleteCommand);

                if (cmd != null || RowUpdating == null)
                {
                  CheckCommand(cmd, cmdName, cmdType);
                  MapSrcColToDataColumn(cmd, dataTable, tableMapping, srcColMapToDataCol);
                }
                applyDeleteEvent = false;
              }
            }
            else if (row.RowState == DataRowState.Modified)
            {
              // For a modified  row, use UpdateCommand or CommandBuilder's UpdateCommand
              cmd = UpdateCommand;
              cmdName = "UpdateCommand";
              cmdType = StatementType.Update;

              if (cmd == null && CommandBuilder != null)
              {
                cmd = CommandBuilder.GetUpdateCommand();
              }

              if (applyUpdateEvent)
              {
                closeConnectionOnUpdate = CloseCommandConnection(UpdateCommand);

                if (cmd != null || RowUpdating == null)
                {
                  CheckCommand(cmd, cmdName, cmdType);
                  MapSrcColToDataColumn(cmd, dataTable, tableMapping, srcColMapToDataCol);
                }
                applyUpdateEvent = false;
              }
            }
          }
          catch (Exception e)
          {
            errUpdate = e;
          }

          if ((null == errUpdate) && (null != cmd))
          {
            try
            {
              // Update Hana database command parameter values with the DataRow current value
              CopyDataRowToInputParameters(cmd, cmdType, row, srcColMapToDataCol);
            }
            catch (Exception e)
            {
              errUpdate = e;
            }
          }

          // Execute related Event for the row ...
          if (null == RowUpdating)
          {
            if (null != errUpdate)
            {
              if (ContinueUpdateOnError)
              {
                row.RowError = errUpdate.Message;
                continue;
              }

              // Throw exception and stop updating
              stopUpdating = true;
              break;
            }
          } 
          else
          {
            // Call UpdatingEvent if it is not null
            updateEvent = new HanaRowUpdatingEventArgs(row, cmd, cmdType, tableMapping);
            // The Updating handler sees earlier errors through the event arguments, and may clear
            // them by returning Continue.
            updateEvent.Status = (null == errUpdate) ? UpdateStatus.Continue : UpdateStatus.ErrorsOccurred;
            updateEvent.Errors = errUpdate;

            RowUpdating(this, updateEvent);
            // A skipped row keeps its pending changes and raises no RowUpdated event.
            if (UpdateStatus.SkipCurrentRow == updateEvent.Status)
            {
              continue;
            }
            else if (UpdateStatus.SkipAllRemainingRows == updateEvent.Status)
            {
              // Stopping on the handler's request discards the error, so no exception is thrown
              // for that row.
              errUpdate = null;
              stopUpdating = true;
              break;
            }
            else if (UpdateStatus.ErrorsOccurred == updateEvent.Status)
            {
              if (null != updateEvent.Errors)
              {
                errUpdate = updateEvent.Errors;
              }
              else
              {
                errUpdate = new DataException(HanaRes.GetString(11030, "RowUpdatingEvent"));
              }
              row.RowError = errUpdate.Message;

              if (ContinueUpdateOnError)
              {
                continue;
              }

              // Throw exception and stop updating
              stopUpdating = true;
              break;
            }
            else if (UpdateStatus.Continue == updateEvent.Status)
            {
              try
              {
                // The handler may have replaced the command. When it kept the same one, a null
                // command is validated here only to raise the standard missing-command error.
                if (updateEvent.Command == cmd)
                {
                  // The user may change the cmd & row parameters in RowUpdating event handler.
                  // Since the user does not change the command, we should check this command
                  if (cmd == null)
                  {
                    CheckCommand(cmd, cmdName, cmdType);
                  }
                  else
                  {
                    // Refresh the parameters of the command from the row if there
                    // has been an error previously
                    if (errUpdate != null)
                    {
                      errUpdate = null;
                      MapSrcColToDataColumn(cmd, dataTable, tableMapping, srcColMapToDataCol);
                      CopyDataRowToInputParameters(cmd, cmdType, row, srcColMapToDataCol);
                    }
                  }
                }
                else
                {
                  // The user wants to use another command to update the row
                  errUpdate = null;

                  cmd = updateEvent.Command;
                  // A command supplied by the handler is closed after this row only if its
                  // connection was closed when it was handed over.
                  closeConnectionOnSelect = CloseCommandConnection(cmd);
                  CheckCommand(cmd, cmdName, cmdType);

                  MapSrcColToDataColumn(cmd, dataTable, tableMapping, srcColMapToDataCol);
                  CopyDataRowToInputParameters(cmd, cmdType, row, srcColMapToDataCol);
                }
              }
              catch (Exception e)
              {
                errUpdate = e;
              }

              if (null != errUpdate)
              {
                if (ContinueUpdateOnError)
                {
                  row.RowError = errUpdate.Message;
                  continue;
                }

                // Throw exception and stop updating
                stopUpdating = true;
                break;
              }
            }
          }

          // If the row update succeed, then we need to update the row
          // if that command is a select command.
          Debug.Assert(null != cmd);
          // Reaching this point requires a command and no pending error, because every error path
          // above either continues or breaks.
          Debug.Assert(null == errUpdate);

          try
          {
            // Inserts that are batched are only queued here. They run after the loop in
            // SendBatchedInserts, so no per-row count or concurrency check applies to them.
            if ((doBatch) && (row.RowState == DataRowState.Added))
            {
              AddToBatch(cmd, row);
              numberBatchCommands++;
            }
            else
            {
              // Send command to database , then deal with result ...
              if (cmd.Connection.GetConnectionState() == ConnectionState.Closed)
              {
                cmd.Connection.Open();
              }

              if (UpdateRowSource.None == cmd.UpdatedRowSource)
              {
                // This optimization can be used if the command will not return any rows
                rowsUpdatedAttempt = cmd.ExecuteNonQuery();
                // Zero affected rows leaves the row pending and is then raised below as a
                // concurrency violation.
                if (rowsUpdatedAttempt != 0 && AcceptChangesDuringUpdate)
                {
                  row.AcceptChanges();
                }
              }
              else if (UpdateRowSource.OutputParameters == cmd.UpdatedRowSource)
              {
                // If output parameters are returned in the command, update the parametrs & the row
                rowsUpdatedAttempt = cmd.ExecuteNonQuery();
                if (rowsUpdatedAttempt != 0)
                {
                  // Changes are accepted before the output values are copied in, so those copied
                  // values leave the row Modified.
                  if (AcceptChangesDuringUpdate)
                    row.AcceptChanges();
                  CopyOutputParmsToDataRow(cmd, row, srcColMapToDataCol);
                }
              }
              else if (UpdateRowSource.FirstReturnedRecord == cmd.UpdatedRowSource)
              {
                // If rows could be returned, get the first row from the result & update the row
                HanaDataReader  dataReader = cmd.ExecuteReader();
                // The affected count is read after the reader is opened but before it is consumed.
                rowsUpdatedAttempt = cmd.RecordsAffected;
                if (rowsUpdatedAttempt != 0 && AcceptChangesDuringUpdate)
                {
                  row.AcceptChanges();
                }

                if (dataReader != null)
                {
                  if (rowsUpdatedAttempt != 0)
                  {
                    CopyFirstRecordToDataRow(dataReader, row, tableMapping, srcColMapToDataCol);
                  }

                  dataReader.Close();
                }
              }
              else if (UpdateRowSource.Both == cmd.UpdatedRowSource)
              {
                // If output parameters are returned and rows could be found, first: update
                // the output parameters, then update the row
                HanaDataReader dataReader = cmd.ExecuteReader();
                rowsUpdatedAttempt = cmd.RecordsAffected;
                if (rowsUpdatedAttempt != 0)
                {
                  if (AcceptChangesDuringUpdate)
                    row.AcceptChanges();
                  CopyOutputParmsToDataRow(cmd, row, srcColMapToDataCol);
                }

                if (dataReader != null)
                {
                  if (rowsUpdatedAttempt != 0)
                  {
                    CopyFirstRecordToDataRow(dataReader, row,tableMapping, srcColMapToDataCol);
                  }

                  dataReader.Close();
                }
              }

              // Check for concurrency violation
              if (0 == rowsUpdatedAttempt)
              {
                string dbcmdName = null;
                if (StatementType.Delete == cmdType)
                {
                  dbcmdName = "DeleteCommand";
                }
                else if (StatementType.Insert == cmdType)
                {
                  dbcmdName = "InsertCommand";
                }
                else if (StatementType.Update == cmdType)
                {
                  dbcmdName = "UpdateCommand";
                }

                DBConcurrencyException dbcUpdate = new DBConcurrencyException(HanaRes.GetString(13777, dbcmdName));
                dbcUpdate.Row = row;
                throw dbcUpdate;
              }
            }
          }
          catch (Exception e)
          {
            errUpdate = e;
          }

          // A connection opened for a command supplied by a handler is closed after each row.
          if (closeConnectionOnSelect)
          {
            cmd.Connection.Close();
          }

          // Process errors and successful row update
          if (null == errUpdate)
          {
            // A negative count, such as one a driver may return for unknown results, is not added
            // to the total.
            rowsUpdated += rowsUpdatedAttempt>0 ? rowsUpdatedAttempt : 0;

            // Update the row with the latest version per the user's chosen behavior (defaults to true)
            if (AcceptChangesDuringUpdate && row.RowState == DataRowState.Modified)
            {
              row.AcceptChanges();
            }
          }
          else
          {
            // Notify row error if we have an exception
            row.RowError = errUpdate.Message;
          }

          // Call UpdatedEvent if it is not null
          if (null == RowUpdated)
          {
            if (null != errUpdate)
            {
              if (ContinueUpdateOnError)
              {
                continue;
              }

              // Throw exception and stop updating
              stopUpdating = true;
              break;
            }
          }
          else if (!doBatch || (StatementType.Insert != cmdType))
          {
            updatedEvent = new HanaRowUpdatedEventArgs(row, cmd, cmdType, tableMapping);
            updatedEvent.Status = (null == errUpdate) ? UpdateStatus.Continue : UpdateStatus.ErrorsOccurred;
            updatedEvent.Errors = errUpdate;
            updatedEvent._recordsAffected = rowsUpdatedAttempt;

            RowUpdated(this, updatedEvent);
            // Both Continue and SkipCurrentRow move on to the next row without changing its
            // outcome.
            if (UpdateStatus.Continue == updatedEvent.Status)
            {
              continue;
            }
            else if (UpdateStatus.SkipCurrentRow == updatedEvent.Status)
            {
              continue;
            }
            else if (UpdateStatus.SkipAllRemainingRows == updatedEvent.Status)
            {
              // SkipAllRemainingRows stops the loop and clears the error, so the update returns
              // normally.
              errUpdate = null;
              stopUpdating = true;
              break;
            }
            else if (UpdateStatus.ErrorsOccurred == updatedEvent.Status)
            {
              if (null != updatedEvent.Errors)
              {
                errUpdate = updatedEvent.Errors;
              }
              else
              {
                errUpdate = new DataException(HanaRes.GetString(11030, "RowUpdatedEvent"));
                row.RowError = errUpdate.Message;
              }

              if (ContinueUpdateOnError)
              {
                continue;
              }

              // Throw exception and stop updating
              stopUpdating = true;
              break;
            }
          }
        }

        // In batch mode without ContinueUpdateOnError, an error from the last row is kept so it is
        // rethrown after the queued inserts are sent.
        if (!stopUpdating && (!doBatch || this.ContinueUpdateOnError))
        {
          errUpdate = null;
        }

        // Reset all non-requested command's connection 
        if (doBatch && numberBatchCommands > 0)
        {
          // Queued inserts are sent only after every row has been walked, so an error raised here
          // surfaces after all deletes and updates have already run.
          rowsUpdated += SendBatchedInserts(srcColMapToDataCol, ref errUpdate, tableMapping);
        }

        if (closeConnectionOnInsert)
        {
          InsertCommand.Connection.Close();
        }

        if (closeConnectionOnUpdate)
        {
          UpdateCommand.Connection.Close();
        }

        if (closeConnectionOnDelete)
        {
          DeleteCommand.Connection.Close();
        }

        if (closeSelectCommandConnection)
        {
          SelectCommand.Connection.Close();
        }

        // Only the last recorded error is thrown. Errors from earlier rows that were skipped
        // through ContinueUpdateOnError remain only in their RowError.
        if (errUpdate != null)
        {
          throw errUpdate;
        }

        return rowsUpdated;
      }
      finally
      {
        HanaTrace.FunctionScopeLeave();
      }
    }

    /// <summary>
    /// Returns true only when the command has a connection and that connection is currently closed.
    /// </summary>
    private bool CloseCommandConnection(HanaCommand cmd)
    {
      if ((null != cmd) && (null != cmd.Connection) && cmd.Connection.GetConnectionState() == ConnectionState.Closed)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
    /// <summary>
    /// This method fills in the data into an indivisual command from the related DataRow.
    /// </summary>
    private void CopyDataRowToInputParameters(HanaCommand cmd,StatementType stmtType, DataRow row, Hashtable srcColMapToDataCol)
    {
      Debug.Assert(cmd != null);
      Debug.Assert(row != null);
      Debug.Assert(srcColMapToDataCol != null);

      for (int i = 0; i < cmd.Parameters.Count; i++)
      {
        HanaParameter parm = cmd.Parameters[i];
        if (ParameterDirection.Input == parm.Direction ||
            ParameterDirection.InputOutput == parm.Direction)
        {
          if (stmtType == StatementType.Delete)
          {
            // For deletes, the original values are always used, so the rows matched are those that
            // were read, whatever SourceVersion says.
            parm.Value = row[(int)srcColMapToDataCol[parm.SourceColumn], DataRowVersion.Original];
          }
          else
          {
            parm.Value = row[(int)srcColMapToDataCol[parm.SourceColumn], parm.SourceVersion];
          }
        }
      }
    }

    /// <summary>
    /// This method copy the parameter values into the given row's DataColumn.
    /// </summary>
    private void CopyOutputParmsToDataRow(HanaCommand cmd, DataRow row, Hashtable srcColMapToDataCol)
    {
      Debug.Assert(cmd != null);
      Debug.Assert(row != null);
      Debug.Assert(srcColMapToDataCol != null);

      for (int i = 0; i < cmd.Parameters.Count; i++)
      {
        HanaParameter parm = cmd.Parameters[i];
        if (ParameterDirection.Input != parm.Direction)
        {
          // Every parameter that is not pure input, including the return value, is copied to the
          // column mapped from its SourceColumn.
          row[(int)srcColMapToDataCol[parm.SourceColumn]] = parm.Value;
        }
      }
    }

    /// <summary>
    /// This method copy the first record's returned columns's value into the given row's DataColumn.
    /// </summary>
    private void CopyFirstRecordToDataRow(HanaDataReader dataReader, DataRow row, DataTableMapping tm, Hashtable srcColMapToDataCol)
    {
      Debug.Assert(dataReader != null);
      Debug.Assert(row != null);
      Debug.Assert(srcColMapToDataCol != null);

      if (dataReader.Read())
      {
        int srcColIdx;
        for (int colIdx = 0; colIdx < dataReader.FieldCount; colIdx++)
        {
          // Columns are looked up by their name in the returned record. A name that cannot be
          // mapped throws.
          srcColIdx = MapSrcColToDataColumn(dataReader.GetName(colIdx), row.Table, tm, srcColMapToDataCol);
          row[srcColIdx] = dataReader.GetValue(colIdx);
        }
      }
    }

    /// <summary>
    /// This method checks whether a column list contains a given column.
    /// </summary>
    private int FindColumn(DataColumnCollection columns, string colName)
    {
      if (columns != null)
      {
        for (int i = 0; i < columns.Count; i++)
        {
          // The column name match ignores case, so "id" and "ID" resolve to the same column.
          if (String.Equals(columns[i].ColumnName, colName, StringComparison.OrdinalIgnoreCase))
          {
            return i;
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// This method does column mapping between datatable and Hana command(used for update).
    /// </summary>
    private void MapSrcColToDataColumn(HanaCommand cmd, DataTable dataTable, DataTableMapping tm, Hashtable srcColMapToDataCol)
    {
      Debug.Assert(cmd != null);
      Debug.Assert(dataTable != null);
      Debug.Assert(srcColMapToDataCol != null);

      for (int i = 0; i < cmd.Parameters.Count; i++)
      {
        HanaParameter parm = cmd.Parameters[i];
        MapSrcColToDataColumn(parm.SourceColumn, dataTable, tm, srcColMapToDataCol);
      }
    }

    /// <summary>
    /// This method does column mapping between datatable and Hana command(used for update).
    /// </summary>
    private int MapSrcColToDataColumn(string srcCol, DataTable dataTable, DataTableMapping tm, Hashtable srcColMapToDataCol)
    {
      Debug.Assert(srcCol != null && srcCol.Length > 0);
      Debug.Assert(dataTable != null);
      Debug.Assert(srcColMapToDataCol != null);


      int colIndex = -1;
      // Cached results are reused, so a mapping failure for a source column is raised only the
      // first time that column is seen.
      if (srcColMapToDataCol.Contains(srcCol))
      {
        colIndex = (int)srcColMapToDataCol[srcCol];
      }
      else
      {
        // check this source column mapping to current considering tableMapping & dataTable
        string dstCol;

        // Change source column name into dataset column name
        if ( tm != null && tm.ColumnMappings.Contains(srcCol))
        {
          dstCol = tm.ColumnMappings[srcCol].DataSetColumn;
        }
        else
        {
          // Both Ignore and Error raise an exception here. Updates cannot skip an unmapped
          // parameter column.
          if (MissingMappingAction.Passthrough == MissingMappingAction)
          {
            dstCol = srcCol;
          }
          else
          {
            InvalidOperationException exc = new InvalidOperationException(HanaRes.GetString(11025, srcCol));
            HanaTrace.Exception(exc);
            throw exc;
          }
        }

        int columnIndex = FindColumn(dataTable.Columns, dstCol);
        if ( columnIndex >= 0 )
        {
          colIndex = dataTable.Columns[columnIndex].Ordinal;
          srcColMapToDataCol[srcCol] = colIndex;
        }
        else
        {
          InvalidOperationException exc = new InvalidOperationException(
                HanaRes.GetString(11022, dstCol, dataTable.TableName, srcCol));
          HanaTrace.Exception(exc);
          throw exc;
        }
      }

      return colIndex;
    }

    /// <summary>
    /// This method executes the bacthed inserts for a single "insert" command and for each row in the batch updates
    /// the DataRows's, to which the command belongs, state, calls related event, etc.
    /// </summary>
    /// <returns>
    /// Number of rows updated.
    /// </returns>
    private int SendBatchedInserts(Hashtable srcColMapToDataCol, ref Exception updateEx, DataTableMapping tableMapping)
    {
      int rowsAffected = 0;
      int rows = 0;
      // Slices are sent until the cursor reaches the end of the queue, or the loop exits early
      // via break.
      while (_currentBatchCommand < _batchInsertCommands.Count)
      {
        DataRow lastRow = null;
        int sliceStart = _currentBatchCommand;

        // First: execute the current batch
        try
        {
          rows = ExecuteBatch(srcColMapToDataCol, out lastRow);
          rowsAffected += rows;
          if (AcceptChangesDuringUpdate)
          {
            for (int k = sliceStart; k < _currentBatchCommand; k++)
            {
              _batchInsertCommands[k].Row.AcceptChanges();
            }
          }
        }
        catch (Exception e)
        {
          // If ExecuteBatch throws, the cursor is moved past the failed slice, so the loop still
          // reaches the end of the queue.
          updateEx = e;
          _currentBatchCommand = Math.Min(sliceStart + UpdateBatchSize, _batchInsertCommands.Count);
          lastRow = _batchInsertCommands[_currentBatchCommand - 1].Row;
        }

        // With no RowUpdated handler, the first failure stops the loop unless
        // ContinueUpdateOnError is set.
        if ((RowUpdated == null) && (updateEx != null) && (!this.ContinueUpdateOnError))
        {
          break;
        }

        // Second: call UpdatedEvent if it is not null
        if (RowUpdated != null)
        {
          // The event carries the last row of the slice and the adapter's InsertCommand, even when
          // the queued rows came from the command builder.
          HanaRowUpdatedEventArgs updatedEvent = new HanaRowUpdatedEventArgs(lastRow, this.InsertCommand, StatementType.Insert, tableMapping);
          updatedEvent.Status = (updateEx == null) ? UpdateStatus.Continue : UpdateStatus.ErrorsOccurred;
          updatedEvent.Errors = updateEx;
          updatedEvent._recordsAffected = rows;

          RowUpdated(this, updatedEvent);
          // Skipping the remaining rows drops any unsent slices. TerminateBatching then clears
          // them.
          if (UpdateStatus.SkipAllRemainingRows == updatedEvent.Status)
          {
            updateEx = null;
            break;
          }
          else if (UpdateStatus.ErrorsOccurred == updatedEvent.Status)
          {
            if (null != updatedEvent.Errors)
            {
              updateEx = updatedEvent.Errors;
            }
            else
            {
              updateEx = new DataException(HanaRes.GetString(11030, "RowUpdatedEvent"));
              // RowError is set on the slice's last row only, and only when the handler gave no
              // exception of its own.
              lastRow.RowError = updateEx.Message;
            }

            // With ContinueUpdateOnError set, the loop goes on with the next slice.
            if (!ContinueUpdateOnError)
            {
              // Exit
              break;
            }
          }
        }
      }

      // The queue and the cursor are cleared on every exit path through here, so the adapter
      // starts the next Update with an empty batch.
      TerminateBatching();
      return rowsAffected;
    }
    #endregion
  }
}
