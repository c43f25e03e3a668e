/*
 * Implements a database command whose work is done by a native client library through P/Invoke,
 * picking the 64-bit or 32-bit entry points from IntPtr.Size. Changing CommandText, CommandType or
 * Connection calls Unprepare, which drops the native statement handle in _idCmd. The synchronous
 * paths (_ExecuteReader, _ExecuteNonQuery) validate, prepare lazily, pass the input values, call
 * native execute, re-prepare and retry when the call returns -1, copy output values back through
 * GetParameterValues, and wrap any result handle in a HanaDataReader. ExecuteNonQuery and
 * ExecuteReaderBatch recognise command texts wrapped in marker strings and split them into several
 * sub-commands run under a lock on the connection. The Begin/End pairs share _currentAsyncResult,
 * the _asyncController event and the connection's AsyncCommand slot, and a native callback
 * releases the End call.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
namespace Sap.Data.Hana
{
	/// <summary>
	/// Each instance holds at most one native statement handle, plus the parameter name lists from
	/// its last prepare. _isExecuting guards against overlapping executions on the same instance.
	/// </summary>
	public sealed class HanaCommand : DbCommand, System.ICloneable
	{
		public HanaCommand()
		{
			// Init must run before any property is set, because the CommandText setter calls
			// _cmdText.Equals, and Init (through Fini) is what makes _cmdText an empty string
			// instead of null.
			Init();
		}

		public HanaCommand(string cmdText)
		{
			Init();
			// Set through the property, so the CREATE TABLE rewrite and the hash reset apply to
			// text passed to the constructor.
			CommandText = cmdText;
		}

		public HanaCommand(string cmdText, HanaConnection connection)
		{
			Init();
			CommandText = cmdText;
			// Going through the property runs Unprepare, which resets the name lists and the
			// prepare flags on the fresh instance.
			Connection = connection;
		}

		public HanaCommand(string cmdText, HanaConnection connection, HanaTransaction transaction)
		{
			Init();
			CommandText = cmdText;
			Connection = connection;
			Transaction = transaction;
		}

		/// <summary>
		/// Defaults to an empty parameter collection; only the two-argument form with true copies
		/// parameters.
		/// </summary>
		internal HanaCommand(HanaCommand other) : this(other, false)
		{
		}

		/// <summary>
		/// Copies the settings and the native statement id of other, so both instances then hold
		/// the same id. Parameters are copied only when copyParms is true, and each one is wrapped
		/// in a new HanaParameter so that the two collections do not share parameter objects.
		/// </summary>
		internal HanaCommand(HanaCommand other, bool copyParms)
		{
			Init();

			_timeout = other._timeout;
			_conn = other._conn;
			_asaTran = other._asaTran;
			_cmdType = other._cmdType;
			_updatedRowSrc = other._updatedRowSrc;
			_isExecuting = other._isExecuting;
			// This replaces the collection Init created, so the new collection is owned by this
			// instance and starts empty.
			_parms = new HanaParameterCollection(this);
			_statementHash = "";

			CommandText = other._cmdText;
			// Assigned only after CommandText, because the setter's Unprepare frees whatever
			// handle this instance holds at that moment. Assigned earlier, a text different from
			// the initial empty string would free the handle that other still uses.
			_idCmd = other._idCmd;

			if (copyParms)
			{
				for (int i = 0; i < other._parms.Count; i++)
				{
					HanaParameter p = other._parms[i];
					_parms.Add(new HanaParameter(p));
				}
			}
		}

		/// <summary>
		/// Passes false, so only the async event is closed and the connection slot released.
		/// FreeCommand and Fini run only on an explicit Dispose.
		/// </summary>
		~HanaCommand()
		{
			Dispose(false);
		}

		/// <summary>
		/// Builds the copy through the public setters, so setter rules such as the CREATE TABLE
		/// rewrite apply again. Unlike the copy constructor, it shares no native handle: the clone
		/// starts unprepared. Each parameter is copied through its own ICloneable.Clone.
		/// </summary>
		object ICloneable.Clone()
		{
			HanaCommand clone = new HanaCommand();
			clone.CommandType = this.CommandType;
			clone.CommandText = this.CommandText;
			clone.CommandTimeout = this.CommandTimeout;
			clone.Connection = this.Connection;
			clone.Transaction = this.Transaction;
			clone.UpdatedRowSource = this.UpdatedRowSource;
			clone.DesignTimeVisible = this.DesignTimeVisible;
			clone.IsGeneratedByEF = this.IsGeneratedByEF;

			foreach (var parm in this.Parameters)
			{
				((DbParameterCollection)clone.Parameters).Add((parm as ICloneable).Clone());
			}

			return clone;
		}

		protected override void Dispose(bool disposing)
		{
			// Runs on every call, even a repeated Dispose, so a disposed command never keeps the
			// connection's async slot.
			ResetAsyncCommand();

			if (!_disposed)
			{
				try
				{
					if (_asyncController != null)
					{
						_asyncController.Close();
					}

					// FreeCommand(true) can throw a native error. In that case _disposed stays
					// false, but the finally block still calls the base Dispose.
					if (disposing)
					{
						FreeCommand(true);
						Fini();
					}

					// Indicate that the instance has been disposed.
					_disposed = true;
				}
				finally
				{
					// Call base class implementation.
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		/// Releases the native statement and zeroes _idCmd so that a second call does nothing
		/// native. Pass checkException false when already unwinding from another exception: the
		/// native error is then only released, not thrown, so the first exception is the one that
		/// escapes.
		/// </summary>
		private void FreeCommand(bool checkException)
		{
			if (HanaUtility.IsValidId(_idCmd))
			{
				int error;
				// An 8-byte pointer means a 64-bit process. Every native call in this class picks
				// the matching 64-bit or 32-bit entry point the same way.
				if (IntPtr.Size == 8)
				{
					error = PInvokeMethods64.HanaCommand_Fini(_idCmd);
				}
				else
				{
					error = PInvokeMethods32.HanaCommand_Fini(_idCmd);
				}

				if (checkException)
				{
					HanaException.CheckException(error);
				}
				else
				{
					HanaException.FreeException(error);
				}

				_idCmd = 0;
			}
		}

		// Return true if this command has been canceled.
		private bool IsCommandCanceled(HanaException ex)
		{
			// Only Cancel as error -299, other errors is only critical for client to judge.
			if (ex.Errors[0].NativeError == -299)
				return true;
			return false;
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="RecordsAffected"]/*'/>
		internal int RecordsAffected
		{
			get
			{
				// Written by reference by each native execute and End call, so it holds the count
				// from the most recent completed execution.
				return _recordsAffected;
			}
		}

		/// <summary>
		/// Clearing the weak reference is what lets CheckExistingDataReader allow the next
		/// execution on this command.
		/// </summary>
		internal void DataReaderClosed()
		{
			_wrReader = null;
		}

		private void CheckExistingDataReader()
		{
			// You cannot call ExecuteReader while an existing reader is active.
			if (_wrReader != null)
			{
				// Read through a weak reference: a reader that was collected without being closed
				// no longer blocks execution.
				var reader = (HanaDataReader)_wrReader.Target;
				if (reader != null)
				{
					throw new System.InvalidOperationException(HanaRes.GetString(17931));
				}
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="CommandText"]/*'/>
		public override string CommandText
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_CommandText|API>", _objectId);
				return _cmdText;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_CommandText|API>", _objectId);

				// Compared before the value is stored. Setting the same text keeps the prepared
				// statement, while any different text, including null, discards it.
				if (!_cmdText.Equals(value))
				{
					Unprepare();
				}

				// Null is stored as an empty string, so _cmdText is never null for the string
				// calls made elsewhere.
				_cmdText = value == null ? "" : value;

				// For example, "create table T (c nvarchar(-1))" is stored as "create table T (c
				// nclob)".
				if (IsCreateTableStmt(_cmdText))
					_cmdText = ModifyCreateTableStmt(_cmdText);

				// Clears the cached hash so StatementHash recomputes it from the new text on its
				// next read.
				_statementHash = "";
			}
		}

        /// <summary>
        /// Returns the MD5 of the UTF-8 command text as 32 lowercase hex characters, cached until
        /// CommandText changes. Empty text yields an empty string. If hashing throws, the result is
        /// an empty string and the hash is attempted again on the next read.
        /// </summary>
        public string StatementHash
        {
            get
            {
                HanaTrace.PropertyCall("<HanaCommand.get_StatementHash|API>", _objectId);

                if (!string.IsNullOrEmpty(_statementHash))
                    return _statementHash;

                if (!string.IsNullOrEmpty(_cmdText))
                {
                    try
                    {
                        using (var md5Hash = MD5.Create())
                        {
                            StringBuilder sBuilder = new StringBuilder();
                            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(_cmdText));

                            // Loop through each byte of the hashed data and format each one as a hexadecimal string
                            for (int i = 0; i < data.Length; i++)
                            {
                                // "x2" writes each byte as two lowercase hex digits, so the
                                // 16-byte MD5 becomes 32 characters, for example byte 10 becomes
                                // "0a".
                                sBuilder.Append(data[i].ToString("x2"));
                            }

                            _statementHash = sBuilder.ToString();
                        }
                    }
                    catch
                    {
                        // Ignore for FIPS enabled scenario
                    }
                }

                return _statementHash;
            }
        }

        /// <summary>
        /// Matches case-insensitively, with any leading whitespace and any whitespace after CREATE.
        /// "CREATE TABLE" followed by a space matches, but "CREATE COLUMN TABLE" does not, and
        /// neither does "CREATE\tTABLE", because the prefix requires a literal space after CREATE.
        /// </summary>
        private static bool IsCreateTableStmt(string sql)
        {
            if (!string.IsNullOrEmpty(sql))
            {
                sql = sql.TrimStart();
                var prefix = "CREATE ";
                if (sql.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    var remainingText = sql.Substring(prefix.Length).TrimStart();
                    var sql2 = "TABLE ";
                    if (remainingText.StartsWith(sql2, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Rewrites column types declared with a length of -1 in 'CREATE TABLE' statements
        /// (nvarchar(-1), varbinary(-1), varchar(-1)) to the matching LOB types.
        /// </summary>
        private static string ModifyCreateTableStmt(string sql)
        {
            // The pattern matches the type name, optional whitespace, an opening parenthesis, -1
            // with optional spaces around the minus and the digit, and a closing parenthesis. For
            // example, "VARCHAR ( - 1 )" becomes "clob".
            var patternPattern = "({0}(\\s)*\\((\\s)*-(\\s)*1(\\s)*\\))";
            var patternTypesNonLob = new[] { "nvarchar", "varbinary", "varchar" };
            var patternTypesLob = new[] { "nclob", "blob", "clob" };
            // The two arrays are parallel by index: nvarchar becomes nclob, varbinary becomes blob
            // and varchar becomes clob. The pattern has no word boundary, so nvarchar is listed
            // before varchar to be rewritten first.
            for (int i = 0; i < patternTypesNonLob.Length; i++)
            {
                sql = Regex.Replace(sql, string.Format(patternPattern, patternTypesNonLob[i]), patternTypesLob[i], RegexOptions.IgnoreCase);
            }
            return sql;
        }

        internal bool IsGeneratedByEF
		{
			get
			{
				// Within this class the flag is only read by Clone, which carries it over to the
				// copy.
				return _isGeneratedByEF;
			}
			set
			{
				_isGeneratedByEF = value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="CommandTimeout"]/*'/>
		public override int CommandTimeout
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_CommandTimeout|API>", _objectId);
				return _timeout;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_CommandTimeout|API>", _objectId);

				// Negative values are rejected before any state changes. Zero is accepted and
				// passed to the native execute calls like any other value.
				if (value < 0)
				{
					var exception = new ArgumentException(HanaRes.GetString(10995, value.ToString()), "value");
					HanaTrace.Exception(exception);
					throw exception;
				}

				_timeout = value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ResetCommandTimeout"]/*'/>
		public void ResetCommandTimeout()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.ResetCommandTimeout|API>", _objectId,
						  		new string[] { });
				// Sets the same default that Fini assigns.
				_timeout = 0;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="CommandType"]/*'/>
		public override CommandType CommandType
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_CommandType|API>", _objectId);
				return _cmdType;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_CommandType|API>", _objectId);

				// Rejected before Unprepare runs, so a failed set leaves both the previous type
				// and the prepared statement intact.
				if (value == CommandType.TableDirect)
				{
					var exception = new ArgumentException(HanaRes.GetString(10996, "CommandType.TableDirect"), "value");
					HanaTrace.Exception(exception);
					throw exception;
				}

				// The type decides the SQL that GetSQLCommand builds (a stored procedure name is
				// wrapped in CALL), so a change invalidates the prepared statement.
				if (_cmdType != value)
				{
					Unprepare();
				}

				_cmdType = value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Connection"]/*'/>
		protected override DbConnection DbConnection
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_DbConnection|API>", _objectId);
				return _conn;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_DbConnection|API>", _objectId);

				// Compared by reference. A statement prepared against the old connection's id
				// cannot be reused on a different one. Null is accepted here; execution then fails
				// in CheckConnection.
				if (_conn != value)
				{
					Unprepare();
				}
				_conn = (HanaConnection)value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Connection"]/*'/>
		public HanaConnection Connection
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_Connection|API>", _objectId);
				// The public property routes through DbConnection, so tracing and the Unprepare
				// logic live in one setter.
				return (HanaConnection)DbConnection;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_Connection|API>", _objectId);
				DbConnection = (DbConnection)value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="DesignTimeVisible"]/*'/>
		public override bool DesignTimeVisible
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_DesignTimeVisible|API>", _objectId);
				return _designTimeVisible;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_DesignTimeVisible|API>", _objectId);
				_designTimeVisible = value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Parameters"]/*'/>
		protected override DbParameterCollection DbParameterCollection
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_DbParameterCollection|API>", _objectId);
				// The same collection instance lives for the command's whole life after
				// construction; Fini nulls it on Dispose.
				return _parms;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Parameters"]/*'/>
		public HanaParameterCollection Parameters
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_Parameters|API>", _objectId);
				return (HanaParameterCollection)DbParameterCollection;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Transaction"]/*'/>
		protected override DbTransaction DbTransaction
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_DbTransaction|API>", _objectId);
				return _asaTran;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_DbTransaction|API>", _objectId);
				// Setting the transaction does not unprepare. Validate checks at execution time
				// that it belongs to this command's connection.
				_asaTran = (HanaTransaction)value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="Transaction"]/*'/>
		public HanaTransaction Transaction
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_Transaction|API>", _objectId);
				return (HanaTransaction)DbTransaction;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_Transaction|API>", _objectId);
				DbTransaction = (DbTransaction)value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="UpdatedRowSource"]/*'/>
		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				HanaTrace.PropertyCall("<HanaCommand.get_UpdatedRowSource|API>", _objectId);
				return _updatedRowSrc;
			}
			set
			{
				HanaTrace.PropertyCall("<HanaCommand.set_UpdatedRowSource|API>", _objectId);
				_updatedRowSrc = value;
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="CreateDbParameter"]/*'/>
		protected override DbParameter CreateDbParameter()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.CreateDbParameter|API>", _objectId,
						  		new string[] { });
				// The parameter is not attached to this command; the caller still has to add it to
				// Parameters.
				return new HanaParameter();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="CreateParameter"]/*'/>
		public HanaParameter CreateParameter()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.CreateParameter|API>", _objectId,
						  		new string[] { });
				return (HanaParameter)CreateDbParameter();
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ExecuteDbDataReader"]/*'/>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.ExecuteDbDataReader|API>", _objectId,
						  		new string[] { "behavior" });
				// The base ExecuteReader overloads and both public ones end here, so the marker
				// handling in ExecuteReaderBatch applies to all of them.
				return ExecuteReaderBatch(behavior);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ExecuteReader"]/*'/>
		public HanaDataReader ExecuteReader()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.ExecuteReader|API>", _objectId,
						  		new string[] { });
				return ExecuteReaderBatch(CommandBehavior.Default);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ExecuteReader2"]/*'/>
		public HanaDataReader ExecuteReader(CommandBehavior behavior)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.ExecuteReader|API>", _objectId,
						  		new string[] { "behavior" });
				// Routed through ExecuteDbDataReader, so this overload records two trace scopes.
				return (HanaDataReader)ExecuteDbDataReader(behavior);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <summary>
		/// Checks the connection, then holds a lock on the connection object for the whole call,
		/// including the sub-commands it may create. The text takes one of three forms: an insert
		/// followed by a query, a statement followed by a follow-up query, or plain text.
		/// </summary>
		private HanaDataReader ExecuteReaderBatch(CommandBehavior behavior)
		{
			CheckConnection();

			lock (_conn)
			{
				// Form "<insert><INSERT_RETURN_SQL_BEGIN><query><INSERT_RETURN_SQL_END>". The
				// insert runs with this command's parameters, then a reader over the query is
				// returned. Because of the > 0 test, a begin marker at index 0 (an empty insert
				// part) falls through to the other forms.
				int beginReturnPoint = _cmdText.IndexOf("<INSERT_RETURN_SQL_BEGIN>");
				if (beginReturnPoint > 0 && _cmdText.EndsWith("<INSERT_RETURN_SQL_END>"))
				{
					string insertSql = _cmdText.Substring(0, beginReturnPoint);
					using (HanaCommand insertCommand = new HanaCommand(insertSql, _conn, _conn.Transaction))
					{
						foreach (HanaParameter parm in Parameters)
						{
							// The same parameter objects, not copies, are added to the insert
							// command's collection.
							insertCommand.Parameters.Add(parm);
						}
						insertCommand.ExecuteNonQuery();
					}

					// The length is the total minus the insert part and both marker lengths, which
					// is exactly the query between the markers, since EndsWith placed the end
					// marker last. Example: a 20-character insert, the 25-character begin marker,
					// a 10-character query and the 23-character end marker make 78 characters; 78
					// − 20 − 25 − 23 = 10.
					string currentIdSql = _cmdText.Substring(beginReturnPoint + "<INSERT_RETURN_SQL_BEGIN>".Length,
						_cmdText.Length - insertSql.Length - "<INSERT_RETURN_SQL_BEGIN>".Length - "<INSERT_RETURN_SQL_END>".Length);
					// Both sub-commands take the connection's current transaction, not this
					// command's Transaction property, and the query runs with no parameters.
					HanaCommand idCommand = new HanaCommand(currentIdSql, _conn, _conn.Transaction);

					return idCommand.ExecuteReader();
				}
				else
				{
					// Form "<statement><EFCORE_RETURN_SQL_BEGIN><query><EFCORE_RETURN_SQL_END>".
					// Anything after the end marker is ignored. The statement runs as a non-query,
					// and its count may feed the follow-up query below.
					beginReturnPoint = _cmdText.IndexOf("<EFCORE_RETURN_SQL_BEGIN>");
					int endReturnPoint = _cmdText.IndexOf("<EFCORE_RETURN_SQL_END>");
					if (beginReturnPoint > 0 && endReturnPoint > 0)
					{
						string efcoreSql = _cmdText.Substring(0, beginReturnPoint);
						HanaCommand efcoreCommand = new HanaCommand(efcoreSql, _conn, _conn.Transaction);
						foreach (HanaParameter parm in Parameters)
						{
							// A parameter is copied only if its Value is not null and its name
							// occurs in the statement after position 0. DBNull.Value is not null,
							// so DBNull-valued parameters are copied. A leading ':' is stripped
							// from the copy's name, so ":p0" is added as "p0".
							if (parm.Value != null && efcoreSql.IndexOf(parm.ParameterName) > 0)
							{
								var newParm = new HanaParameter(parm);
								if (newParm.ParameterName.StartsWith(":")) {
									newParm.ParameterName = newParm.ParameterName.Substring(1);
								}
								efcoreCommand.Parameters.Add(newParm);
							}
						}
						int result;
						try
						{
							result = efcoreCommand.ExecuteNonQuery();
						}
						finally
						{
							// Disposed in finally, so the native handle is released even if the
							// non-query throws.
							efcoreCommand.Dispose();
						}

						// The length is end − begin − begin-marker length, which is the text
						// strictly between the markers; it is trimmed for the exact comparison
						// below.
						string currentEfcoreSql = _cmdText.Substring(beginReturnPoint + "<EFCORE_RETURN_SQL_BEGIN>".Length,
							endReturnPoint - beginReturnPoint - "<EFCORE_RETURN_SQL_BEGIN>".Length);
						currentEfcoreSql = currentEfcoreSql.Trim();
						HanaCommand currentEfcoreCommand = new HanaCommand(currentEfcoreSql, _conn, _conn.Transaction);
                        
						// Case-sensitive exact match. For this row-count query, the count from the
						// statement above is substituted as a literal: 3 gives "SELECT 3 FROM
						// DUMMY", and 0 gives "SELECT 0 FROM DUMMY WHERE (1 = 0)", which returns
						// an empty result set.
						if (currentEfcoreSql.Equals("SELECT ::ROWCOUNT FROM DUMMY"))
						{
							currentEfcoreCommand.CommandText = string.Format("SELECT {0} FROM DUMMY", result);
							if (result == 0)
                          		  currentEfcoreCommand.CommandText += " WHERE (1 = 0)";//Select nothing
						}
						else 
						{
							// Any other follow-up query receives filtered copies of the parameters
							// under the same rules as the statement.
							foreach (HanaParameter parm in Parameters)
							{
								if (parm.Value != null && currentEfcoreSql.IndexOf(parm.ParameterName) > 0)
								{
									var newParm = new HanaParameter(parm);
									if (newParm.ParameterName.StartsWith(":")) {
										newParm.ParameterName = newParm.ParameterName.Substring(1);
									}
									currentEfcoreCommand.Parameters.Add(newParm);
								}
							}
						}

						return currentEfcoreCommand.ExecuteReader();
					}
					else
					{
						// Plain text: neither the scalar nor the async flag is set, and the
						// caller's behaviour is passed through.
						return _ExecuteReader(behavior, false, false);
					}
				}
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteReader"]/*'/>
		public IAsyncResult BeginExecuteReader()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteReader|API>", _objectId,
						  		new string[] { });
				// Every BeginExecuteReader overload ends in the four-argument form, with a null
				// callback, null state or CommandBehavior.Default filled in.
				return BeginExecuteReader((AsyncCallback)null, null, CommandBehavior.Default);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteReader2"]/*'/>
		public IAsyncResult BeginExecuteReader(CommandBehavior behavior)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteReader|API>", _objectId,
						  		new string[] { "behavior" });
				return BeginExecuteReader((AsyncCallback)null, null, behavior);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteReader3"]/*'/>
		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object stateObject)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteReader|API>", _objectId,
						  		new string[] { "callback", "stateObject" });
				return BeginExecuteReader(callback, stateObject, CommandBehavior.Default);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteReader4"]/*'/>
		public IAsyncResult BeginExecuteReader(AsyncCallback callback, object stateObject, CommandBehavior behavior)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteReader|API>", _objectId,
						  		new string[] { "callback", "stateObject", "behavior" });
				// CheckAsyncNotExecuting rejects a second Begin on this command, and
				// CheckNoExistingAsyncCmd rejects any async command already pending on the
				// connection, so there is at most one per connection.
				CheckAsyncNotExecuting();
				CheckNoExistingAsyncCmd();

				if (_asyncController == null)
				{
					// Created once and reused. Being auto-reset, each WaitOne in an End call
					// consumes exactly one Set from AsyncCallBack.
					_asyncController = new AutoResetEvent(false);
				}
				// Must exist before _ExecuteReader runs, because that method stores the parameter
				// descriptors and the behaviour in it for EndExecuteReader.
				_currentAsyncResult = new AsyncCommandResult(callback, stateObject, AsyncCommandType.ExecuteReader);
				_conn.AsyncCommand = this;
				try
				{
					// With isBeginExecuteReader true, _ExecuteReader only starts the native
					// execution and returns null; the reader is built in EndExecuteReader.
					_ExecuteReader(behavior, false, true);
				}
				catch (Exception)
				{
					// Clears every piece of async state, so a later Begin is not rejected by the
					// checks above.
					ResetAsyncCommand();
					_currentAsyncResult = null;
					_isExecuting = false;
					throw;
				}

				return _currentAsyncResult;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="EndExecuteReader"]/*'/>
		public HanaDataReader EndExecuteReader(IAsyncResult asyncResult)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.EndExecuteReader|API>", _objectId,
						  		new string[] { "asyncResult" });
				// Throws for a null, missing, foreign or wrong-kind result before blocking on the
				// event.
				CheckAsyncResult(asyncResult, AsyncCommandType.ExecuteReader);

				_asyncController.WaitOne(); // wait for cancel or finish
				int parmCount = 0;
				unsafe
				{
					IntPtr pOutputValues = IntPtr.Zero;
					int hdrCmd = 0;
					try
					{
						int error;
						if (IntPtr.Size == 8)
						{
							// Gets the output values, the result handle and the row count for the
							// command pending on this connection.
							error = PInvokeMethods64.HanaCommand_EndExecuteReader(
								_conn.InternalConnection.ConnectionId, ref parmCount, ref pOutputValues, ref hdrCmd, ref _recordsAffected);
						}
						else
						{
							error = PInvokeMethods32.HanaCommand_EndExecuteReader(
								_conn.InternalConnection.ConnectionId, ref parmCount, ref pOutputValues, ref hdrCmd, ref _recordsAffected);
						}

						if (HanaException.IsException(error))
						{
							var exception = HanaException.CreateInstance(error);
							HanaTrace.Exception(exception);
							throw exception;
						}
						// Cancel clears _isExecuting. A cancelled execution returns no reader, but
						// the finally block still frees everything.
						if (!_isExecuting)
						{
							return null; // cancel executing
						}

						GetParameterValues(parmCount, pOutputValues);

						if (HanaUtility.IsValidId(hdrCmd))
						{
							// has result set
							HanaDataReader reader = new HanaDataReader(
							_conn, _currentAsyncResult.Behavior, hdrCmd, _recordsAffected, this, false);
							return reader;
						}
						else
						{
							// Readers made here are not stored in _wrReader, so
							// CheckExistingDataReader does not block on readers from the async
							// path.
							HanaDataReader reader = new HanaDataReader(
							_conn, _currentAsyncResult.Behavior, hdrCmd, _recordsAffected, this, true);
							return reader;
						}
					}
					finally
					{
						// Frees the descriptors allocated in Begin and the statement handle, and
						// clears the execution state, in every outcome including an error.
						_parms.FreeParameterInfo(_currentAsyncResult.ParmCount, (HanaParameterDM*)_currentAsyncResult.ParmsDM.ToPointer());
						FreeCommand(true);
						_isExecuting = false;
						_currentAsyncResult = null;
					}
				}
			}
			finally
			{
				// Releases the connection's async slot even when the End call throws.
				ResetAsyncCommand();
				HanaTrace.FunctionScopeLeave();
			}
		}

		private void ResetAsyncCommand()
		{
			// Only clears the slot when this command owns it, so resetting one command never
			// releases another command's pending async call.
			if (_conn != null && _conn.AsyncCommand == this)
			{
				_conn.AsyncCommand = null;
			}
		}

		/// <summary>
		/// Execute the query using dummy parameter values, used for schema retrieval.
		/// </summary>
		internal HanaDataReader ExecuteReaderForSchema()
		{
			// Runs the command with CommandBehavior.SchemaOnly. If the collection is empty, a
			// stored procedure gets derived parameters and text gets fifty VarChar placeholders
			// named p0 to p49, all set to DBNull; those are removed afterwards. Existing
			// parameters are used as they are. Any exception is held until the state is restored,
			// then traced and rethrown.
			int originalParmCount = _parms.Count;
			Exception dummyParmException = null;
			HanaDataReader reader = null;

			try
			{
				// Makes GetParameterValues skip writing native outputs into the parameters; the
				// native values are still freed.
				_getOutputParms = false;

				// If there is no parameter in the command's parameter collection,
				// create dummy parameters.
				if (originalParmCount == 0)
				{
					if (CommandType == CommandType.StoredProcedure)
					{
						HanaCommandBuilder.DeriveParameters(this);
					}
					else
					{
						for (int i = 0; i < 50; i++)
						{
							_parms.Add("p" + i.ToString(), HanaDbType.VarChar);
						}
					}

					// Set value of all the parameters to system.DBNull.Value
					for (int i = 0; i < _parms.Count; i++)
					{
						HanaParameter parm = _parms[i];
						parm.Value = System.DBNull.Value;
					}
				}

				reader = _ExecuteReader(CommandBehavior.SchemaOnly, false, false);
			}
			catch (Exception ex)
			{
				dummyParmException = ex;
			}
			finally
			{
				// Restored in finally, so later executions copy output values again even if the
				// schema run failed.
				_getOutputParms = true;

				if (originalParmCount == 0)
				{
					// Removes the derived or placeholder parameters, leaving the collection empty
					// as the caller left it.
					_parms.Clear();
				}
			}

			if (dummyParmException != null)
			{
				HanaTrace.Exception(dummyParmException);
				throw dummyParmException;
			}

			return reader;
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="Prepare"]/*'/>
		public override void Prepare()
		{
			// _exeMethodName is set first so Validate's messages name Prepare.
			// CheckAlreadyExecuting sets _isExecuting, and the inner finally clears it whether
			// validation or preparation fails.
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.Prepare|API>", _objectId,
						  		new string[] { });

				_exeMethodName = "Prepare";
				CheckAlreadyExecuting();
				try
				{
					CheckExistingDataReader();
					Validate();
					_Prepare();
				}
				finally
				{
					_isExecuting = false;
				}
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <summary>
		/// Builds the SQL with GetSQLCommand, frees any old handle and prepares a new one from the
		/// current parameter descriptors. The native side reports whether the statement uses named
		/// parameters and fills three name buffers.
		/// </summary>
		unsafe private void _Prepare()
		{
			int error;
			int nCount = 0;
			string sqlCmd = GetSQLCommand();
			// Fixed 4096-byte buffers into which the native prepare writes the all/input/output
			// parameter name lists; GetParameterNames reads them back.
			byte[] pParmNames = new byte[4096];
			byte[] pInputParmNames = new byte[4096];
			byte[] pOutputParmNames = new byte[4096];

			HanaParameterDM* pParmsDM = null;

			try
			{
				// Cleared first, so a failed prepare leaves the command unprepared and the next
				// execution prepares again.
				_isPrepared = false;
				FreeCommand(true);
				// The descriptors are freed in finally, whether the native prepare succeeds or
				// fails.
				_parms.GetParameterInfo(out nCount, &pParmsDM, false, false, null);

				byte[] sqlCmdBytes = System.Text.Encoding.UTF8.GetBytes(sqlCmd);
				// One byte longer than the encoded text, ending in 0, for the native side. The
				// size counts bytes, not characters: "SELECT 'é'" is 10 characters but 11 UTF-8
				// bytes, so the buffer holds 12.
				byte[] sqlCmdBuffer = new byte[sqlCmdBytes.Length + 1];
				sqlCmdBytes.CopyTo(sqlCmdBuffer, 0);
				sqlCmdBuffer[sqlCmdBuffer.Length - 1] = 0;

				// Each fixed block pins its array for the duration of the native call so the
				// garbage collector cannot move it.
				fixed (byte* pSqlCmdBuffer = sqlCmdBuffer)
				{
					fixed (byte* ptrParmNames = pParmNames)
					{
						fixed (byte* ptrInputParmNames = pInputParmNames)
						{
							fixed (byte* ptrOutputParmNames = pOutputParmNames)
							{
								if (IntPtr.Size == 8)
								{
									error = PInvokeMethods64.HanaCommand_Prepare(
										ref _idCmd,
										_conn.InternalConnection.ConnectionId,
										(IntPtr)pSqlCmdBuffer,
										nCount,
										(IntPtr)pParmsDM,
										ref _namedParms,
										(IntPtr)ptrParmNames,
										(IntPtr)ptrInputParmNames,
										(IntPtr)ptrOutputParmNames);
								}
								else
								{
									error = PInvokeMethods32.HanaCommand_Prepare(
										ref _idCmd,
										_conn.InternalConnection.ConnectionId,
										(IntPtr)pSqlCmdBuffer,
										nCount,
										(IntPtr)pParmsDM,
										ref _namedParms,
										(IntPtr)ptrParmNames,
										(IntPtr)ptrInputParmNames,
										(IntPtr)ptrOutputParmNames);
								}
								HanaException.CheckException(error);
							}
						}
					}
				}

				// The name lists are refreshed only for named-parameter statements; with
				// _namedParms false, GetParameterValues takes its positional path.
				if (_namedParms)
				{
					_allParmNames = GetParameterNames(pParmNames);
					_inParmNames = GetParameterNames(pInputParmNames);
					_outParmNames = GetParameterNames(pOutputParmNames);
				}

				// Both flags change only after a successful prepare; the execute paths read them
				// to skip re-preparing.
				_parmChanged = false;
				_isPrepared = true;
			}
			catch (Exception ex)
			{
				// Frees without throwing, so a second native error cannot replace the original
				// exception.
				FreeCommand(false);
				throw ex;
			}
			finally
			{
				_parms.FreeParameterInfo(nCount, pParmsDM);
			}
		}

		/// <summary>
		/// Called by the CommandText, CommandType and Connection setters and by the async Begin
		/// paths. Marking parameters as changed and unvalidated forces the next synchronous
		/// execution through Validate's parameter checks and through _Prepare.
		/// </summary>
		private void Unprepare()
		{
			_namedParms = false;
			_allParmNames = new string[] { };
			_inParmNames = new string[] { };
			_outParmNames = new string[] { };

			FreeCommand(true);
			_parmChanged = true;
			_parmValidated = false;
			_isPrepared = false;
		}

		internal void NotifyParameterChange()
		{
			// Makes the next synchronous execution call _Prepare and recheck output parameter
			// sizes in Validate.
			_parmChanged = true;
		}

		/// <summary>
		/// Splits the native name list on tabs; for example "a\tb" gives ["a", "b"]. An empty list
		/// gives an empty array instead of an array holding one empty string.
		/// </summary>
		unsafe private string[] GetParameterNames(byte[] arParmNames)
		{
			fixed (byte* ptrParmNames = arParmNames)
			{
				string strParmName = HanaUtility.GetStringFromUtf8(ptrParmNames);
				string[] names;
				if (strParmName.Length > 0)
				{
					names = strParmName.Split('\t');
				}
				else
				{
					names = new string[] { };
				}

				return names;
			}
		}

		void AdjustParameterValueEF() { }

		/// <summary>
		/// Shared by ExecuteReaderBatch, ExecuteScalar, ExecuteReaderForSchema and
		/// BeginExecuteReader. The async path starts a direct native execution and always returns
		/// null. The sync path prepares if needed, executes, copies outputs and returns a reader. A
		/// cancellation error turns into a null reader.
		/// </summary>
		unsafe private HanaDataReader _ExecuteReader(CommandBehavior commandBehavior, bool isExecuteScalar, bool isBeginExecuteReader)
		{
			int error = 0;
			int hdrCmd = 0;
			HanaException ex = null;
			int parmCount = 0;
			HanaParameterDM* paramsDM = null;
			int inputParmCount = 0;
			HanaValue* inputParmValues = null;
			int outputParmCount = 0;
			IntPtr outputParmValues = IntPtr.Zero;

			// The name chosen here appears in Validate's message when the connection is not open.
			if (isBeginExecuteReader)
			{
				_exeMethodName = "BeginExecuteReader";
			}
			else if (isExecuteScalar)
			{
				_exeMethodName = "ExecuteScalar";
			}
			else
			{
				_exeMethodName = "ExecuteReader";
			}
			// The reader check runs before CheckAlreadyExecuting, so if it throws, _isExecuting is
			// not left set. Validate clears the flag itself when it fails.
			CheckExistingDataReader();
			CheckAlreadyExecuting();
			Validate();
			VerifyParameterType();
			AdjustParameterValueEF();

			try
			{
				if (isBeginExecuteReader)
				{
					// The descriptors are handed over to _currentAsyncResult: EndExecuteReader
					// frees them, or the catch below does if starting fails. Unprepare drops the
					// prepared handle because the direct call writes a new id into _idCmd.
					_parms.GetParameterInfo(out parmCount, &paramsDM, true, _namedParms, _allParmNames);
					_currentAsyncResult.ParmCount = parmCount;
					_currentAsyncResult.ParmsDM = (IntPtr)paramsDM;
					_currentAsyncResult.Behavior = commandBehavior;
					Unprepare();
					if (IntPtr.Size == 8)
					{
						// The callback pointer comes from the _asyncCallback field, whose
						// reference keeps the delegate alive for as long as the command exists.
						error = PInvokeMethods64.HanaCommand_BeginExecuteReaderDirect(
							ref _idCmd,
							_conn.InternalConnection.ConnectionId,
							GetSQLCommand(),
							_timeout,
							parmCount,
							(IntPtr)paramsDM,
							Marshal.GetFunctionPointerForDelegate(_asyncCallback));
					}
					else
					{
						error = PInvokeMethods32.HanaCommand_BeginExecuteReaderDirect(
							ref _idCmd,
							_conn.InternalConnection.ConnectionId,
							GetSQLCommand(),
							_timeout,
							parmCount,
							(IntPtr)paramsDM,
							Marshal.GetFunctionPointerForDelegate(_asyncCallback));
					}

				}
				else
				{
					// Prepares lazily: only on first use, after Unprepare, or after a parameter
					// change.
					if (!_isPrepared || _parmChanged)
						_Prepare();

					// The marshalled input values are freed in the finally block.
					_parms.GetInputParameterValues(out inputParmCount, &inputParmValues, _allParmNames, _inParmNames, _namedParms);

					bool executeAgain = true;
					while (executeAgain)
					{
						if (IntPtr.Size == 8)
						{
							error = PInvokeMethods64.HanaCommand_ExecuteReader(
										_idCmd,
										inputParmCount,
										(IntPtr)inputParmValues,
										ref outputParmCount,
										ref outputParmValues,
										ref hdrCmd,
										ref _recordsAffected,
										_timeout);
						}
						else
						{
							error = PInvokeMethods32.HanaCommand_ExecuteReader(
										_idCmd,
										inputParmCount,
										(IntPtr)inputParmValues,
										ref outputParmCount,
										ref outputParmValues,
										ref hdrCmd,
										ref _recordsAffected,
										_timeout);
						}

						// A -1 result re-prepares and repeats the call with the same input values;
						// the loop continues as long as the native call keeps returning -1.
						if (error == -1)
						{
							_Prepare(); // cache miss, repreparing
						}
						else
						{
							executeAgain = false;
						}
					}
				}


				// Native errors become exceptions here and then pass through the catch below,
				// which recognises cancellation.
				if (HanaException.IsException(error))
				{
					ex = HanaException.CreateInstance(error);
					HanaTrace.Exception(ex);
					throw ex;
				}
				// Cancel clears _isExecuting while the native call runs, so in that case no reader
				// is built.
				if (!_isExecuting || isBeginExecuteReader)
				{
					// InternalBeginExceuReader failed or canceled
					return null;
				}

				// Output parameters are filled before the reader is returned, so they are set
				// before the caller reads any rows.
				GetParameterValues(outputParmCount, outputParmValues);

				if (HanaUtility.IsValidId(hdrCmd))
				{
					// has result set
					HanaDataReader reader = new HanaDataReader(_conn, commandBehavior, hdrCmd, _recordsAffected, this, false);
					// Only readers over a result set are tracked; CheckExistingDataReader then
					// blocks execution until the reader is closed or collected.
					_wrReader = new WeakReference(reader);
					return reader;
				}
				else
				{
					// no result set
					HanaDataReader reader = new HanaDataReader(_conn, commandBehavior, hdrCmd, _recordsAffected, this, true);
					return reader;
				}
			}
			catch (Exception ex2)
			{
				if (IsCommandCancelled(ex2))
				{
					// Regular path, we ignore it and return null data reader.
					return null;
				}

				// On any other error, the async descriptors are freed here because no End call
				// will run. The handle is freed without masking the original exception, and the
				// next execution prepares again.
				if (isBeginExecuteReader)
				{
					_parms.FreeParameterInfo(parmCount, paramsDM);
				}

				_isPrepared = false;
				FreeCommand(false);
				throw ex2;
			}
			finally
			{
				// Only the sync path frees inputs and clears the flag; an async execution stays
				// marked as running until EndExecuteReader or Cancel.
				if (!isBeginExecuteReader)
				{
					_parms.FreeParameterValues(inputParmCount, inputParmValues);
					_isExecuting = false;
				}
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ExecuteNonQuery"]/*'/>
		public override int ExecuteNonQuery()
		{
			// Holds a lock on the connection object for the whole call, including any
			// sub-commands. Two texts get special handling before the ordinary path.
			CheckConnection();

			lock (_conn)
			{
				// Exact, case-sensitive match on this one statement. Errors that IgnoreException
				// accepts are swallowed, and -1 is returned.
				if (_cmdText.Equals("DROP TABLE \"dbo\".\"__MigrationHistory\""))
				{
					int result = -1;
					try {
						result = _ExecuteNonQuery();
					} catch (HanaException ex) {
						if (!IgnoreException(ex)) {
							throw ex;
						}
					}
					return result;
				}

				// The text is split on every ';'. The first and last pieces hold the markers and
				// are skipped. Example: "<BATCH_COMMAND_BEGIN>;A;B;<BATCH_COMMAND_END>" runs A and
				// then B, and returns B's count.
				if (_cmdText.StartsWith("<BATCH_COMMAND_BEGIN>") && _cmdText.EndsWith("<BATCH_COMMAND_END>"))
				{
					int result = -1;
					string[] sqlCmds = _cmdText.Split(new string[] { ";" }, StringSplitOptions.None);
					for (int i = 1; i < (sqlCmds.Length - 1); i++)
					{
						try
						{
							// Each piece runs as its own command with no parameters, under the
							// connection's current transaction, and is disposed right after.
							using (HanaCommand command = new HanaCommand(sqlCmds[i], _conn, _conn.Transaction))
							{
								result = command.ExecuteNonQuery();
							}
						}
						catch (HanaException ex)
						{
							// An ignored error moves on to the next piece, and result keeps the
							// previous piece's count, or -1 if there was none.
							if (!IgnoreException(ex)) {
								throw ex;
							}
						}
					}
					return result;
				}
				else
				{
					return _ExecuteNonQuery();
				}
			}
		}

		private bool IgnoreException(HanaException ex)
		{
			// Only a native error number of 259 is ignored; everything else is rethrown.
			if (ex.NativeError == 259)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The async mode depends on _currentAsyncResult, which BeginExecuteNonQuery sets before
		/// calling ExecuteNonQuery, so both modes share this method. Sub-commands from the batch
		/// forms have no async result of their own and always run synchronously.
		/// </summary>
		unsafe private int _ExecuteNonQuery()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.ExecuteNonQuery|API>", _objectId,
						  		new string[] { });
				int error = 0;
				int inputParmCount = 0;
				HanaValue* inputParmValues = null;
				int hdrCmd = 0;
				IntPtr outputParmValues = IntPtr.Zero;
				bool isAsync = _currentAsyncResult != null;
				int parmCount = 0;
				HanaParameterDM* paramsDM = null;
				HanaException ex = null;

				if (isAsync)
				{
					_exeMethodName = "BeginExecuteNonQuery";
				}
				else
				{
					_exeMethodName = "ExecuteNonQuery";
				}
				CheckExistingDataReader();
				CheckAlreadyExecuting();
				Validate();
				VerifyParameterType();
				AdjustParameterValueEF();

				try
				{
					// Parameter affecting batch which needs to be changed along with
					// HanaCommand_ExecuteReader() if Parameter logic is modified
					if (isAsync)
					{
						// As in _ExecuteReader, the descriptors move to the async result, to be
						// freed by EndExecuteNonQuery or by the catch below.
						_parms.GetParameterInfo(out parmCount, &paramsDM, true, _namedParms, _allParmNames);
						_currentAsyncResult.ParmCount = parmCount;
						_currentAsyncResult.ParmsDM = (IntPtr)paramsDM;
						Unprepare();

						if (IntPtr.Size == 8)
						{
							error = PInvokeMethods64.HanaCommand_BeginExecuteNonQueryDirect(
								ref _idCmd,
								_conn.InternalConnection.ConnectionId,
								GetSQLCommand(),
								_timeout,
								parmCount,
								(IntPtr)paramsDM,
								Marshal.GetFunctionPointerForDelegate(_asyncCallback));
						}
						else {
							error = PInvokeMethods32.HanaCommand_BeginExecuteNonQueryDirect(
								ref _idCmd,
								_conn.InternalConnection.ConnectionId,
								GetSQLCommand(),
								_timeout,
								parmCount,
								(IntPtr)paramsDM,
								Marshal.GetFunctionPointerForDelegate(_asyncCallback));
						}
					} else {
						if (!_isPrepared || _parmChanged)
							_Prepare();

						_parms.GetInputParameterValues(out inputParmCount, &inputParmValues, _allParmNames, _inParmNames, _namedParms);

						bool executeAgain = true;
						while (executeAgain)
						{
							if (IntPtr.Size == 8)
							{
								// In this call hdrCmd receives the number of output values, and it
								// is later passed to GetParameterValues as the count.
								error = PInvokeMethods64.HanaCommand_ExecuteNonQuery(
											_idCmd,
											inputParmCount,
											(IntPtr)inputParmValues,
											ref hdrCmd,
											ref outputParmValues,
											ref _recordsAffected,
											_timeout);
							}
							else
							{
								error = PInvokeMethods32.HanaCommand_ExecuteNonQuery(
											_idCmd,
											inputParmCount,
											(IntPtr)inputParmValues,
											ref hdrCmd,
											ref outputParmValues,
											ref _recordsAffected,
											_timeout);
							}

							if (error == -1)
							{
								_Prepare();
							}
							else
							{
								executeAgain = false;
							}
	
						}
					}
						
					if (HanaException.IsException(error))
					{
						ex = HanaException.CreateInstance(error);
						HanaTrace.Exception(ex);
						throw ex;
					}
					// An async start or a cancelled run returns -1 instead of a row count.
					if (!_isExecuting || isAsync) {
						return -1;
					}

					GetParameterValues(hdrCmd, outputParmValues);
				} catch( Exception exCancel ) {
					// A cancellation error is swallowed, and the method falls through to return
					// _recordsAffected.
					if (!IsCommandCancelled(exCancel)) {
						if (isAsync)
						{
							_parms.FreeParameterInfo(parmCount, paramsDM);
						}

						_isPrepared = false;
						FreeCommand(false);
						throw exCancel;
					}
				}
				finally
				{
					if (!isAsync)
					{
						_parms.FreeParameterValues(inputParmCount, inputParmValues);
						_isExecuting = false;
					}
				}

				// Holds the count the native call wrote by reference.
				return _recordsAffected;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		private bool IsCommandCancelled(Exception ex)
		{
			// True only for a HanaException whose native error number is 139.
			if (ex is HanaException)
			{
				var aException = ex as HanaException;
				return (aException.NativeError == 139);
			}
			return false;
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteNonQuery"]/*'/>
		public IAsyncResult BeginExecuteNonQuery()
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteNonQuery|API>", _objectId,
						  		new string[] { });
				// Passes a null callback and null state to the two-argument form.
				return BeginExecuteNonQuery(null, null);
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="BeginExecuteNonQuery2"]/*'/>
		public IAsyncResult BeginExecuteNonQuery(AsyncCallback callback, object stateObject)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.BeginExecuteNonQuery|API>", _objectId,
						  		new string[] { "callback", "stateObject" });
				CheckAsyncNotExecuting();
				CheckNoExistingAsyncCmd();

				if (_asyncController == null)
				{
					_asyncController = new AutoResetEvent(false);
				}
				// Must be set before ExecuteNonQuery, because _ExecuteNonQuery checks it to choose
				// the async path.
				_currentAsyncResult = new AsyncCommandResult(callback, stateObject, AsyncCommandType.ExecuteNonQuery);
				_conn.AsyncCommand = this;
				try
				{
					// The implementation of Server side's version of BeginExecuteNonQuery is same as
					// synchronous version's. So for Server side's version of BeginExecuteNonQuery, just
					// execute synchronous version.
					ExecuteNonQuery();
				}
				catch (Exception)
				{
					ResetAsyncCommand();
					_currentAsyncResult = null;
					_isExecuting = false;
					throw;
				}

				return _currentAsyncResult;
			}
			finally
			{
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="EndExecuteNonQuery"]/*'/>
		unsafe public int EndExecuteNonQuery(IAsyncResult asyncResult)
		{
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.EndExecuteNonQuery|API>", _objectId,
						  		new string[] { "asyncResult" });
				CheckAsyncResult(asyncResult, AsyncCommandType.ExecuteNonQuery);
				// The cast cannot fail here, because CheckAsyncResult has just confirmed this is
				// the command's own result object.
				AsyncCommandResult acr = (AsyncCommandResult)asyncResult;

				_asyncController.WaitOne(); // wait for cancel or finish
				int error;
				HanaException ex = null;
				int outputParmCount = 0;
				IntPtr outputParmValues = IntPtr.Zero;

				_exeMethodName = "EndExecuteNonQuery";
				// Validate runs after the wait, so a connection closed in the meantime makes this
				// call throw.
				Validate();
				try
				{
					if (IntPtr.Size == 8)
					{
						error = PInvokeMethods64.HanaCommand_EndExecuteNonQuery(
							_conn.InternalConnection.ConnectionId, ref outputParmCount, ref outputParmValues, ref _recordsAffected);
					}
					else
					{
						error = PInvokeMethods32.HanaCommand_EndExecuteNonQuery(
							_conn.InternalConnection.ConnectionId, ref outputParmCount, ref outputParmValues, ref _recordsAffected);
					}
						
					if (HanaException.IsException(error))
					{
						ex = HanaException.CreateInstance(error);
						HanaTrace.Exception(ex);
						throw ex;
					}
					if (!_isExecuting)
					{
						return -1; // cancel executing
					}

					GetParameterValues(outputParmCount, outputParmValues);
				}
				catch (Exception ex2)
				{
					throw ex2;
				}
				finally
				{
					// Frees the inputs and descriptors recorded on the result, in every outcome.
					_parms.FreeParameterValues(acr.InputParmCount, (HanaValue*)acr.InputParmValues.ToPointer());
					_parms.FreeParameterInfo(acr.ParmCount, (HanaParameterDM*)acr.ParmsDM.ToPointer());
					_isExecuting = false;
					_currentAsyncResult = null;
				}

				return _recordsAffected;
			}
			finally
			{
				ResetAsyncCommand();
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="ExecuteScalar"]/*'/>
		public override object ExecuteScalar()
		{
			// Holds a lock on the connection object, reads the first column of the first row and
			// closes the reader. A null reader (cancellation) or an empty result returns null.
			CheckConnection();

			lock (_conn)
			{
				try
				{
					HanaTrace.FunctionScopeEnter("<HanaCommand.ExecuteScalar|API>", _objectId, new string[] { });
					object result = null;
					HanaDataReader dr = _ExecuteReader(CommandBehavior.Default, true, false);
					if (dr != null)
					{
						if (dr.Read())
						{
							result = dr.GetValue(0);
						}
						dr.Close();

						// The HanaDecimal type is not supported by the ADO.NET FW, therefore we need to
						// convert it to the ADO.Net Decimal.
						if (result is HanaDecimal)
						{
							try
							{
								HanaDecimal aDecimal = (HanaDecimal)result;
								// If the conversion throws, the HanaDecimal itself is returned.
								result = aDecimal.ToDecimal();
							}
							catch (Exception) { }
						}
					}
					return result;
				}
				finally
				{
					HanaTrace.FunctionScopeLeave();
				}
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Method[@name="Cancel"]/*'/>
		public override void Cancel()
		{
			// If an execution is running, _isExecuting is cleared first so that the execution
			// paths return null or -1, then the native cancel is sent when _idCmd is not negative.
			// Otherwise an adapter fill, if one is set, is cancelled. The async slot is always
			// released.
			try
			{
				HanaTrace.FunctionScopeEnter("<HanaCommand.Cancel|API>", _objectId,
						  		new string[] { });
				if (_isExecuting)
				{
					_isExecuting = false;
					if (_idCmd >= 0)
					{
						int error;
						if (IntPtr.Size == 8)
						{
							error = PInvokeMethods64.HanaCommand_Cancel(_idCmd);
						}
						else
						{
							error = PInvokeMethods32.HanaCommand_Cancel(_idCmd);
						}

						HanaException.CheckException(error);
					}
				}
				else if (DataAdapter != null)
				{
					DataAdapter.CancelFill();
				}
			}
			finally
			{
				ResetAsyncCommand();
				HanaTrace.FunctionScopeLeave();
			}
		}

		/// <include file='DOC_ASACommand.xml' path='ASA_API_DOC/Type[@name="HanaCommand"]/Property[@name="DataAdapter"]/*'/>
		internal HanaDataAdapter DataAdapter
		{
			get
			{
				return _adapter;
			}
			set
			{
				_adapter = value;
			}
		}

		/// <summary>
		/// Text is used as it is. A stored procedure becomes "CALL name" with no parameters,
		/// otherwise one '?' per non-return parameter, prefixed with "? = " when there is a
		/// ReturnValue parameter: three parameters, one of them the return value, give "? = CALL
		/// proc( ?, ? )". The result is trimmed.
		/// </summary>
		private string GetSQLCommand()
		{
			string sqlCommand = null;
			if (_cmdType == CommandType.Text)
			{
				sqlCommand = _cmdText;
			}
			else if (_cmdType == CommandType.StoredProcedure)
			{
				if (_parms.Count == 0)
				{
					sqlCommand = "CALL " + _cmdText;
				}
				else
				{
					StringBuilder str = new StringBuilder(512);
					bool retParam = false;
					for (int i = 0; i < _parms.Count; i++)
					{
						if (_parms[i].Direction == ParameterDirection.ReturnValue)
						{
							retParam = true;
							break;
						}
					}

					if (retParam)
					{
						str.Append("? = CALL ");
					}
					else
					{
						str.Append("CALL ");
					}
					str.Append(_cmdText);
					str.Append("( ");
					// The return-value parameter is bound to the leading '?', so one fewer marker
					// goes inside the parentheses.
					int count = (retParam) ? (_parms.Count - 1) : (_parms.Count);
					for (int i = 0; i < count; i++)
					{
						if (i > 0) str.Append(", ");
						str.Append("?");
					}

					str.Append(" )");
					sqlCommand = str.ToString();
				}
			}
			else if (_cmdType == CommandType.TableDirect)
			{
				sqlCommand = string.Format("SELECT * FROM [{0}]", _cmdText);
			}

			return sqlCommand.Trim();
		}

		private void CheckAlreadyExecuting()
		{
			if (_isExecuting)
			{
				var exception = new InvalidOperationException(HanaRes.GetString(10994));
				HanaTrace.Exception(exception);
				throw exception;
			}
			// This is the point where synchronous executions and Prepare take ownership of the
			// flag; each caller clears it in its own failure or finally paths.
			_isExecuting = true;
		}

		private void CheckConnection()
		{
			if (_conn == null)
			{
				var exception = new InvalidOperationException(HanaRes.GetString(10986, "Connection"));
				HanaTrace.Exception(exception);
				// Cleared so that a missing connection does not leave the command looking busy.
				_isExecuting = false;
				throw exception;
			}
		}

		/// <summary>
		/// Checks the connection, its state, and the transaction pairing, then the text and, when
		/// parameters changed or are not yet validated, their output sizes. On failure it clears
		/// _isExecuting before throwing. A successful parameter check is cached in _parmValidated.
		/// </summary>
		private void Validate()
		{
			Exception exception = null;
			if (_conn == null)
			{
				exception = new InvalidOperationException(HanaRes.GetString(10986, "Connection"));
				HanaTrace.Exception(exception);
			}
			else if (_conn.GetConnectionState() != ConnectionState.Open)
			{
				exception = new InvalidOperationException(HanaRes.GetString(10993, _exeMethodName));
				HanaTrace.Exception(exception);
			}
			else if (_asaTran != null && _asaTran.IsValid)
			{
				// A valid transaction has to belong to this command's own connection.
				if (_conn != _asaTran.Connection)
				{
					exception = new InvalidOperationException(HanaRes.GetString(10992));
					HanaTrace.Exception(exception);
				}
			}
			else if (_conn.Transaction != null)
			{
				// The HanaConnection object has a transaction that is no longer valid.
				exception = new InvalidOperationException(HanaRes.GetString(11001));
				// Reached when the command has no valid transaction of its own while its
				// connection still reports one.
				HanaTrace.Exception(exception);
			}

			if (exception == null)
			{
				// Text that is only whitespace counts as missing.
				if (_cmdText == null || _cmdText.Trim().Length < 1)
				{
					exception = new InvalidOperationException(HanaRes.GetString(10986, _exeMethodName + ": CommandText"));
					HanaTrace.Exception(exception);
				}
				else if (_parmChanged || !_parmValidated)
				{
					int count = _parms.Count;
					for (int i = 0; i < count; i++)
					{
						HanaParameter parm = _parms[i];
						// Example: an Output or InputOutput parameter of DbType.String with Size 0
						// fails, naming its index. Input parameters of size 0 pass.
						int nSize = parm.Size;
						ParameterDirection direction = parm.Direction;
						DbType type = parm.DbType;

						// Make sure that the size of an ouput parameter is specified,
						// if the DbType is either AnsiString, AnsiStringFixedLength,
						// String, StringFixedLength, Binary or Xml.
						if (nSize == 0 && (direction == ParameterDirection.Output || direction == ParameterDirection.InputOutput) &&
							 (type == DbType.AnsiString || type == DbType.AnsiStringFixedLength ||
							type == DbType.String || type == DbType.StringFixedLength ||
							type == DbType.Binary || type == DbType.Xml))
						{
							exception = new InvalidOperationException(HanaRes.GetString(17421, i.ToString()));
							HanaTrace.Exception(exception);
							break;
						}
					}

					if (exception == null)
						_parmValidated = true;
				}
			}

			if (exception != null)
			{
				// Cleared so that a failed validation does not block the next execution.
				_isExecuting = false;
				throw exception;
			}
		}

		private void VerifyParameterType()
		{
		}

		/// <summary>
		/// Does nothing when count is 0. The named path walks the native output names in order and
		/// gives each one to the output parameter with the matching name (case-insensitive). The
		/// positional path skips Input parameters and hands the values in order to the rest: with
		/// [In a, Out b, InOut c] and count 2, b takes value 0 and c takes value 1.
		/// </summary>
		unsafe private void GetParameterValues(int count, IntPtr pValues)
		{
			if (count > 0)
			{
				if (_parms.GetOutputParameterCount() > 0)
				{
					if (_getOutputParms)
					{
						int i;
						HanaValue* output = (HanaValue*)pValues.ToPointer();

						if (_namedParms)
						{
							for (int j = 0; j < _outParmNames.GetLength(0); j++)
							{
								for (i = 0; i < _parms.Count; i++)
								{
									HanaParameter parm = _parms[i];
									if (string.Compare(_outParmNames[j], parm.ParameterName, StringComparison.OrdinalIgnoreCase) == 0 && parm.IsOutputParameter())
									{
										parm.Value = HanaDataConvert.HanaToDotNet(output->Value,
											HanaDataConvert.MapToDotNetType(parm.HanaDbType),
											parm.Size,
											parm.Offset);
										// The native pointer advances only on a match, so an
										// output name that matches no parameter consumes no value.
										output++;
										break;
									}
								}
							}
						}
						else
						{
							i = 0;
							for (int j = 0; j < count; j++)
							{
								// Skips Input parameters; ReturnValue, Output and InputOutput
								// parameters each take the next value.
								for (; _parms[i].Direction == ParameterDirection.Input; i++) ;

								HanaParameter parm = _parms[i];
								parm.Value = HanaDataConvert.HanaToDotNet(output->Value,
									HanaDataConvert.MapToDotNetType(parm.HanaDbType),
									parm.Size,
									parm.Offset);
								output++;
								i++;
							}
						}
					}

					int error;
					if (IntPtr.Size == 8)
					{
						// The native values are freed after copying, and also when _getOutputParms
						// suppressed the copy.
						error = PInvokeMethods64.HanaCommand_FreeOutputParameterValues(count, pValues);
					}
					else
					{
						error = PInvokeMethods32.HanaCommand_FreeOutputParameterValues(count, pValues);
					}
					HanaException.CheckException(error);
				}
			}
		}

		// Initializes the private members of an object constructed by any of the constructors
		private void Init()
		{
			// Fini runs first to reset every field, then the collection and the native callback
			// delegate are created.
			Fini();
			_parms = new HanaParameterCollection(this);
			_asyncCallback = new AsyncCommandCallback(AsyncCallBack);
		}

		// Resets the members of an object back to their default values.
		private void Fini()
		{
			// Also called by Dispose(true), which leaves _parms and _asyncCallback null
			// afterwards.
			_timeout = 0;
			_designTimeVisible = true;
			_cmdText = "";
			_conn = null;
			_asaTran = null;
			_cmdType = CommandType.Text;
			_updatedRowSrc = UpdateRowSource.OutputParameters;
			_isExecuting = false;
			_idCmd = 0;
			_parms = null;
			_asyncCallback = null;
		}

		private void AsyncCallBack()
		{
			// The End call waits on _asyncController, so it is released before the user's
			// callback runs, which may call End itself.
			AsyncCommandResult result = _currentAsyncResult;
			_asyncController.Set();
			result.Complete();
		}

		private void CheckNoExistingAsyncCmd()
		{
			// At most one async command may be pending per connection.
			if (_conn.AsyncCommand != null)
			{
				var exception = new InvalidOperationException(HanaRes.GetString(18531));
				HanaTrace.Exception(exception);
				throw exception;
			}
		}

		private void CheckAsyncNotExecuting()
		{
			// Blocks a second Begin on this command until the first one has been ended or has
			// failed.
			if (_currentAsyncResult != null)
			{
				var exception = new InvalidOperationException(HanaRes.GetString(14973));
				HanaTrace.Exception(exception);
				throw exception;
			}
		}

		private void CheckAsyncResult(IAsyncResult asyncResult, AsyncCommandType type)
		{
			// Case 1, user passes in a null asyncResult
			if (asyncResult == null)
			{
				var exception = new ArgumentNullException("asyncResult");
				HanaTrace.Exception(exception);
				throw exception;
			}

			// Case 2, user passes in a valid asyncResult but there is no corresponding async command
			if (_currentAsyncResult == null)
			{
				var exception = new InvalidOperationException(HanaRes.GetString(14974));
				HanaTrace.Exception(exception);
				throw exception;
			}

			// Case 3, user passes in a wrong asyncronous result
			if (_currentAsyncResult != asyncResult)
			{
				var exception = new ArgumentException(HanaRes.GetString(14975), "asyncResult");
				HanaTrace.Exception(exception);
				throw exception;
			}

			// Case 4, user passes a valid asyncResult, but ends the command with the wrong End... method
			_currentAsyncResult.CheckCommandType(type);
		}

		private bool _designTimeVisible;
		private int _timeout;
		/// <summary>
		/// Reported by the native prepare; selects between name-based and positional mapping of
		/// parameter values.
		/// </summary>
		private bool _namedParms;
		private string _cmdText;
		private HanaConnection _conn;
		private HanaTransaction _asaTran;
		private HanaParameterCollection _parms;
		private CommandType _cmdType;
		private UpdateRowSource _updatedRowSrc;
		private bool _isExecuting;
		bool _isPrepared;
		/// <summary>
		/// Native statement id; FreeCommand releases it and zeroes it.
		/// </summary>
		private int _idCmd;
		private string _exeMethodName;
		private int _recordsAffected;
		private bool _disposed;
		private HanaDataAdapter _adapter;
		/// <summary>
		/// Weak, so an unclosed reader can still be collected; it tracks only the last reader that
		/// had a result set.
		/// </summary>
		private WeakReference _wrReader;
		private bool _parmValidated;
		private string[] _allParmNames = new string[] { };
		private string[] _inParmNames = new string[] { };
		private string[] _outParmNames = new string[] { };
		private AsyncCommandCallback _asyncCallback;
		private AsyncCommandResult _currentAsyncResult;
		private AutoResetEvent _asyncController;
		bool _getOutputParms = true;
		/// <summary>
		/// Starts true, so the first synchronous execution always prepares.
		/// </summary>
		bool _parmChanged = true;
		private static int s_CurrentId = 0;
		/// <summary>
		/// Each instance takes the next number from the shared static counter, and that number
		/// identifies it in trace calls.
		/// </summary>
		private int _objectId = s_CurrentId++;
		private bool _isGeneratedByEF = false;
		/// <summary>
		/// Takes no arguments, matching the callback handed to the native async execute calls.
		/// </summary>
		private delegate void AsyncCommandCallback();

		/// <summary>
		/// Cached StatementHash value; an empty string means not yet computed.
		/// </summary>
		private string _statementHash = "";
	}
}
