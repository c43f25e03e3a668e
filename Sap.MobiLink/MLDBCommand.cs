using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

using Sap.MobiLink.Script;

namespace Sap.MobiLink
{

	/// <summary>
	/// Class MLDBCommand
	/// </summary>
	public sealed class MLDBCommand : DBCommand
	{
		/// number of billionths per millisecond
		private static readonly uint BILLIONTHS_PER_MILLISEC = 1000000;

		/// native database bridge library
		private const string DNET_DLL = "dnetodbc17.dll";

		/// native server message library
		private const string MLDNET_DLL = "mldnet17.dll";

		#region DbDirect imports

		/// <summary>
		/// Imports the native DNetSQLExecDirect function.
		/// </summary>
		/// <param name="hstmt">Database statement handle</param>
		/// <param name="text">SQL query</param>
		/// <param name="textlen">SQL length</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLExecDirect")]
		private static extern  short DNetSQLExecDirect(IntPtr hstmt, [MarshalAs(UnmanagedType.LPWStr)] string text, int textlen);

		/// <summary>
		/// Imports the DNetSQLRowCount fucntion from native code. This function
		/// returns the number of rows affected by a statement.
		/// </summary>
		/// <param name="hstmt">Database statement handle</param>
		/// <param name="rowcount">The number of rows in the result set</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLRowCount")]
		private static extern  short DNetSQLRowCount(IntPtr hstmt, ref int rowcount);

		/// <summary>
		/// Imports the DNetSQLNumResultCols function from native code. This function
		/// returns the number of columns in the result set.
		/// </summary>
		/// <param name="hstmt">Database statement handle</param>
		/// <param name="columns">The number of columns in the result set</param>
		/// <param name="resultRow">A reference to the handle to th result set row</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLNumResultCols")]
		private static extern  short DNetSQLNumResultCols(IntPtr hstmt, ref int columns, ref IntPtr resultRow);

		/// <summary>
		/// Imports the native DNetGetString function which gets a string 
		/// of a specified column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="value">The output string builder</param>
		/// <param name="size">The size of the buffer</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetString")]
		private static extern  void DNetGetString(IntPtr resultRow, short column, StringBuilder value, int size);

		/// <summary>
		/// Imports the native DNetGetWString function which gets a wide 
		/// string of a specified column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="value">The output string builder</param>
		/// <param name="size">The size of the buffer</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetWString")]
		private static extern  void DNetGetWString(IntPtr resultRow, short column, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder value, int size);

		/// <summary>
		/// Imports the native DNetGetDate function which gets a Date 
		/// of a specified column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="year">The output year</param>
		/// <param name="month">The output month</param>
		/// <param name="day">The output day</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetDate")]
		private static extern  void DNetGetDate(IntPtr resultRow, short column, ref short year, ref ushort month, ref ushort day);

				/// <summary>
		/// Imports the native DNetGetTime function which gets a time 
		/// column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="hour">The output hour</param>
		/// <param name="minute">The output minute</param>
		/// <param name="second">The output second</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetTime")]
		private static extern  void DNetGetTime(IntPtr resultRow, short column, ref ushort hour, ref ushort minute, ref ushort second);

		/// <summary>
		/// Imports the native DNetGetTimeStamp function which gets a timestamp 
		/// column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="year">The output year</param>
		/// <param name="month">The output month</param>
		/// <param name="day">The output day</param>
		/// <param name="hour">The output hour</param>
		/// <param name="minute">The output minute</param>
		/// <param name="second">The output second</param>
		/// <param name="fraction">The output fraction of a second</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetTimeStamp")]
		private static extern  void DNetGetTimeStamp(IntPtr resultRow, short column, ref short year, ref ushort month, ref ushort day, 
			ref ushort hour, ref ushort minute, ref ushort second, ref uint fraction);

		/// <summary>
		/// Imports the native DNetGetTimeStampWithTimeZone function which gets a timestamp with timezone 
		/// column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="year">The output year</param>
		/// <param name="month">The output month</param>
		/// <param name="day">The output day</param>
		/// <param name="hour">The output hour</param>
		/// <param name="minute">The output minute</param>
		/// <param name="second">The output second</param>
		/// <param name="fraction">The output fraction of a second</param>
		/// <param name="tz_hour">The output timezone offset hour component</param>
		/// <param name="tz_minute">The output timezone offset minute component</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetTimeStampWithTimeZone")]
		private static extern  void DNetGetTimeStampWithTimeZone(IntPtr resultRow, short column, ref short year, ref ushort month, ref ushort day, 
			ref ushort hour, ref ushort minute, ref ushort second, ref uint fraction, ref short tz_hour, ref short tz_minute);

		/// <summary>
		/// Imports the native DNetGetBinary function which gets a binary 
		/// of a specified column of a result set.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="value">The output byte array</param>
		/// <param name="size">The size of the buffer</param>
		/// <param name="realLength">The real length of the output buffer</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetBinary")]
		private static extern  void DNetGetBinary(IntPtr resultRow, short column, byte[] value, int size, ref int realLength);

		/// <summary>
		/// Imports the native DNetGetInterval function which gets a timespan value.
		/// </summary>
		/// <param name="resultRow">A handle to the result set row</param>
		/// <param name="column">The column number</param>
		/// <param name="value">The output string builder</param>
		/// <param name="size">The size of the buffer</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetInterval")]
		private static extern  void DNetGetInterval(IntPtr resultRow, short column, StringBuilder value, int size);

		/// <summary>
		/// Imports the native DNetSQLPrepare function which prepares a 
		/// SQL statement.
		/// </summary>
		/// <param name="hstmt">The database statement handle</param>
		/// <param name="text">The input SQL</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLPrepare")]
		private static extern short DNetSQLPrepare(IntPtr hstmt, [MarshalAs(UnmanagedType.LPWStr)]string text);
		
		/// <summary>
		/// Imports the native DNetSQLNumParams function which gets the number of 
		/// parameters in a prepared statement and returns a handle to a block of 
		/// parameter structures.
		/// </summary>
		/// <param name="hstmt">The database statement handle</param>
		/// <param name="parms">The number of parameters in the prepared statement</param>
		/// <param name="ParamRow">A reference to the handle to the params in the statement</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLNumParams")]
		private static extern short DNetSQLNumParams(IntPtr hstmt, ref int parms, ref IntPtr ParamRow);

