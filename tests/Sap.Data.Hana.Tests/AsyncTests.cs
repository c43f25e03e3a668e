/*
 * Checks the Begin/End asynchronous pattern of commands. Begin starts the statement and returns an
 * IAsyncResult, which completes through a callback, through polling IsCompleted, or through a
 * blocking End call; End returns the row count or a reader. The tests also cover a second Begin on
 * a busy command, End given a foreign IAsyncResult, errors raised directly by Begin, and calling
 * End inside the callback.
 */
using System;
using System.Threading;
using Sap.Data.Hana;
using Xunit;

public class AsyncTests
{
    [Fact]
    public void BeginsAndEndsCommandsWithCallbacksAndPolling()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE A (ID INTEGER, NAME NVARCHAR(10))");
            var insert = new HanaCommand("INSERT INTO A VALUES (?, ?)", conn);
            insert.Parameters.AddWithValue("id", 1);
            insert.Parameters.AddWithValue("name", "one");
            var done = new ManualResetEventSlim();
            // The state object passed here comes back as AsyncState. The callback only signals the
            // event; End is called afterwards on the test thread.
            IAsyncResult result = insert.BeginExecuteNonQuery(ar => done.Set(), "state");
            Assert.True(done.Wait(10000));
            Assert.Equal("state", result.AsyncState);
            Assert.True(result.IsCompleted);
            Assert.Equal(1, insert.EndExecuteNonQuery(result));

            // Uses named markers instead of question marks, and expects the one row with ID 1 to
            // change.
            var update = new HanaCommand("UPDATE A SET NAME = :name WHERE ID = :id", conn);
            update.Parameters.AddWithValue("id", 1);
            update.Parameters.AddWithValue("name", "uno");
            result = update.BeginExecuteNonQuery();
            while (!result.IsCompleted)
            {
                Thread.Sleep(5);
            }
            Assert.Equal(1, update.EndExecuteNonQuery(result));

            var select = new HanaCommand("SELECT NAME FROM A", conn);
            result = select.BeginExecuteReader();
            // A second Begin is refused while this command's reader is still pending.
            Assert.Throws<InvalidOperationException>(() => select.BeginExecuteReader());
            // Foreign did not come from this command, so End rejects it with ArgumentException.
            // The pending result is still ended normally afterwards.
            Assert.Throws<ArgumentException>(() => select.EndExecuteReader(new Foreign()));
            using (HanaDataReader reader = select.EndExecuteReader(result))
            {
                Assert.True(reader.Read());
                Assert.Equal("uno", reader.GetString(0));
            }

            // The reader of a statement without rows reports the rows it changed.
            var delete = new HanaCommand("DELETE FROM A", conn);
            using (HanaDataReader reader = delete.EndExecuteReader(delete.BeginExecuteReader()))
            {
                Assert.Equal(1, reader.RecordsAffected);
            }
        }
    }

    [Fact]
    public void EndsInsideTheCallbackAndRecoversFromFailedBegins()
    {
        using (var conn = Db.Open())
        {
            var command = new HanaCommand("INSERT INTO MISSING VALUES (1)", conn);
            // The statement's error comes straight from Begin rather than from End, and the
            // command stays reusable afterwards.
            Assert.Throws<HanaException>(() => command.BeginExecuteNonQuery());
            Assert.Throws<HanaException>(() => command.BeginExecuteReader());
            command.CommandText = "CREATE TABLE MISSING (ID INTEGER)";
            command.ExecuteNonQuery();

            command.CommandText = "INSERT INTO MISSING VALUES (1)";
            int rows = 0;
            var done = new ManualResetEventSlim();
            // End runs inside the callback. rows is written there and read only after the event is
            // set, which orders the two.
            IAsyncResult result = command.BeginExecuteNonQuery(ar => { rows = command.EndExecuteNonQuery(ar); done.Set(); }, null);
            Assert.True(done.Wait(10000));
            Assert.Equal(1, rows);

            result = command.BeginExecuteNonQuery();
            Assert.Throws<ArgumentException>(() => command.EndExecuteNonQuery(new Foreign()));
            Assert.Equal(1, command.EndExecuteNonQuery(result));
        }
    }

    /// <summary>
    /// An IAsyncResult that always reports completion and has no wait handle. It serves only to
    /// check that End rejects results it did not create.
    /// </summary>
    class Foreign : IAsyncResult
    {
        public object AsyncState => null;
        public WaitHandle AsyncWaitHandle => null;
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;
    }
}
