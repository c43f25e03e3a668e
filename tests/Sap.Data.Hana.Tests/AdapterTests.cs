/*
 * Exercises the provider's data adapter against a fresh database for each test. OpenWithTable
 * seeds a five-row ITEM table. Each test then fills DataSets or DataTables, edits rows and writes
 * them back with Update. The command from InsertItem maps its three positional parameters to
 * source columns so the adapter can bind each added row's values. Together the tests cover paging,
 * several result sets, schema filling, builder-generated statements with row events, batched
 * inserts that continue past errors, and leaving changes pending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Sap.Data.Hana;
using Xunit;

public class AdapterTests
{
    /// <summary>
    /// Seeds IDs 1 to 5 with NAME n1 to n5 and QTY 10 to 50, so row 3 is (3, 'n3', 30). Later
    /// asserts rely on these exact values and on the count of five.
    /// </summary>
    static HanaConnection OpenWithTable()
    {
        var conn = Db.Open();
        conn.Execute("CREATE TABLE ITEM (ID INTEGER PRIMARY KEY, NAME NVARCHAR(20) NOT NULL, QTY INTEGER)");
        for (int i = 1; i <= 5; i++)
        {
            conn.Execute("INSERT INTO ITEM VALUES (" + i + ", 'n" + i + "', " + i * 10 + ")");
        }
        return conn;
    }

    /// <summary>
    /// The last argument of each parameter is its source column, which lets Update read that slot's
    /// value from every added row. The order must match the three question marks and the ITEM
    /// column order.
    /// </summary>
    static HanaCommand InsertItem(HanaConnection conn)
    {
        var insert = new HanaCommand("INSERT INTO ITEM VALUES (?, ?, ?)", conn);
        insert.Parameters.Add(new HanaParameter("ID", HanaDbType.Integer, 0, "ID"));
        insert.Parameters.Add(new HanaParameter("NAME", HanaDbType.NVarChar, 20, "NAME"));
        insert.Parameters.Add(new HanaParameter("QTY", HanaDbType.Integer, 0, "QTY"));
        return insert;
    }

    [Fact]
    public void FillsDataSetsAndTablesWithPagingSeveralResultsAndSchema()
    {
        using (var conn = OpenWithTable())
        {
            var adapter = new HanaDataAdapter("SELECT * FROM ITEM ORDER BY ID", conn);
            var set = new DataSet();
            Assert.Equal(5, adapter.Fill(set));
            Assert.Equal("n3", set.Tables[0].Rows[2]["NAME"]);

            var page = new DataSet();
            // Skips one record and takes two, so with ORDER BY ID the page holds IDs 2 and 3, in a
            // table named ITEM.
            Assert.Equal(2, adapter.Fill(page, 1, 2, "ITEM"));
            Assert.Equal(2, page.Tables["ITEM"].Rows[0]["ID"]);

            var two = new DataSet();
            // Two statements separated by a semicolon give two result tables: IDs 1 and 2 from the
            // first, and the single NAME n5 from the second.
            new HanaDataAdapter("SELECT ID FROM ITEM WHERE ID < 3; SELECT NAME FROM ITEM WHERE ID = 5", conn).Fill(two);
            Assert.Equal(2, two.Tables.Count);
            Assert.Equal(2, two.Tables[0].Rows.Count);
            Assert.Equal("n5", two.Tables[1].Rows[0]["NAME"]);

            var schema = new DataTable();
            // Adds columns and key information but no rows. The key, NOT NULL and the length of 20
            // come from the CREATE TABLE in OpenWithTable.
            adapter.FillSchema(schema, SchemaType.Source);
            Assert.Empty(schema.Rows);
            Assert.Equal("ID", schema.PrimaryKey[0].ColumnName);
            Assert.False(schema.Columns["NAME"].AllowDBNull);
            Assert.Equal(20, schema.Columns["NAME"].MaxLength);
        }
    }

    [Fact]
    public void UpdatesAddedChangedAndDeletedRowsWithBuilderCommandsAndEvents()
    {
        using (var conn = OpenWithTable())
        {
            var adapter = new HanaDataAdapter("SELECT ID, NAME, QTY FROM ITEM", conn);
            // The builder derives insert, update and delete statements from the select, which
            // returns the key column ID.
            var builder = new HanaCommandBuilder(adapter);
            Assert.Contains("INSERT INTO", builder.GetInsertCommand().CommandText);
            var events = new List<string>();
            adapter.RowUpdating += (s, e) => events.Add("updating " + e.StatementType);
            adapter.RowUpdated += (s, e) => events.Add("updated " + e.StatementType + " " + e.RecordsAffected);

            var table = new DataTable();
            adapter.Fill(table);
            table.Rows.Add(6, "n6", 60);
            table.Rows[0]["QTY"] = 11;
            table.Rows[1].Delete();
            // Three pending changes: one added row (ID 6), one modified row (ID 1, QTY 11) and one
            // deleted row (ID 2). Update reports 3, and the row count stays 5 + 1 - 1 = 5.
            Assert.Equal(3, adapter.Update(table));
            Assert.Contains("updated Insert 1", events);
            Assert.Contains("updated Update 1", events);
            Assert.Contains("updated Delete 1", events);
            Assert.Equal(11, new HanaCommand("SELECT QTY FROM ITEM WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal(5L, new HanaCommand("SELECT COUNT(*) FROM ITEM", conn).ExecuteScalar());

            // A row changed by someone else since the fill is a concurrency violation.
            conn.Execute("UPDATE ITEM SET QTY = 99 WHERE ID = 3");
            // The row still holds the filled QTY 30 as its original value while the database now
            // has 99. The generated update matches no row, so Update throws instead of
            // overwriting.
            table.Select("ID = 3")[0]["QTY"] = 31;
            Assert.Throws<DBConcurrencyException>(() => adapter.Update(table));
        }
    }

    [Fact]
    public void UpdatesThroughTheFactorysAdapterAndBuilderKeepingTheCallersKeys()
    {
        using (var conn = OpenWithTable())
        {
            // Everything here goes through the abstract System.Data.Common types; adapter, command
            // and builder all come from the factory.
            System.Data.Common.DbProviderFactory factory = HanaFactory.Instance;
            System.Data.Common.DbDataAdapter adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = factory.CreateCommand();
            adapter.SelectCommand.CommandText = "SELECT ID, NAME, QTY FROM ITEM";
            adapter.SelectCommand.Connection = conn;
            System.Data.Common.DbCommandBuilder builder = factory.CreateCommandBuilder();
            builder.DataAdapter = adapter;

            var table = new DataTable();
            adapter.Fill(table);
            table.Rows.Add(40, "bolt", 4);
            table.Rows.Add(50, "nut", 5);
            table.Rows[0]["NAME"] = "screw";
            table.Rows[1].Delete();
            // Two inserts (40, 50), one update (ID 1 to screw) and one delete (ID 2) give 4
            // affected rows.
            Assert.Equal(4, adapter.Update(table));
            // Reads the records back through the reader's enumeration to confirm the inserted rows
            // kept the IDs the caller gave.
            Assert.Equal("bolt,nut", string.Join(",", new HanaCommand("SELECT NAME FROM ITEM WHERE ID IN (40, 50) ORDER BY ID", conn)
                .ExecuteReader().Cast<System.Data.Common.DbDataRecord>().Select(r => r.GetString(0))));
            Assert.Equal("screw", new HanaCommand("SELECT NAME FROM ITEM WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal(0L, new HanaCommand("SELECT COUNT(*) FROM ITEM WHERE ID = 2", conn).ExecuteScalar());
        }
    }

    [Fact]
    public void BatchesInserts()
    {
        using (var conn = OpenWithTable())
        {
            var adapter = new HanaDataAdapter("SELECT ID, NAME, QTY FROM ITEM", conn);
            adapter.InsertCommand = InsertItem(conn);
            // Batched updates can't return a record for each row, so nothing is read back into the
            // rows after the inserts.
            adapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
            // Seven added rows in batches of three go out as slices of 3, 3 and 1.
            adapter.UpdateBatchSize = 3;
            var table = new DataTable();
            adapter.Fill(table);
            for (int i = 10; i < 17; i++)
            {
                table.Rows.Add(i, "b" + i, i);
            }
            // All seven inserts count, giving 5 + 7 = 12 rows. The changes are accepted, so
            // GetChanges returns null.
            Assert.Equal(7, adapter.Update(table));
            Assert.Equal(12L, new HanaCommand("SELECT COUNT(*) FROM ITEM", conn).ExecuteScalar());
            Assert.Equal("b16", new HanaCommand("SELECT NAME FROM ITEM WHERE ID = 16", conn).ExecuteScalar());
            Assert.Null(table.GetChanges());

            // A failing slice is passed over: the slices after it are still sent.
            adapter.ContinueUpdateOnError = true;
            // ID 1 already exists. The slices are [20, 21, 22], [1, 23, 24] and [25]; only the
            // middle one fails, and none of its three rows is stored.
            foreach (int id in new[] { 20, 21, 22, 1, 23, 24, 25 })
            {
                table.Rows.Add(id, "c" + id, id);
            }
            // Wait throws AggregateException only when Update itself throws. A hang would make
            // Wait return false after 30 seconds and fail the assertion instead of blocking the
            // run.
            Task<int> update = Task.Run(() => adapter.Update(table));
            Assert.Throws<AggregateException>(() => update.Wait(TimeSpan.FromSeconds(30)));
            // 12 + 4 = 16: rows 20, 21, 22 and 25 are stored. The three rows of the failed slice
            // stay pending in the table as Added.
            Assert.Equal(16L, new HanaCommand("SELECT COUNT(*) FROM ITEM", conn).ExecuteScalar());
            Assert.Equal(3, table.GetChanges().Rows.Count);
        }
    }

    [Fact]
    public void KeepsChangesPendingWhenAskedAndClosesWhatFillOpened()
    {
        using (var conn = OpenWithTable())
        {
            var adapter = new HanaDataAdapter("SELECT ID, NAME, QTY FROM ITEM", conn);
            // The builder is kept only for attaching itself to the adapter. It supplies the update
            // statement, while the explicit InsertItem command set next is used for inserts.
            new HanaCommandBuilder(adapter);
            adapter.InsertCommand = InsertItem(conn);
            // With this off, the rows that were sent keep their Modified and Added states after
            // Update, so another Update would send them again.
            adapter.AcceptChangesDuringUpdate = false;
            var table = new DataTable();
            adapter.Fill(table);
            table.Rows[0]["NAME"] = "kept";
            table.Rows.Add(6, "new", 60);
            Assert.Equal(2, adapter.Update(table));
            Assert.Equal(DataRowState.Modified, table.Rows[0].RowState);
            // Index 5 is the row added after the five that were filled.
            Assert.Equal(DataRowState.Added, table.Rows[5].RowState);

            // Closing first makes Fill open the connection itself; even when the select fails,
            // Fill must leave it closed again.
            conn.Close();
            var failing = new HanaDataAdapter("SELECT NOPE FROM ITEM", conn);
            Assert.Throws<HanaException>(() => failing.Fill(new DataTable()));
            Assert.Equal(ConnectionState.Closed, conn.State);
        }
    }
}
