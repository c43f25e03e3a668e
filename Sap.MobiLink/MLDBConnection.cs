/*
 * Wraps a native ODBC connection, whose pointers are held in a ConnInfo, so script code can
 * commit, roll back, create commands and close it. Commit and Rollback first check that the
 * connection handle is set and then the data pointer, and only then end the transaction through
 * the native library. Every native return code passes through handleError, which turns ODBC
 * results into FatalException, ServerException or SynchronizationException and writes diagnostics.
 * Commands get statement handles from createStmt and give them back through freeStmt. Close first
 * runs the callbacks registered through OnClose, then frees the native connection and sets all
 * three pointers to zero, so later calls take the "handle is zero" path.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Sap.MobiLink.Script;

namespace Sap.MobiLink
{
	public sealed class MLDBConnection: DBConnection
	{
		/// <summary>
		/// Delegate behind OnClose; Close invokes it before the native connection is freed, so
		/// subscribers can release their own native resources first.
		/// </summary>
		private CloseCallback h;

		/// <summary>
		/// Holds the factory, data and connection handle pointers; Close sets them to zero, and the
		/// other methods test them before any native call.
		/// </summary>
		private ConnInfo _connInfo;

		[DllImport("dnetodbc17.dll")]
		private static extern short DNetSQLAllocHandle(short type, IntPtr inHandle, ref IntPtr outHandle);

		[DllImport("dnetodbc17.dll")]
		private static extern short DNetSQLFreeHandle(short type, IntPtr hstmt, ref IntPtr resultRow);

		[DllImport("dnetodbc17.dll")]
		private static extern short DNetSQLEndTran(short handleType, IntPtr handle, short completionType);

		[DllImport("dnetodbc17.dll")]
		private static extern short DNetSQLGetDiagRec(short handleType, IntPtr handle, short recNumber, StringBuilder sqlstate, ref int nativeErrorPtr, StringBuilder messageText, short bufferLength, ref short textLengthPtr);

		[DllImport("mldnet17.dll")]
		private static extern int DNetPrintError(int fmt_id, params string[] args);

		[DllImport("mldnet17.dll")]
		private static extern int DNetPrintWarning(int fmt_id, params string[] args);

		[DllImport("mldnet17.dll")]
		private static extern int DNetPrintMsg(int fmt_id, params string[] args);

		[DllImport("mldnet17.dll")]
		private static extern void DNetFreeConnect(IntPtr conn_fact, ref IntPtr conn_data, ref IntPtr conn_handle);

		private MLDBConnection() {}
	
		public MLDBConnection(ConnInfo conn_info)
		{
			_connInfo = conn_info;
		}

		~MLDBConnection()
		{
			this.Close();
		}

		public override void Commit()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			// Both the handle and the data pointer must be non-zero; each missing pointer prints
			// its own error code and throws FatalException.
			if (_connInfo._connHandle != IntPtr.Zero)
			{
				if (_connInfo._connData != IntPtr.Zero)
				{
					ret = (SQLRetCode) MLDBConnection.DNetSQLEndTran(MLODBC.SQL_HANDLE_DBC, _connInfo._connHandle, MLODBC.SQL_COMMIT);
					this.handleError(ret);
				}
				else
				{
					MLDBConnection.DNetPrintError(-10202);
					throw new FatalException();
				}
			}
			else
			{
				MLDBConnection.DNetPrintError(-10203);
				throw new FatalException();
			}
		}

		public override void Rollback()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			if (_connInfo._connHandle != IntPtr.Zero)
			{
				if (_connInfo._connData != IntPtr.Zero)
				{
					ret = (SQLRetCode) MLDBConnection.DNetSQLEndTran(MLODBC.SQL_HANDLE_DBC, _connInfo._connHandle, MLODBC.SQL_ROLLBACK);
					this.handleError(ret);
				}
				else
				{
					MLDBConnection.DNetPrintError(-10202);
					throw new FatalException();
				}
			}
			else
			{
				MLDBConnection.DNetPrintError(-10203);
				throw new FatalException();
			}
		}

		/// <summary>
		/// Because of the handle check, a second call, including the one from the finalizer, does
		/// nothing.
		/// </summary>
		public override void Close()
		{
			if (_connInfo._connHandle != IntPtr.Zero)
			{
				// Runs before the pointers are freed, so readers and commands can still use the
				// connection while they clean up.
				if (h != null)
					h();
				// The native free runs only when the factory and data pointers are both set, but
				// all three pointers are cleared either way.
				if (_connInfo._connFactory != IntPtr.Zero && _connInfo._connData != IntPtr.Zero)
				{
					MLDBConnection.DNetFreeConnect(_connInfo._connFactory, ref _connInfo._connData, ref _connInfo._connHandle);
				}
				_connInfo._connFactory = IntPtr.Zero;
				_connInfo._connData = IntPtr.Zero;
				_connInfo._connHandle = IntPtr.Zero;
			}
		}

		public override DBCommand CreateCommand()
		{
			return new MLDBCommand(this);
		}

		/// <summary>
		/// The synchronized accessors lock on this instance while the delegate is combined or
		/// removed.
		/// </summary>
		internal event CloseCallback OnClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				h += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				h -= value;
			}
		}

		/// <summary>
		/// SQL_SUCCESS, SQL_STILL_EXECUTING and SQL_NO_DATA_FOUND return without action.
		/// SQL_SUCCESS_WITH_INFO writes the diagnostic to standard output. SQL_ERROR writes it to
		/// standard error and throws ServerException. If no diagnostic can be read, FatalException
		/// is thrown in either of those two cases. Any unlisted code throws ServerException.
		/// </summary>
		private void handleError(SQLRetCode ret)
		{
			string err=null;

			if (ret == SQLRetCode.SQL_SUCCESS)
			{
			}
			else if (ret == SQLRetCode.SQL_SUCCESS_WITH_INFO)
			{
				err = this.getErrorString();
				if (err != null)
				{
					Console.Out.Write(this.getErrorString());
				}
				else
				{
					throw new FatalException();
				}
			}
			else if (ret == SQLRetCode.SQL_ERROR)
			{
				err = this.getErrorString();
				if (err != null)
					Console.Error.Write(err);
				else
					throw new FatalException();
				// Reached only after the diagnostic text has been written, so the caller always
				// sees ServerException for SQL_ERROR when a diagnostic exists.
				throw new ServerException();
			}
			else if (ret == SQLRetCode.SQL_STILL_EXECUTING)
			{
			}
			else if (ret == SQLRetCode.SQL_NO_DATA_FOUND)
			{
			}
			else if (ret == SQLRetCode.SQL_INVALID_HANDLE)
			{
				MLDBConnection.DNetPrintError(-10203);
				throw new FatalException();
			}
			else if (ret == SQLRetCode.SQL_NEED_DATA)
			{
				throw new SynchronizationException();
			}
			else
			{
				throw new ServerException();
			}
		}

		internal IntPtr createStmt()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			IntPtr hStmt = IntPtr.Zero;

			if (_connInfo._connHandle != IntPtr.Zero)
			{
				// If handleError does not throw, the new statement handle is returned, even when
				// the result was SQL_SUCCESS_WITH_INFO.
				ret = (SQLRetCode) MLDBConnection.DNetSQLAllocHandle(MLODBC.SQL_HANDLE_STMT, _connInfo._connHandle, ref hStmt);
				this.handleError(ret);
				return hStmt;
			}
			else
			{
				MLDBConnection.DNetPrintError(-10203);
				throw new FatalException();
			}
		}

		internal void freeStmt(IntPtr hstmt, ref IntPtr resultRow)
		{
			// resultRow is passed by reference so the native side can update the caller's row
			// pointer.
			MLDBConnection.DNetSQLFreeHandle(MLODBC.SQL_HANDLE_STMT, hstmt, ref resultRow);
		}

		/// <summary>
		/// Reads only the first diagnostic record of the connection handle, with a message of up to
		/// 512 characters. For example, state "HY000", native -100 and message "x" give "HY000 :
		/// -100 : x". Any return other than SQL_SUCCESS yields null.
		/// </summary>
		private string getErrorString()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			int nativeError = 0;
			short textLength = 0;
			StringBuilder sqlState = new StringBuilder(5);
			StringBuilder message = new StringBuilder(512);

			ret = (SQLRetCode) MLDBConnection.DNetSQLGetDiagRec(MLODBC.SQL_HANDLE_DBC, _connInfo._connHandle, 1, sqlState, ref nativeError, message, 512, ref textLength);
			if (ret == SQLRetCode.SQL_SUCCESS)
				return sqlState.ToString() + " : " + nativeError + " : " + message.ToString();
			return null;
		}

	}
}
