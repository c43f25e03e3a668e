/*
 * Reads the result rows of a statement run by an MLDBCommand. The constructor describes each
 * column once through the native describe call, caches its name, size and type, and subscribes
 * Close to the command's OnClose. NextRow fetches one row and converts each column through the
 * command's GetValue; it returns null at the end of the data or after Close. Native column numbers
 * start at 1, while the cached arrays start at 0. Close deletes each column's native buffer,
 * unsubscribes, and clears all state; the _row check lets it run more than once.
 */
using System;
using System.Text;
using System.Data.Common;
using Sap.MobiLink.Script;
using System.Runtime.InteropServices;

namespace Sap.MobiLink
{
	public sealed class MLDBRowReader: DBRowReader
	{
		private MLDBCommand _command = null;
		private IntPtr _hstmt = IntPtr.Zero;
		private IntPtr _row = IntPtr.Zero;

		private int _columns;
		private string [] _colName;
		private uint[] _colSize;
		private SQLType[] _colType;
		/// <summary>
		/// The same delegate instance is kept so Close can remove exactly what the constructor
		/// added.
		/// </summary>
		private CloseCallback _callback;

		[DllImport("dnetodbc17.dll", EntryPoint="DNetSQLDescribeCol")]
		private static extern short DNetSQLDescribeCol(IntPtr hstmt, short column, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder colname, short colnamelen, ref short pcolnamelen, ref short type, ref uint size, ref short scale, ref short nullable, IntPtr resultRow);

		[DllImport("dnetodbc17.dll", EntryPoint="DNetSQLFetch")]
		private static extern short DNetSQLFetch(IntPtr hstmt);

		[DllImport("dnetodbc17.dll", EntryPoint="DNetDeleteParam")]
		private static extern void DNetDeleteParam(IntPtr resultRow, short column, short type);

		private MLDBRowReader()
		{
		}

		~MLDBRowReader()
		{
			this.Close();
		}

		internal MLDBRowReader(MLDBCommand command, IntPtr hstmt, int columns, IntPtr resultRow)
		{
			_hstmt = IntPtr.Zero;
			_row = IntPtr.Zero;

			StringBuilder column_name = new StringBuilder(256);

			// Input is checked before any field is set, so a rejected call leaves the reader in
			// its empty state.
			if (command == null || hstmt == IntPtr.Zero || resultRow == IntPtr.Zero)
				throw new FatalException();

			_command = command;
			_hstmt = hstmt;
			_row = resultRow;
			_columns = columns;
			_colName = new string[_columns];
			_colSize = new uint[_columns];
			_colType = new SQLType[_columns];
			_callback = new CloseCallback(this.Close);

			for (int column = 0; column < columns; ++column)
			{
				// Native columns start at 1, so array slot 0 describes column 1. The one
				// StringBuilder is reused, so its text is copied out right away.
				getColumnDesc(column + 1, ref column_name, ref _colSize[column], ref _colType[column], _row);
				_colName[column] = column_name.ToString();
			}

			// Subscribed only after every column is described; if a describe throws, no
			// subscription exists.
			_command.OnClose += _callback;
		}

		public override Object[] NextRow()
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			Object[] row = new Object[_columns];

			// After Close, _row is zero, so the reader reports no more rows.
			if (_row == IntPtr.Zero)
				return null;

			ret = (SQLRetCode) MLDBRowReader.DNetSQLFetch(_hstmt);
			// handleError throws on failure and returns quietly on SQL_NO_DATA_FOUND, so the next
			// check ends the iteration.
			_command.handleError(ret);
			if (ret == SQLRetCode.SQL_NO_DATA_FOUND)
				return null;

			for (int i = 0; i < _columns; i++)
				row[i] = _command.GetValue(_row, i + 1, _colType[i], _colSize[i]);

			return row;
		}

		public override void Close()
		{
			if (_row != IntPtr.Zero)
			{
				for (int i = 0; i < _columns; i++)
				{
					MLDBRowReader.DNetDeleteParam(_row, (short)(i + 1), (short)_colType[i]);
				}
				// Unsubscribed before _command is cleared, because the removal needs the command
				// reference.
				_command.OnClose -= _callback;
				_command = null;
				_hstmt = IntPtr.Zero;
				_row = IntPtr.Zero;
				_columns = 0;
				_colName = null;
				_colSize = null;
				_colType = null;
				_callback = null;
			}
		}

		public override string[] ColumnNames
		{
			get { return _colName; }
		}

		public override SQLType[] ColumnTypes
		{
			get { return _colType; }
		}

		/// <summary>
		/// Writes the name into colName and the size into colLength, and casts the native type code
		/// to SQLType; the scale and nullability it reads are discarded.
		/// </summary>
		private void getColumnDesc(int column, ref StringBuilder colName, ref uint colLength, ref SQLType type, IntPtr resultRow)
		{
			SQLRetCode ret = SQLRetCode.SQL_SUCCESS;
			short columnNameLengthPtr = 0;
			short decimalDigitsPtr = 0;
			short nullablePtr = 0;

			short typePtr = 0;

			ret = (SQLRetCode) MLDBRowReader.DNetSQLDescribeCol(_hstmt, (short) column, colName, 128, ref columnNameLengthPtr, ref typePtr, ref colLength, ref decimalDigitsPtr, ref nullablePtr, resultRow);

			_command.handleError(ret);

			type = (SQLType) typePtr;
		}

	}
}