		/// <summary>
		/// Imports the native DNetSQLBindParameter function which binds a 
		/// parameter of a prepared statement.
		/// </summary>
		/// <param name="hstmt">The database statement handle</param>
		/// <param name="num">The parameter number</param>
		/// <param name="type">The parameter SQL type</param>
		/// <param name="size">The parameter size or precision</param>
		/// <param name="scale">The parameter scale</param>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLBindParameter")]
		private static extern short DNetSQLBindParameter(IntPtr hstmt, short num, short type, uint size, short scale, IntPtr paramRow);

		/// <summary>
		/// Imports the native DNetSQLExecute function.
		/// </summary>
		/// <param name="hstmt">The database statement handle</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLExecute")]
		private static extern short DNetSQLExecute(IntPtr hstmt);

		/// <summary>
		/// Imports the native DNetSQLGetDiagRec function.
		/// </summary>
		/// <param name="handleType">The supported handle types are SQL_HANDLE_ENV, SQL_HANDLE_DBC, 
		/// SQL_HANDLE_STMT, SQL_HANDLE_DESC, SQL_HANDLE_CONN</param>
		/// <param name="handle">The database handle</param>
		/// <param name="recNumber">The record number of the message we want</param>
		/// <param name="sqlstate">The SQLSTATE</param>
		/// <param name="nativeErrorPtr">The database specific error number</param>
		/// <param name="messageText">The buffer for the error message</param>
		/// <param name="bufferLength">The length in bytes of the buffer for teh message text</param>
		/// <param name="textLengthPtr">the output number of bytes in the message text</param>
		/// <returns>The return code</returns>
		[DllImport(DNET_DLL, EntryPoint = "DNetSQLGetDiagRec")]
		private static extern short DNetSQLGetDiagRec(
			short handleType,
			IntPtr handle,
			short recNumber,
			StringBuilder sqlstate,
			ref int nativeErrorPtr,
			StringBuilder messageText,
			short bufferLength,
			ref short textLengthPtr);

		/// <summary>
		/// Imports the native DNetSetString function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="value">The new parameter value</param>
		/// <param name="size">The size of the value</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetString")]
		private static extern void DNetSetString(IntPtr paramRow, short num, [MarshalAs(UnmanagedType.LPStr)] string value, int size);

		/// <summary>
		/// Imports the native DNetSetWString function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="value">The new parameter value</param>
		/// <param name="size">The size of the value</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetWString")]
		private static extern void DNetSetWString(IntPtr paramRow, short num, [MarshalAs(UnmanagedType.LPWStr)] string value, int size);

		/// <summary>
		/// Imports the native DNetSetDate function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="year">The new parameter year</param>
		/// <param name="month">The new parameter month</param>
		/// <param name="day">The new parameter day</param>
		/// <param name="isNull">True if the param is null</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetDate")]
		private static extern void DNetSetDate(IntPtr paramRow, short num, short year, ushort month, ushort day, bool isNull);

		/// <summary>
		/// Imports the native DNetSetTime function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="hour">The new parameter hour</param>
		/// <param name="minute">The new parameter minute</param>
		/// <param name="second">The new parameter second</param>
		/// <param name="isNull">True if the param is null</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetTime")]
		private static extern void DNetSetTime(IntPtr paramRow, short num, ushort hour, ushort minute, ushort second, bool isNull);

		/// <summary>
		/// Imports the native DNetSetTimeStamp function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="year">The new parameter year</param>
		/// <param name="month">The new parameter month</param>
		/// <param name="day">The new parameter day</param>
		/// <param name="hour">The new parameter hour</param>
		/// <param name="minute">The new parameter minute</param>
		/// <param name="second">The new parameter second</param>
		/// <param name="fraction">The new parameter fraction</param>
		/// <param name="isNull">True if the param is null</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetTimeStamp")]
		private static extern void DNetSetTimeStamp(IntPtr paramRow, short num, short year, ushort month, ushort day,
			ushort hour, ushort minute, ushort second, uint fraction, bool isNull);

		/// <summary>
		/// Imports the native DNetSetTimeStampWithTimeZone function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="year">The new parameter year</param>
		/// <param name="month">The new parameter month</param>
		/// <param name="day">The new parameter day</param>
		/// <param name="hour">The new parameter hour</param>
		/// <param name="minute">The new parameter minute</param>
		/// <param name="second">The new parameter second</param>
		/// <param name="fraction">The new parameter fraction</param>
		/// <param name="tz_hour">The new parameter timezone offset hour component</param>
		/// <param name="tz_minute">The new parameter timezone offset minute component</param>
		/// <param name="isNull">True if the param is null</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetTimeStampWithTimeZone")]
		private static extern void DNetSetTimeStampWithTimeZone(IntPtr paramRow, short num, short year, ushort month, ushort day,
			ushort hour, ushort minute, ushort second, uint fraction, ushort tz_hour, ushort tz_minute, bool isNull);

		/// <summary>
		/// Imports the native DNetSetBinary function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="value">The new parameter value</param>
		/// <param name="size">The size of the value</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetBinary")]
		private static extern void DNetSetBinary(IntPtr paramRow, short num, [MarshalAs(UnmanagedType.LPArray)] byte[] value, int size);

		/// <summary>
		/// Imports the native DNetSetInterval function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="value">The new parameter value</param>
		/// <param name="size">The size of the value</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetSetInterval")]
		private static extern void DNetSetInterval(IntPtr paramRow, short num, string value, int size);

		/// <summary>
		/// Imports the native DNetDeleteParam function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		/// <param name="type">The parameter dtype</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetDeleteParam")]
		private static extern void DNetDeleteParam(IntPtr paramRow, short num, short type);

		/// <summary>
		/// Imports the native DNetIsNull function.
		/// </summary>
		/// <param name="paramRow">A handle to the parameter block in the statement</param>
		/// <param name="num">The parameter number</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetIsNull")]
		private static extern bool DNetIsNull(IntPtr paramRow, short num);

