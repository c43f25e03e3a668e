/*
 * Checks the MobiLink script database API over a file-backed connection. Open wraps
 * ServerConnection.Open for a new or given file, Run executes a statement for its row count, and
 * Scalar returns the first column of the first row. The tests cover prepared parameters of many
 * SQL types, transactions, input-output parameters, and closing a connection under an open reader.
 * They also cover text encoding and file release, driver errors reported as
 * SynchronizationException or FatalException, and the download-table list built through native
 * helpers.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Sap.MobiLink;
using Sap.MobiLink.Script;
using Xunit;

public class MobiLinkTests
{
    /// <summary>
    /// Without a name, each call gets a fresh uniquely named file, so tests share no data. Passing
    /// the same name reopens one file.
    /// </summary>
    static MLDBConnection Open(string file = null)
    {
        file = file ?? Path.Combine(Path.GetTempPath(), "ml-" + Guid.NewGuid().ToString("N") + ".db");
        return new MLDBConnection(ServerConnection.Open(file));
    }

    static int Run(DBConnection conn, string sql)
    {
        DBCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteNonQuery();
    }

    static object Scalar(DBConnection conn, string sql)
    {
        DBCommand cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        // Reads only the first row. NextRow returns null at the end of the rows, and indexing that
        // fails, so this suits only queries known to return a row.
        return cmd.ExecuteReader().NextRow()[0];
    }

    [Fact]
    public void RunsStatementsAndPreparedQueriesWithTypedValues()
    {
        MLDBConnection conn = Open();
        // A CREATE statement reports 0 affected rows.
        Assert.Equal(0, Run(conn, "CREATE TABLE t (i INTEGER, s VARCHAR(10), w NVARCHAR(10), d DECIMAL(6,2), f DOUBLE, r REAL, " +
                                 "sm SMALLINT, ti TINYINT, b BIGINT, bit BIT, dt DATE, tm TIME, ts TIMESTAMP, bin VARBINARY(8), " +
                                 "g GUID, lv TEXT, lb LONGVARBINARY)"));
        DBCommand insert = conn.CreateCommand();
        insert.CommandText = "INSERT INTO t VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
        insert.Prepare();
        var guid = Guid.NewGuid();
        // values[i] is bound with types[i]. The 5000-character text and the 3000-byte binary must
        // come back whole even though every parameter sets Size to 10.
        object[] values = { 5, "abc", "\u00e9t\u00e9", 12.25m, 2.5, 0.5f, (short)-3, (byte)9, -(1L << 40), true,
                            new DateTime(2024, 2, 29), new DateTime(1, 1, 1, 23, 59, 58), new DateTime(2024, 1, 2, 3, 4, 5, 600),
                            new byte[] { 9, 8 }, guid, new string('x', 5000), new byte[3000] };
        SQLType[] types = { SQLType.SQL_INTEGER, SQLType.SQL_VARCHAR, SQLType.SQL_WVARCHAR, SQLType.SQL_DECIMAL, SQLType.SQL_DOUBLE,
                            SQLType.SQL_REAL, SQLType.SQL_SMALLINT, SQLType.SQL_TINYINT, SQLType.SQL_BIGINT, SQLType.SQL_BIT,
                            SQLType.SQL_TYPE_DATE, SQLType.SQL_TIME, SQLType.SQL_TYPE_TIMESTAMP, SQLType.SQL_VARBINARY, SQLType.SQL_GUID,
                            SQLType.SQL_LONGVARCHAR, SQLType.SQL_LONGVARBINARY };
        for (int i = 0; i < values.Length; i++)
        {
            // Size, precision and scale are set alike on every parameter. The decimal 12.25 fits
            // DECIMAL(6,2).
            insert.Parameters.Add(new DBParameter(types[i], values[i]) { Size = 10, Precision = 6, Scale = 2 });
        }
        Assert.Equal(1, insert.ExecuteNonQuery());
        ((DBParameter)insert.Parameters[1]).Value = 6;
        Assert.Equal(1, insert.ExecuteNonQuery());
        conn.Commit();

        DBCommand select = conn.CreateCommand();
        select.CommandText = "SELECT * FROM t WHERE i = 6";
        DBRowReader reader = select.ExecuteReader();
        Assert.Equal("tm", reader.ColumnNames[11]);
        object[] row = reader.NextRow();
        // The values come back as the types the SQLite driver reports for the columns: DECIMAL,
        // NVARCHAR and GUID as VARCHAR, REAL as DOUBLE.
        object[] expected = { 6, "abc", "\u00e9t\u00e9", "12.25", 2.5, 0.5, (short)-3, (byte)9, -(1L << 40), true,
                              values[10], values[11], values[12], values[13], guid.ToString(), values[15], values[16] };
        Assert.Equal(expected, row);
        Assert.Null(reader.NextRow());

        // Both inserted rows are updated.
        Assert.Equal(2, Run(conn, "UPDATE t SET s = NULL"));
        select.CommandText = "SELECT s, tm FROM t";
        row = select.ExecuteReader().NextRow();
        Assert.Null(row[0]);
        Assert.Equal(new DateTime(1, 1, 1, 23, 59, 58), row[1]);
    }

    [Fact]
    public void KeepsParametersTransactionsAndClosesWhatDependsOnAConnection()
    {
        MLDBConnection conn = Open();
        Run(conn, "CREATE TABLE k (id INTEGER, span VARCHAR(20))");
        conn.Commit();

        DBCommand insert = conn.CreateCommand();
        insert.CommandText = "INSERT INTO k VALUES (?, ?)";
        insert.Prepare();
        insert.Parameters.Add(new DBParameter(SQLType.SQL_INTEGER, 1));
        // The hour-to-second interval built from the TimeSpan lands in the VARCHAR column as
        // 04:05:06.
        insert.Parameters.Add(new DBParameter(SQLType.SQL_INTERVAL_HOUR_TO_SECOND, new TimeSpan(4, 5, 6)) { Size = 20 });
        insert.ExecuteNonQuery();
        Assert.Equal("04:05:06", Scalar(conn, "SELECT span FROM k"));
        // Rollback discards the uncommitted insert, leaving k empty. The prepared command and its
        // parameters stay usable for the insert that follows.
        conn.Rollback();
        DBCommand check = conn.CreateCommand();
        check.CommandText = "SELECT id FROM k";
        Assert.Null(check.ExecuteReader().NextRow());
        insert.ExecuteNonQuery();
        conn.Commit();
        Assert.Equal(1, Scalar(conn, "SELECT COUNT(*) FROM k"));

        DBCommand echo = conn.CreateCommand();
        echo.CommandText = "SELECT ?, ?";
        echo.Prepare();
        // Echoed through SELECT ?, ?, the input-output parameter keeps its value, while the
        // output-only parameter comes back null although it was given 99.
        var inout = new DBParameter(SQLType.SQL_VARCHAR, "kept") { Direction = ParameterDirection.InputOutput, Size = 10 };
        var output = new DBParameter(SQLType.SQL_INTEGER, 99) { Direction = ParameterDirection.Output };
        echo.Parameters.Add(inout);
        echo.Parameters.Add(output);
        echo.ExecuteNonQuery();
        Assert.Equal("kept", inout.Value);
        Assert.Null(output.Value);

        DBCommand query = conn.CreateCommand();
        query.CommandText = "SELECT id FROM k";
        DBRowReader reader = query.ExecuteReader();
        // Closing the connection ends the open reader, which then reports no more rows. Later
        // Commit and CreateCommand throw FatalException, and a second Close is allowed.
        conn.Close();
        Assert.Null(reader.NextRow());
        Assert.Throws<FatalException>(() => conn.Commit());
        Assert.Throws<FatalException>(() => conn.CreateCommand());
        conn.Close();
    }

    [Fact]
    public void ReadsTextWholeAndGivesTheConnectionBackUnlocked()
    {
        string file = Path.Combine(Path.GetTempPath(), "ml-" + Guid.NewGuid().ToString("N") + ".db");
        MLDBConnection conn = Open(file);
        Run(conn, "CREATE TABLE c (s VARCHAR(4), w NVARCHAR(6))");
        // Four non-ASCII characters in VARCHAR(4) and six in NVARCHAR(6) must come back without
        // truncation, though each character takes more than one byte in UTF-8.
        Run(conn, "INSERT INTO c VALUES ('\u00e9\u00e8\u00ea\u00eb', '\u6771\u4eac\u5927\u962a\u540d\u53e4')");
        conn.Commit();
        // This insert is never committed. After Close, a second connection on the same file can
        // write and deletes exactly 1 row, so the uncommitted insert was discarded.
        Run(conn, "INSERT INTO c VALUES ('x', 'y')");
        DBCommand query = conn.CreateCommand();
        query.CommandText = "SELECT s, w FROM c";
        Assert.Equal(new object[] { "\u00e9\u00e8\u00ea\u00eb", "\u6771\u4eac\u5927\u962a\u540d\u53e4" }, query.ExecuteReader().NextRow());
        conn.Close();

        MLDBConnection other = Open(file);
        Assert.Equal(1, Run(other, "DELETE FROM c"));
        other.Commit();
        other.Close();
    }

    // The server's log is a file the native library finds in its environment.
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public void ReportsDriverErrorsAndMisuseAsTheCodesExceptions()
    {
        string log = Path.Combine(Path.GetTempPath(), "ml-log-" + Guid.NewGuid().ToString("N"));
        // setenv changes the native process environment that the library reads. On Unix,
        // Environment.SetEnvironmentVariable does not reach it.
        setenv("MLSTUB_LOG", log, 1);
        try
        {
            MLDBConnection conn = Open();
            // Driver errors in the SQL, here a syntax error and a missing table, surface as
            // SynchronizationException.
            Assert.Throws<SynchronizationException>(() => Run(conn, "SELEC 1"));
            Assert.Throws<SynchronizationException>(() => Run(conn, "INSERT INTO nowhere VALUES (1)"));

            Run(conn, "CREATE TABLE p (a INTEGER, b INTEGER)");
            DBCommand insert = conn.CreateCommand();
            insert.CommandText = "INSERT INTO p VALUES (?, ?)";
            insert.Prepare();
            insert.Parameters.Add(new DBParameter(SQLType.SQL_INTEGER, 1));
            // Misused parameters raise FatalException: first one parameter for two markers, then a
            // string for an INTEGER parameter. Each failure also writes a line to the log, checked
            // next.
            Assert.Throws<FatalException>(() => insert.ExecuteNonQuery());
            insert.Parameters.Add(new DBParameter(SQLType.SQL_INTEGER, "two"));
            Assert.Throws<FatalException>(() => insert.ExecuteNonQuery());
            Assert.Contains("E. -10198 <2> <2>", File.ReadAllText(log));
            Assert.Contains("E. -10201 <2> <System.Int32> <System.String>", File.ReadAllText(log));
        }
        finally
        {
            // Resets the variable to empty whether or not the asserts passed.
            setenv("MLSTUB_LOG", "", 1);
        }
    }

    [Fact]
    public void ListsAndFindsDownloadTables()
    {
        IntPtr tableData = IntPtr.Zero;
        int count = 0;
        IntPtr names = Marshal.StringToHGlobalAnsi("Customer,Orders");
        // Fills tableData and count from the comma-separated name list. The block is freed with
        // native_FreeTableInfo and the ANSI name string with FreeHGlobal.
        Assert.True(MLTypeUtils.native_MakeTableInfo(names, IntPtr.Zero, ref tableData, ref count));
        var download = new MLDownloadData(count, tableData);
        Assert.Equal(new[] { "Customer", "Orders" }, Array.ConvertAll(download.GetDownloadTables(), t => t.GetName()));
        Assert.Equal("Orders", download.GetDownloadTableByName("Orders").GetName());
        // Lookup by name is case-sensitive, so orders finds nothing.
        Assert.Null(download.GetDownloadTableByName("orders"));
        // After ResetData, a table can no longer be found by name.
        download.ResetData();
        Assert.Null(download.GetDownloadTableByName("Orders"));
        MLTypeUtils.native_FreeTableInfo(tableData);
        Marshal.FreeHGlobal(names);
    }
}
