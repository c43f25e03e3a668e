using System;
using System.Data;
using Sap.Data.Hana;
using Xunit;

public class BulkCopyTests
{
    static DataTable Source(int rows)
    {
        var table = new DataTable();
        table.Columns.Add("ID", typeof(int));
        table.Columns.Add("NAME", typeof(string));
        for (int i = 1; i <= rows; i++)
        {
            table.Rows.Add(i, "r" + i);
        }
        table.AcceptChanges();
        return table;
    }

    static long Count(HanaConnection conn, string where = "1 = 1")
    {
        return (long)new HanaCommand("SELECT COUNT(*) FROM DEST WHERE " + where, conn).ExecuteScalar();
    }

    [Fact]
    public void CopiesRowsTablesAndReadersWithMappingsBatchesAndOptions()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE DEST (ID INTEGER PRIMARY KEY, NAME NVARCHAR(20))");

            using (var copy = new HanaBulkCopy(conn) { DestinationTableName = "DEST" })
            {
                copy.WriteToServer(Source(3).Select());
            }
            Assert.Equal(3L, Count(conn));
            conn.Execute("DELETE FROM DEST");

            // Identity values are generated unless KeepIdentity is set.
            using (var copy = new HanaBulkCopy(conn) { DestinationTableName = "\"SYSTEM\".\"DEST\"", BatchSize = 4 })
            {
                copy.WriteToServer(Source(10));
            }
            Assert.Equal(10L, Count(conn));
            Assert.Equal(0L, Count(conn, "ID > 10 OR ID < 1"));
            conn.Execute("DELETE FROM DEST");

            var copied = new System.Collections.Generic.List<long>();
            using (var copy = new HanaBulkCopy(conn, HanaBulkCopyOptions.KeepIdentity | HanaBulkCopyOptions.TableLock |
                                                     HanaBulkCopyOptions.UseInternalTransaction, null))
            {
                copy.DestinationTableName = "DEST";
                copy.NotifyAfter = 2;
                copy.HanaRowsCopied += (s, e) => copied.Add(e.RowsCopied);
                copy.ColumnMappings.Add(new HanaBulkCopyColumnMapping("NAME", "NAME"));
                copy.ColumnMappings.Add(new HanaBulkCopyColumnMapping(0, 0));
                DataTable source = Source(5);
                source.Rows[4]["NAME"] = "changed";
                copy.WriteToServer(source, DataRowState.Modified);
                Assert.Equal(1L, Count(conn));
                copy.WriteToServer(Source(4).CreateDataReader());
            }
            Assert.Equal("changed", new HanaCommand("SELECT NAME FROM DEST WHERE ID = 5", conn).ExecuteScalar());
            Assert.Equal(new long[] { 2, 4 }, copied.ToArray());
        }
    }

    [Fact]
    public void AbortsOnRequestAndRejectsUnknownColumns()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE DEST (ID INTEGER, NAME NVARCHAR(20))");
            using (var copy = new HanaBulkCopy(conn, HanaBulkCopyOptions.UseInternalTransaction, null))
            {
                copy.DestinationTableName = "DEST";
                copy.NotifyAfter = 3;
                copy.HanaRowsCopied += (s, e) => e.Abort = true;
                Assert.Throws<SystemException>(() => copy.WriteToServer(Source(5)));
            }
            Assert.Equal(0L, Count(conn));

            using (var copy = new HanaBulkCopy(conn) { DestinationTableName = "DEST" })
            {
                copy.ColumnMappings.Add(new HanaBulkCopyColumnMapping("ID", "NOPE"));
                var ex = Assert.Throws<InvalidOperationException>(() => copy.WriteToServer(Source(1)));
                Assert.Contains("NOPE", ex.Message);
            }
        }
    }
}