		/// <summary>
		/// Imports the native DNetGetLongString function.
		/// </summary>
		/// <param name="hstmt">A handle to the statement</param>
		/// <param name="column">The column number</param>
		/// <param name="charBuffer">The output string</param>
		/// <param name="bufSize">The size of the buffer</param>
		/// <param name="outOfMem">outOfMem</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetLongString")]
		private static extern short DNetGetLongString(IntPtr hstmt, short column
			, [MarshalAs(UnmanagedType.LPStr)] out string charBuffer, ref int bufSize, ref bool outOfMem);

		/// <summary>
		/// Imports the native DNetGetLongWString function.
		/// </summary>
		/// <param name="hstmt">A handle to the statement</param>
		/// <param name="column">The column number</param>
		/// <param name="charBuffer">The output string</param>
		/// <param name="bufSize">The size of the buffer</param>
		/// <param name="outOfMem">outOfMem</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetLongWString")]
		private static extern short DNetGetLongWString(IntPtr hstmt, short column
			, [MarshalAs(UnmanagedType.LPWStr)] out string charBuffer, ref int bufSize, ref bool outOfMem);

		
		/// <summary>
		/// Imports the native DNetGetLongBinary function.
		/// </summary>
		/// <param name="hstmt">A handle to the statement</param>
		/// <param name="column">The column number</param>
		/// <param name="binBuffer">The output buffer pointer</param>
		/// <param name="bufSize">The size of the buffer</param>
		/// <param name="outOfMem">outOfMem</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetLongBinary")]
		private static extern short DNetGetLongBinary(IntPtr hstmt, short column
			, out IntPtr binBuffer, ref int bufSize, ref bool outOfMem);

		/// <summary>
		/// Imports the native DNetGetBinaryValue function.
		/// </summary>
		/// <param name="value">The output buffer</param>
		/// <param name="binBuffer">A handle to the dtatbase buffer</param>
		/// <param name="bufSize">The size of the buffer</param>
		[DllImport(DNET_DLL, EntryPoint = "DNetGetBinaryValue")]
		private static extern void DNetGetBinaryValue(byte[] value, ref IntPtr binBuffer, int bufSize);

		/// <summary>
		/// Imports the native DNetPrintError function.
		/// </summary>
		/// <param name="fmt_id">The message ID</param>
		/// <param name="args">Variable length parameter list</param>
		[DllImport(MLDNET_DLL, EntryPoint = "DNetPrintError")]
		private static extern int DNetPrintError ( int fmt_id, params string[] args);

		/// <summary>
		/// Imports the native DNetPrintWarning function.
		/// </summary>
		/// <param name="fmt_id">The message ID</param>
		/// <param name="args">Variable length parameter list</param>
		[DllImport(MLDNET_DLL, EntryPoint = "DNetPrintWarning")]
		private static extern int DNetPrintWarning(int fmt_id, params string[] args);

		/// <summary>
		/// Imports the native DNetPrintMsg function.
		/// </summary>
		/// <param name="fmt_id">The message ID</param>
		/// <param name="args">Variable length parameter list</param>
		[DllImport(MLDNET_DLL, EntryPoint = "DNetPrintMsg")]
		private static extern int DNetPrintMsg(int fmt_id, params string[] args);

		#endregion

		/// <summary> 
		/// Database statement handle: On alloc, _hstmt is created; on destruction, it is freed
		/// </summary>
		private IntPtr _hstmt = IntPtr.Zero;

		/// <summary>
		/// Param block on this statement handle -- don't free
		/// </summary>
		private IntPtr _paramRow = IntPtr.Zero;

		/// <summary>
		/// Result rows set in execReader method
		/// </summary>
		private IntPtr _resultRow = IntPtr.Zero;

		/* Public */

		/// <summary>
		/// Private empty constructor
		/// </summary>
		private MLDBCommand()
		{	
			// do nothing
		}

		/// <summary>
		/// Initializes a new instance of the MLDBCommand class.
		/// </summary>
		/// <param name="conn">The database connection</param>
		internal MLDBCommand(MLDBConnection conn)
		{
			// The handles are reset before the null check so that a finalizer running after the
			// constructor throws sees no statement to free, since Close only acts when _conn is
			// set.
			_hstmt = IntPtr.Zero;
			_paramRow = IntPtr.Zero;
			_resultRow = IntPtr.Zero;
			if(conn == null)
			{
				// this should never happen
				DNetPrintError(-10203);
				throw new FatalException();
			}
			// The command subscribes to the connection's OnClose so that closing the connection
			// also closes this command and frees its statement handle; Close unsubscribes again so
			// the connection holds no reference to a closed command.
			this._conn = conn;
			_hstmt = this._conn.createStmt(); 
			this._callback = new CloseCallback(this.Close);
			this._conn.OnClose += _callback;
			this._paramCol = new DBParameterCollection();
		}
         

		/// <summary>
		/// Destructor.
		/// </summary>
		~MLDBCommand()
		{
			// Close is safe to call twice: after the first call _conn is null and nothing further
			// is freed.
			Close();
		}

		/// <summary>
		/// Prepares the SQL statement and gets the number of its parameters.
		/// </summary>
		public void Prepare()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			
			if(this._conn == null)
			{
				DNetPrintError(-10194, this._sqlText);
				throw new FatalException();
			}
			if(this._sqlText == null)
			{
				DNetPrintError(-10195);
				throw new FatalException();
			}
			// Prepare only prepares the statement and counts its markers; values are bound and set
			// later by setParams during ExecuteNonQuery or ExecuteReader, so parameters may be
			// added after Prepare.
			ret = (SQLRetCode)DNetSQLPrepare(_hstmt, _sqlText);
			handleError(ret);
			// _paramRow points into a parameter block owned by the statement handle; it is valid
			// only until the handle is freed and must not be freed here.
			ret = (SQLRetCode)DNetSQLNumParams(_hstmt, ref _params, ref _paramRow);
			handleError(ret);
			this._prepared = true;		/* will bind _params on ExecReader or ExecNonQuery */
		}

