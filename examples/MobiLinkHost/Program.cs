/*
 * Top-level statements run in sequence: ServerConnection.Open supplies the ODBC handles that
 * MLDBConnection wraps, and every command comes from that one connection. Because automatic commit
 * is off, the Commit and Rollback calls decide which changes stay. The last part allocates native
 * table info, wraps it in MLDownloadData and frees it only after the download has been read.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Sap.MobiLink;
using Sap.MobiLink.Script;

// Plays the synchronization server: opens its database, hands the connection to what a script
// does, then builds the download data of two tables. The database file may be given as the first
// argument.
string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "mobilink-example.db");
// File.Delete does not throw for a missing file, so each run starts from an empty database.
File.Delete(file);
var connection = new MLDBConnection(ServerConnection.Open(file));

DBCommand ddl = connection.CreateCommand();
ddl.CommandText = "CREATE TABLE item (id INTEGER PRIMARY KEY, name VARCHAR(20), wname NVARCHAR(20), price DECIMAL(8,2), " +
                  "weight DOUBLE, rating REAL, small SMALLINT, tiny TINYINT, big BIGINT, ok BIT, made DATE, at TIME, " +
                  "seen TIMESTAMP, photo VARBINARY(16), uid GUID, zoned VARCHAR(40), took VARCHAR(20))";
ddl.ExecuteNonQuery();

DBCommand insert = connection.CreateCommand();
insert.CommandText = "INSERT INTO item VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
insert.Prepare();
object[] values =
{
    1, "tea", "t\u00e9", 3.50m, 0.25, 1.5f, (short)7, (byte)200, 1L << 40, true, new DateTime(2024, 5, 6),
    new DateTime(1, 1, 1, 13, 14, 15), new DateTime(2024, 5, 6, 7, 8, 9, 123), new byte[] { 1, 2, 3 },
    Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), new DateTimeWithTimeZone(2024, 5, 6, 7, 8, 9, 0, -5, -30),
    new TimeSpan(1, 2, 3),
};
// types is parallel to values: index i gives the SQL type of the value for the i-th ? marker, 17
// of each for the 17 columns.
SQLType[] types =
{
    SQLType.SQL_INTEGER, SQLType.SQL_VARCHAR, SQLType.SQL_WVARCHAR, SQLType.SQL_DECIMAL, SQLType.SQL_DOUBLE, SQLType.SQL_REAL,
    SQLType.SQL_SMALLINT, SQLType.SQL_TINYINT, SQLType.SQL_BIGINT, SQLType.SQL_BIT, SQLType.SQL_TYPE_DATE, SQLType.SQL_TYPE_TIME,
    SQLType.SQL_TYPE_TIMESTAMP, SQLType.SQL_VARBINARY, SQLType.SQL_GUID, SQLType.SQL_SS_TIMESTAMPOFFSET,
    SQLType.SQL_INTERVAL_HOUR_TO_SECOND,
};
for (int i = 0; i < values.Length; i++)
{
    // Every parameter gets the same Size 40, the width of the widest column VARCHAR(40), and the
    // Precision 8 and Scale 2 of price DECIMAL(8,2).
    insert.Parameters.Add(new DBParameter(types[i], values[i]) { Size = 40, Precision = 8, Scale = 2 });
}
Console.WriteLine("inserted " + insert.ExecuteNonQuery());
((DBParameter)insert.Parameters[1]).Value = 2;
((DBParameter)insert.Parameters[2]).Value = "coffee";
Console.WriteLine("inserted again " + insert.ExecuteNonQuery());
connection.Commit();

DBCommand select = connection.CreateCommand();
select.CommandText = "SELECT * FROM item ORDER BY id";
DBRowReader reader = select.ExecuteReader();
Console.WriteLine(string.Join(" | ", reader.ColumnNames));
for (object[] row = reader.NextRow(); row != null; row = reader.NextRow())
{
    // Byte arrays print as hex pairs, e.g. {1, 2, 3} as 01-02-03; a time zone value is printed
    // field by field.
    Console.WriteLine(string.Join(" | ", Array.ConvertAll(row, v => v is byte[] b ? BitConverter.ToString(b) : v is DateTimeWithTimeZone z
        ? $"{z.Year}-{z.Month}-{z.Day} {z.Hour}:{z.Minute}:{z.Second} {z.TimeZoneHour}:{z.TimeZoneMinute}" : Convert.ToString(v))));
}

DBCommand echo = connection.CreateCommand();
echo.CommandText = "SELECT ? + 1";
echo.Prepare();
var inout = new DBParameter(SQLType.SQL_INTEGER, 41) { Direction = ParameterDirection.InputOutput };
echo.Parameters.Add(inout);
echo.ExecuteNonQuery();
Console.WriteLine("input-output parameter " + inout.Value);

DBCommand delete = connection.CreateCommand();
delete.CommandText = "DELETE FROM item";
Console.WriteLine("deleted " + delete.ExecuteNonQuery() + ", rolled back");
// The rollback undoes the delete, so the count that follows still includes the committed rows.
connection.Rollback();
select.CommandText = "SELECT COUNT(*) FROM item";
Console.WriteLine("rows " + select.ExecuteReader().NextRow()[0]);

connection.Close();
Console.WriteLine("after close the reader gives " + (reader.NextRow() == null ? "no rows" : "rows"));

IntPtr tableData = IntPtr.Zero;
int tables = 0;
// The table names go to native code as one comma-separated ANSI string in unmanaged memory, freed
// with FreeHGlobal at the end.
IntPtr names = Marshal.StringToHGlobalAnsi("item,price_list");
MLTypeUtils.native_MakeTableInfo(names, IntPtr.Zero, ref tableData, ref tables);
var download = new MLDownloadData(tables, tableData);
foreach (DownloadTableData table in download.GetDownloadTables())
{
    Console.WriteLine("download table " + table.GetName());
}
Console.WriteLine("found price_list: " + (download.GetDownloadTableByName("price_list") != null));
download.ResetData();
// Freed only after the download tables have been read, since download was built over tableData.
MLTypeUtils.native_FreeTableInfo(tableData);
Marshal.FreeHGlobal(names);