		/// <summary>
		/// Executes the statement making no attempt to fetch rows, and returns the number of rows effected.
		/// </summary>
		public int ExecuteNonQuery()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			int retVal = 0;
			bool OK = true;
			if(this._sqlText == null)
			{
				DNetPrintError(-10196);
				throw new FatalException();
			}
			if(this._conn == null)
			{
				DNetPrintError(-10197, this._sqlText);
				throw new FatalException();
			}
			
			// OnClose is raised before every run so that a row reader open on the previous result
			// set can detach before the statement is reused.
			if(this.OnClose != null)
			{
				this.OnClose();
			}
            
			if(this._prepared)		/* Prepared statement */
			{
				// Parameters are numbered from 1, as in ODBC, so the loop runs from 1 to _params
				// inclusive; every missing parameter is logged before one exception is thrown.
				for(int i = 1; i <= this._params; i++)
				{
					if(this._paramCol[i] == null)
					{
						DNetPrintError(-10198, this._params.ToString(), i.ToString());
						OK = false;
					}
				}
				if(!OK)
				{
					throw new FatalException();
				}
				setParams();
				ret = (SQLRetCode)DNetSQLExecute(_hstmt);
				handleError(ret);
				// Output and InputOutput parameters are read back after execution so that values
				// produced by the statement, such as a generated key, reach the caller.
				getParams();		/* In case insert generates serializable key */
			}
			else					/* Direct statement */
			{
				// A direct statement that has already run gets a fresh handle instead of being
				// reused, which also drops any result row attached to the old handle.
				if(this._executed)
				{
					this._conn.freeStmt(_hstmt, ref _resultRow);
					this._hstmt = this._conn.createStmt();
				}
				// The length passed is the UTF-16 character count of the text, matching the LPWStr
				// marshalling of the text.
				ret = (SQLRetCode)DNetSQLExecDirect(_hstmt, _sqlText, _sqlText.Length);
				handleError(ret);
			}
			this._executed = true;
			
			// retVal starts at -1 so that, if the driver leaves it unset, the caller gets -1
			// rather than a false row count.
			retVal = -1;
			ret = (SQLRetCode)DNetSQLRowCount(_hstmt, ref retVal);
			handleError(ret);
			
			return(retVal);
		}

		/// <summary>
		/// Executes the statement and returns a result set. 
		/// </summary>
		public DBRowReader ExecuteReader()
		{
			// ExecuteReader follows the same checks, binding and re-execution rules as
			// ExecuteNonQuery.
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			bool OK = true;
			int number = 0;
			if(this._sqlText == null)
			{
				DNetPrintError(-10196);
				throw new FatalException();
			}
			if(this._conn == null)
			{
				DNetPrintError(-10197, this._sqlText);
				throw new FatalException();
			}
			if ( this.OnClose != null) 
			{ 
				this.OnClose();
			}
            
			if(this._prepared)		/* Prepared statement */
			{
				for (int i = 1; i <= this._params; i++) 
				{
					if (this._paramCol[i] == null ) 
					{
						DNetPrintError(-10198, this._params.ToString(), i.ToString());
						OK = false;
					}
				}
				if (!OK)
				{
					throw new FatalException();
				}
				setParams();
				ret = (SQLRetCode)DNetSQLExecute(_hstmt);
				handleError(ret);
				getParams();		/* In case insert generates serializable key */
			}
			else					/* Direct statement */
			{
				if(this._executed)
				{
					this._conn.freeStmt(_hstmt, ref _resultRow);
					this._hstmt = this._conn.createStmt();
				}
				ret = (SQLRetCode)DNetSQLExecDirect(_hstmt, _sqlText, _sqlText.Length);
				handleError(ret);
			}
			this._executed = true;
			
			// A statement with no result columns, such as an update, returns null instead of an
			// empty reader, so callers must check for null.
			ret = (SQLRetCode)DNetSQLNumResultCols(_hstmt, ref number, ref _resultRow);
			handleError(ret);
			
			if(number > 0)
			{
				// The reader shares this command's handle and result row, so executing or closing
				// the command again makes OnClose fire for that reader.
				return new MLDBRowReader(this, _hstmt, number, _resultRow);
			}

			return null;
		}

		/// <summary>
		/// Frees the statement handle and detaches from the connection.
		/// </summary>
		public void Close()
		{
			if(this._conn != null)
			{
				// OnClose is raised before the handle is freed so that a reader can stop using it
				// first.
				if ( this.OnClose != null)
				{ 
					this.OnClose();
				}
				// Fields are cleared after freeing so that later calls find _conn null and fail
				// with a logged error instead of using a freed handle.
				this._conn.OnClose -= _callback;
				this._conn.freeStmt(_hstmt, ref _resultRow);
				this._conn = null;
				this._hstmt = IntPtr.Zero;
				this._params = 0;
				this._paramRow = IntPtr.Zero;
				this._prepared = false;
				this._resultRow = IntPtr.Zero;
				this._callback = null;
			}
		}

		/* Public properties */

		/// <summary>
		/// Gets/sets the command text
		/// </summary>
		public string CommandText
		{
			set
			{
				if(value != null)
				{
					// The text is copied on set and on get, so callers never share the stored
					// string instance.
					this._sqlText = string.Copy(value);
				}
				else
				{
					this._sqlText = null;
				}
			}
			get
			{
				if(this._sqlText != null)
				{
					return(string.Copy(this._sqlText));
				}
				return(null);
			}
		}

		/// <summary>
		/// Gets the params
		/// </summary>
		public DBParameterCollection Parameters { get { return(_paramCol); } }

		/*  Private */
		
		/// the SQL string
		private string _sqlText = null;

		/// the connection object
		private MLDBConnection _conn = null;

		/// the number of parameters in the command
		private int _params = 0;

		/// is the statement prepared?
		private bool _prepared = false;

		/// Has the statement been executed?
		private bool _executed = false;

		/// the _callback; used to simulate deallocStmt() virtual method invoked by parent class
		private CloseCallback _callback = null;
        
		/// handle to params
        private DBParameterCollection _paramCol = null;

		/// <summary>
		/// Handles errors based on the return code from a database API call.
		/// </summary>
		/// <param name="ret">The return sode from a database API call.</param>
		internal void handleError(SQLRetCode ret)
		{
			string errorString = null;
			// SQL_SUCCESS is 0; every other code is handled below, and any code not listed raises
			// ServerException.
			if(ret != SQLRetCode.SQL_SUCCESS)		// SQL_SUCCESS==0
			{
				switch ( ret )
				{
					   // A warning goes to standard output and execution goes on; if no diagnostic
					   // record can be read, the run is treated as fatal.
					   case SQLRetCode.SQL_SUCCESS_WITH_INFO:
						
						// msg immediately
						errorString = getErrorString();
						if ( errorString != null)
						{ 
							System.Console.Out.Write(errorString);
						}
						else
						{ 
							throw new FatalException();
						}
						break;
						
					// No data is not an error here; callers that read long values check for
					// SQL_NO_DATA_FOUND themselves and return null.
					case SQLRetCode.SQL_NO_DATA_FOUND:

						// end PRIOR to SYNC_ERROR, cause SYNC_ERROR
						// triggers post-sync rollback
						break;

					case SQLRetCode.SQL_STILL_EXECUTING:

						// deferral -- never happens?
						break;

					// A database error is written to standard error and then always raised as
					// SynchronizationException, so the caller, not this method, reports the failed
					// event.
					case SQLRetCode.SQL_ERROR:

						// do not queue negative result/msg pair since caller will generate good event.
						errorString = getErrorString();
						if ( errorString != null)
						{
							System.Console.Error.Write(errorString);							
						}
						else
						{ 
							throw new FatalException();
						}
						
						throw new SynchronizationException();							

					// An invalid handle means the command is unusable, so it is logged and raised
					// as fatal rather than as a synchronization error.
					case SQLRetCode.SQL_INVALID_HANDLE:
						
						DNetPrintError(-10203);
						throw new FatalException();							

					// Statements needing data at execution time are not supported and fail the
					// synchronization.
					case SQLRetCode.SQL_NEED_DATA:
						
						// SIssue 16.0 6.2 
						throw new SynchronizationException();							

					default: 

						throw new ServerException();
				}
			}
		}

		/// <summary>
		/// Raised before the statement is executed again or closed
		/// </summary>
		internal event CloseCallback OnClose;
		
		/// <summary>
		/// Gets the type
		/// </summary>
		/// <param name="typeId">SQLtype</param>
		/// <returns>The type of the object represented by typeId</returns>
		internal static System.Type getType( SQLType typeId )
		{
			// This mapping defines the only .NET type accepted for each parameter type in
			// setValue; any unlisted SQL type maps to void, so a non-null value of such a type
			// always fails the type check.
			switch ( typeId )
			{
				case SQLType.SQL_LONGVARCHAR:
				case SQLType.SQL_WLONGVARCHAR:
				case SQLType.SQL_VARCHAR:
				case SQLType.SQL_WVARCHAR:
				case SQLType.SQL_CHAR:
				case SQLType.SQL_WCHAR:
					return typeof(System.String);

				case SQLType.SQL_DECIMAL: 
				case SQLType.SQL_NUMERIC:
					return typeof(System.Decimal);

				case SQLType.SQL_INTEGER: 
					return typeof(System.Int32);

				case SQLType.SQL_SMALLINT: 
					return typeof(System.Int16);

				case SQLType.SQL_REAL: 
					return typeof(System.Single);

				case SQLType.SQL_FLOAT: 
				case SQLType.SQL_DOUBLE: 
					return typeof(System.Double);

				case SQLType.SQL_DATE:
				case SQLType.SQL_TIME:
				case SQLType.SQL_TIMESTAMP:
				case SQLType.SQL_TYPE_DATE:
				case SQLType.SQL_TYPE_TIME:
				case SQLType.SQL_TYPE_TIMESTAMP:
					return typeof(System.DateTime);

				case SQLType.SQL_BIT: 
					return typeof(System.Boolean);

				case SQLType.SQL_TINYINT: 
					return typeof(System.Byte);

				case SQLType.SQL_BIGINT:
					return typeof(System.Int64);

				case SQLType.SQL_VARBINARY: 
				case SQLType.SQL_LONGVARBINARY:
				case SQLType.SQL_BINARY:
					return typeof(System.Byte[]);
					
				case SQLType.SQL_GUID:
					return typeof(Guid);

				case SQLType.SQL_SS_TIMESTAMPOFFSET:
					return typeof(DateTimeWithTimeZone);

				case SQLType.SQL_INTERVAL_HOUR_TO_SECOND:
					return typeof(TimeSpan);
			}
			return typeof(void);
		}

		/// <summary>
		/// Gets the next value in the result set
		/// </summary>
		/// <param name="resultRow">resultRow</param>
		/// <param name="column">column</param>
		/// <param name="typeId">typeId</param>
		/// <param name="size">size</param>
		/// <returns>The value as an object</returns>
		internal object GetValue( IntPtr resultRow, int column, SQLType typeId, uint size)
		{
			// Long columns skip the null test because they are read through the statement handle,
			// and a null or empty long value comes back as SQL_NO_DATA_FOUND instead.
			if(typeId != SQLType.SQL_WLONGVARCHAR && typeId != SQLType.SQL_LONGVARCHAR 
				&& typeId != SQLType.SQL_LONGVARBINARY && DNetIsNull(resultRow, (short)column))
			{
				return(null);
			}

			switch(typeId)
			{
				case SQLType.SQL_VARCHAR:
				case SQLType.SQL_CHAR:
				{

					// The builder capacity and the size passed both come from the column size, so
					// a value longer than the declared size is limited to that buffer.
					StringBuilder str = new StringBuilder((int)size);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, (int)size);

					return(str.ToString());
				}
				case SQLType.SQL_LONGVARCHAR:	// long character
				{
					string charBuffer;
					int bufSize;
					bool outOfMem;
					SQLRetCode retVal = 0;

					charBuffer = null;
					bufSize = 0;
					outOfMem = false;

					// Long values are read from the statement handle, not from resultRow, so only
					// the current row of this command can be read this way.
					retVal = (SQLRetCode)DNetGetLongString(_hstmt, (short)column, out charBuffer, ref bufSize, ref outOfMem);
					
					// The out-of-memory flag is tested before the return code so that a failed
					// allocation is never mistaken for a plain database error.
					if(outOfMem)
					{
						throw new OutOfMemoryException();
					}
					handleError(retVal);
					if(retVal == SQLRetCode.SQL_NO_DATA_FOUND)
					{
						return null;
					}
					return(charBuffer);
				}
				case SQLType.SQL_WVARCHAR:
				case SQLType.SQL_WCHAR:
				{
					StringBuilder str = new StringBuilder((int)size);   // does not include teminating NULL character
					DNetGetWString(resultRow, (short)column, str, (int)size);

					return(str.ToString());
				}
				case SQLType.SQL_WLONGVARCHAR:
				{
					string charBuffer;
					int bufSize;
					bool outOfMem;
					SQLRetCode retVal = 0;

					charBuffer = null;
					bufSize = 0;
					outOfMem = false;

					retVal = (SQLRetCode)DNetGetLongWString(_hstmt, (short)column, out charBuffer, ref bufSize, ref outOfMem);
					
					if(outOfMem)
					{
						throw new OutOfMemoryException();
					}
					handleError(retVal);
					if(retVal == SQLRetCode.SQL_NO_DATA_FOUND)
					{
						return null;
					}

					return(charBuffer);
				}
				case SQLType.SQL_DECIMAL:
				case SQLType.SQL_NUMERIC:
				{
					// Numeric columns are fetched as text and parsed with the invariant culture so
					// a comma decimal separator in the server's culture cannot change the value.
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, 128);

					return Decimal.Parse(str.ToString(), System.Globalization.CultureInfo.InvariantCulture );
				}
				case SQLType.SQL_INTEGER:
				{
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, 128);
					object retVal;
					try
					{
						// Values too large for the signed type, such as unsigned columns, fall
						// back to the unsigned type, so the boxed result may be Int32 or UInt32
						// and callers must allow both.
						retVal = Int32.Parse(str.ToString());
					}
					catch(OverflowException)
					{
						retVal = UInt32.Parse(str.ToString());
					}
					return(retVal);
				}
				case SQLType.SQL_SMALLINT:
				{
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, 128);
					object retVal;
					try
					{
						retVal = Int16.Parse(str.ToString());
					}
					catch(OverflowException)
					{
						retVal = UInt16.Parse(str.ToString());
					}
					return(retVal);
				}
				case SQLType.SQL_INTERVAL_HOUR_TO_SECOND:
				{
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetInterval(resultRow, (short)column, str, 128);

					// The driver text is parsed as a TimeSpan, so it must use the h:mm:ss layout
					// TimeSpan.Parse accepts.
					return(TimeSpan.Parse(str.ToString()));
				}
				case SQLType.SQL_REAL:
				{
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, 128);

					return Single.Parse(str.ToString(), System.Globalization.CultureInfo.InvariantCulture );
				}
				case SQLType.SQL_FLOAT:
				case SQLType.SQL_DOUBLE:
				{
					StringBuilder str = new StringBuilder(128);   // does not include teminating NULL character
					DNetGetString(resultRow, (short)column, str, 128);

					return Double.Parse(str.ToString(), System.Globalization.CultureInfo.InvariantCulture );
				}
				case SQLType.SQL_DATE:
				case SQLType.SQL_TYPE_DATE:
				{
					short year = 0;
					ushort month=0;
					ushort day=0;
					
					DNetGetDate(resultRow, (short)column, ref year, ref month, ref day);
					return new DateTime(year, month, day );
				}
				case SQLType.SQL_TIME:
				case SQLType.SQL_TYPE_TIME:
				{
					ushort hour=0;
					ushort minute=0;
					ushort second=0;

					DNetGetTime(resultRow, (short)column, ref hour, ref minute, ref second);
					// A time has no date part, so it is returned on 1 January of year 1.
					return new DateTime(1, 1, 1, hour, minute, second );
				}
				case SQLType.SQL_TIMESTAMP:
				case SQLType.SQL_TYPE_TIMESTAMP:
				{                  
					short year = 0;
					ushort month=0;
					ushort day=0;
					ushort hour=0;
					ushort minute=0;
					ushort second=0;
					uint fraction=0;

					DNetGetTimeStamp(resultRow, (short)column, ref year, ref month, ref day, ref hour, ref minute, ref second, ref fraction);

					// The driver fraction is in billionths of a second; dividing by 1000000 keeps
					// whole milliseconds, e.g. 123456789 becomes 123 ms and the rest is dropped.
					return new DateTime(
						Convert.ToInt32(year),
						Convert.ToInt32(month),
						Convert.ToInt32(day),
						Convert.ToInt32(hour),
						Convert.ToInt32(minute),
						Convert.ToInt32(second),
						Convert.ToInt32(fraction / BILLIONTHS_PER_MILLISEC));
				}
				case SQLType.SQL_BIT:
				{
					StringBuilder str = new StringBuilder(128);
					DNetGetString(resultRow, (short)column, str, 128);

					// Only the exact text "1" is true; anything else, including "true", reads as
					// false.
					if(str.ToString() == "1")
						return(true);
					return(false);
				}
				case SQLType.SQL_TINYINT:
				{
					StringBuilder str = new StringBuilder(128);
					DNetGetString(resultRow, (short)column, str, 128);
					// Byte.Parse has no signed fallback, so a negative or out-of-range tinyint
					// throws here.
					return(Byte.Parse(str.ToString()));
				}
				case SQLType.SQL_BIGINT:
				{
					StringBuilder str = new StringBuilder(128);
					DNetGetString(resultRow, (short)column, str, 128);
					object retVal;
					try
					{
						retVal = Int64.Parse(str.ToString());
					}
					catch(OverflowException)
					{
						retVal = UInt64.Parse(str.ToString());
					}
					return(retVal);
				}
				case SQLType.SQL_LONGVARBINARY:
				case SQLType.SQL_VARBINARY:
				case SQLType.SQL_BINARY:
				{
					if(typeId == SQLType.SQL_LONGVARBINARY)
					{
						IntPtr binBuffer = IntPtr.Zero;
						byte[] byteArray;
						int bufSize;
						bool outOfMem;
						SQLRetCode retVal;
						
						byteArray = null;
						bufSize = 0;
						outOfMem = false;
						
						retVal = (SQLRetCode)DNetGetLongBinary(_hstmt, (short)column, out binBuffer, ref bufSize, ref outOfMem);
						
						if(outOfMem)
						{
							throw new OutOfMemoryException();
						}
						handleError(retVal);
						if(retVal == SQLRetCode.SQL_NO_DATA_FOUND)
						{
							return null;
						}
						
						// we have a goody, stash it into the byteArray and ship it back.
						byteArray = new byte[bufSize];
						// bufSize is the length reported by the native read, and the managed array
						// is sized from it before the native buffer is copied in.
						DNetGetBinaryValue(byteArray, ref binBuffer, bufSize);
						return byteArray;
					}
					else
					{
						byte[] byteArray = new byte[size];
						int realLength = 0;
						DNetGetBinary(resultRow, (short)column, byteArray, (int)size, ref realLength);
                        
						// resize the array to its real length
						Array.Resize<Byte>(ref byteArray, realLength);

						return byteArray;
					}
				}
				case SQLType.SQL_GUID:
				{
					StringBuilder str = new StringBuilder(128);
					DNetGetString(resultRow, (short)column, str, 128);
					return new System.Guid(str.ToString());
				}
				case SQLType.SQL_SS_TIMESTAMPOFFSET:
				{                  
					short year=0;
					ushort month=0;
					ushort day=0;
					ushort hour=0;
					ushort minute=0;
					ushort second=0;
					uint fraction=0;
					short tz_hour=0;
					short tz_minute=0;

					DNetGetTimeStampWithTimeZone(resultRow, (short)column, ref year, ref month, ref day, ref hour, ref minute, ref second, ref fraction, ref tz_hour, ref tz_minute);

					// Note that DateTimeWithTimeZone.ToString() would output the UNIVERSAL time of day (offset applied).
					// This is not the same as what we get back from the driver.  Driver returns local tod and tz offset separately.
					return new DateTimeWithTimeZone(
						Convert.ToInt32(year),
						Convert.ToInt32(month),
						Convert.ToInt32(day),
						Convert.ToInt32(hour),
						Convert.ToInt32(minute),
						Convert.ToInt32(second),
						Convert.ToInt32(fraction / BILLIONTHS_PER_MILLISEC),
						Convert.ToInt32(tz_hour),
						Convert.ToInt32(tz_minute));
				}
				default:
					break;
			}
			// Unsupported column types come back as null, the same as a SQL NULL, so callers
			// cannot tell them apart.
			return null;
		}

		/// <summary>
		/// Sets the params
		/// </summary>
		private void setParams()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			if(!this._prepared)
			{
				DNetPrintError(-10199);
				throw new FatalException();
			}
			// More parameters than markers are allowed and all of them are sent; fewer than the
			// statement needs is fatal.
			if(_paramCol.Count < _params)
			{
				DNetPrintError(-10200, this._sqlText, _params.ToString(), _paramCol.Count.ToString());
				throw new FatalException();
			}

			for(short i = 1; i <= _paramCol.Count; i++)
			{
				DBParameter param = (DBParameter)this._paramCol[i];
                
				// A parameter is only rebound when its type, size or scale has changed, and the
				// flag is cleared after a successful bind so the next run reuses the binding.
				if(param.HasChanged)	// BEGIN Rebind
				{
					// Decimal and numeric parameters are bound by precision rather than size,
					// since their size is the digit count, not a byte length.
					if(param.DbType == SQLType.SQL_DECIMAL || param.DbType == SQLType.SQL_NUMERIC)
					{
						ret = (SQLRetCode)DNetSQLBindParameter(_hstmt, (short)i, (short)param.DbType, param.Precision, param.Scale , _paramRow);
					}
					else
					{
						ret = (SQLRetCode)DNetSQLBindParameter(_hstmt, (short)i, (short)param.DbType, param.Size, param.Scale , _paramRow);
					}
					handleError(ret);
					param.HasChanged = false;
				}		// END Rebind
				
				// Output-only parameters get no value set; their value is read back by getParams
				// after execution.
				if(param.Direction == System.Data.ParameterDirection.Input
					|| param.Direction == System.Data.ParameterDirection.InputOutput)
				{
					setValue(_paramRow, i, param.DbType, param.Value);
				}
			}
		}

		/// <summary>
		/// Gets the params
		/// </summary>
		private void getParams()
		{
			for(short i = 1; i <= _paramCol.Count; i++)
			{
				DBParameter param = (DBParameter)this._paramCol[i];

				// Every parameter other than Input is read back, including return values.
				if(param.Direction != System.Data.ParameterDirection.Input)
				{
					param.Value = GetValue(_paramRow, (short)i, param.DbType, param.Size);
				}
			}
		}
      
		/// <summary>
		/// Gets the ODBC string for the error
		/// </summary>
		/// <returns>The ODBC string for the error</returns>
		private string getErrorString()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			int native = 0;
			short textLengthPtr = 0;

			// The SQLSTATE buffer holds the five state characters; the message buffer of 512
			// matches the length passed to the diagnostic call.
			StringBuilder sqlstate = new StringBuilder(5);
			StringBuilder messageText = new StringBuilder(512);

			// Handle type 3 is the statement handle type, and only the first diagnostic record is
			// read, so later messages for the same call are not shown.
			ret = (SQLRetCode)DNetSQLGetDiagRec(3, this._hstmt, 1, sqlstate, ref native, messageText, 512, ref textLengthPtr);
           
			if( ret == SQLRetCode.SQL_SUCCESS ) 
			{
				return(sqlstate.ToString() + " : " + native.ToString() + " : " + messageText.ToString());
			}
			return null;
		}

		/// <summary>
		/// Sets the value for the parameter specified.
		/// </summary>
		/// <param name="paramRow">A pointer to the parameter</param>
		/// <param name="num">The parameter number to set</param>
		/// <param name="paramType">The database type of the parameter</param>
		/// <param name="value">The value of the parameter</param>
		private static void setValue(IntPtr paramRow, int num, SQLType paramType, object value)
		{
			string valueString = null;
			// Check the type of the value
			if(value != null && getType(paramType) != value.GetType())
			{
				DNetPrintError(-10201, num.ToString(), getType(paramType).ToString(), value.GetType().ToString());
				throw new FatalException();
			}
			switch(paramType)
			{
				case SQLType.SQL_LONGVARCHAR:
				case SQLType.SQL_VARCHAR:
				case SQLType.SQL_CHAR:
				{
					valueString = (string)value;
					if(valueString == null)
					{
						// Null is sent as a null string with length zero; the native side decides
						// how that is stored.
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_WLONGVARCHAR:
				case SQLType.SQL_WVARCHAR:
				case SQLType.SQL_WCHAR:
				{
					valueString = (string)value;
					if(valueString == null)
					{
						DNetSetWString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						DNetSetWString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}

				case SQLType.SQL_GUID:
				case SQLType.SQL_BIGINT:
				case SQLType.SQL_TINYINT:
				case SQLType.SQL_INTEGER:
				case SQLType.SQL_SMALLINT:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						// Integer and GUID values are sent as their ToString text and converted by
						// the database.
						valueString = value.ToString();
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_DECIMAL:
				case SQLType.SQL_NUMERIC:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						// Decimals and floating values use the invariant culture so the text
						// always has a period as decimal separator.
						valueString = ((decimal)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_FLOAT:
				case SQLType.SQL_DOUBLE:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						valueString = ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_REAL:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						valueString = ((float)value).ToString(CultureInfo.InvariantCulture);
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_INTERVAL_HOUR_TO_SECOND:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetInterval(paramRow, (short)num, valueString, 0);
					}
					else
					{
						valueString = value.ToString();
						DNetSetInterval(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				
				case SQLType.SQL_DATE:
				case SQLType.SQL_TYPE_DATE:
				{
					if(value == null)
					{
						// For null dates the parts are zero and the isNull flag carries the null.
						DNetSetDate(paramRow, (short)num, 0, 0, 0, true);
					}
					else
					{
						short year = (short)((DateTime)value).Year;
						ushort month = (ushort)((DateTime)value).Month;
						ushort day = (ushort)((DateTime)value).Day;
						DNetSetDate(paramRow, (short)num, year, month, day, false);
					}
					break;
				}
				case SQLType.SQL_TIME:
				case SQLType.SQL_TYPE_TIME:
				{
					if(value == null)
					{
						DNetSetTime(paramRow, (short)num, 0, 0, 0, true);
					}
					else
					{
						ushort hour = (ushort)((DateTime)value).Hour;
						ushort minute = (ushort)((DateTime)value).Minute;
						ushort second = (ushort)((DateTime)value).Second;
						DNetSetTime(paramRow, (short)num, hour, minute, second, false);
					}
					break;
				}
				case SQLType.SQL_TIMESTAMP:
				case SQLType.SQL_TYPE_TIMESTAMP:
				{
					if(value == null)
					{
						DNetSetTimeStamp(paramRow, (short)num, 0, 0, 0, 0, 0, 0, 0, true);
					}
					else
					{
						short year = (short)((DateTime)value).Year;
						ushort month = (ushort)((DateTime)value).Month;
						ushort day = (ushort)((DateTime)value).Day;
						ushort hour = (ushort)((DateTime)value).Hour;
						ushort minute = (ushort)((DateTime)value).Minute;
						ushort second = (ushort)((DateTime)value).Second;
						// Milliseconds are scaled up to billionths, e.g. 250 ms becomes 250000000;
						// ticks below a millisecond are lost.
						uint fraction = (uint)((DateTime)value).Millisecond * BILLIONTHS_PER_MILLISEC;
						DNetSetTimeStamp(paramRow, (short)num, year, month, day, hour, minute, second, fraction, false);
					}
					break;
				}
				case SQLType.SQL_BIT:
				{
					if(value == null)
					{
						valueString = null;
						DNetSetString(paramRow, (short)num, valueString, 0);
					}
					else
					{
						if((bool)value)
						{
							valueString = "1";
						}
						else
						{
							valueString = "0";
						}
						DNetSetString(paramRow, (short)num, valueString, valueString.Length);
					}
					break;
				}
				case SQLType.SQL_BINARY:
				case SQLType.SQL_VARBINARY:
				case SQLType.SQL_LONGVARBINARY:
				{
					byte[] byteArray;
					byteArray = (byte[])value;
					if(byteArray == null)
					{
						DNetSetBinary(paramRow, (short)num, byteArray, 0);
					}
					else
					{
						DNetSetBinary(paramRow, (short)num, byteArray, byteArray.Length);
					}
					break;
				}

				case SQLType.SQL_SS_TIMESTAMPOFFSET:
					{
						if(value == null)
						{
							DNetSetTimeStampWithTimeZone(paramRow, (short)num, 0, 0, 0, 0, 0, 0, 0, 0, 0, true);
						}
						else
						{
							short year = (short)((DateTimeWithTimeZone)value).Year;
							ushort month = (ushort)((DateTimeWithTimeZone)value).Month;
							ushort day = (ushort)((DateTimeWithTimeZone)value).Day;
							ushort hour = (ushort)((DateTimeWithTimeZone)value).Hour;
							ushort minute = (ushort)((DateTimeWithTimeZone)value).Minute;
							ushort second = (ushort)((DateTimeWithTimeZone)value).Second;
							uint fraction = (uint)((DateTimeWithTimeZone)value).Millisecond * BILLIONTHS_PER_MILLISEC;
							// The timezone parts are cast to ushort for the native call, so a
							// negative offset is passed as its two's complement value.
							ushort tz_hour = (ushort)((DateTimeWithTimeZone)value).TimeZoneHour;
							ushort tz_minute = (ushort)((DateTimeWithTimeZone)value).TimeZoneMinute;
							DNetSetTimeStampWithTimeZone(paramRow, (short)num, year, month, day, hour, minute, second, fraction, tz_hour, tz_minute, false);
						}
						break;
					}
			}
		}
	}
}
