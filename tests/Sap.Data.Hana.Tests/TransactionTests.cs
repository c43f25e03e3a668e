/*
 * Checks transaction behaviour with two non-pooled connections. Rows inserted in a transaction
 * stay invisible to the other connection until commit, at each of four isolation levels. Rollback
 * restores deleted rows, and disposing an uncommitted transaction undoes its work. The second test
 * reuses a prepared insert with new values, checks that a one-second timeout raises an error
 * mentioning "timeout", and cancels a long query from another thread.
 */
using System;
using System.Data;
using System.Threading;
using Sap.Data.Hana;
using Xunit;

public class TransactionTests
{
    /// <summary>
    /// tran must be passed while conn has an open transaction, because a command without it is
    /// refused.
    /// </summary>
    static long Count(HanaConnection conn, HanaTransaction tran = null)
    {
        return (long)new HanaCommand("SELECT COUNT(*) FROM X", conn, tran).ExecuteScalar();
    }

    [Fact]
    public void CommitsRollsBackAndRollsBackOnDispose()
    {
        string cs = Db.NewDatabase("Pooling=false");
        using (var conn = new HanaConnection(cs))
        using (var other = new HanaConnection(cs))
        {
            conn.Open();
            other.Open();
            conn.Execute("CREATE TABLE X (ID INTEGER)");
            long committed = 0;
            foreach (IsolationLevel level in new[] { IsolationLevel.ReadUncommitted, IsolationLevel.ReadCommitted,
                                                     IsolationLevel.RepeatableRead, IsolationLevel.Serializable })
            {
                HanaTransaction tran = conn.BeginTransaction(level);
                new HanaCommand("INSERT INTO X VALUES (1)", conn, tran).ExecuteNonQuery();
                // other sees only rows committed in earlier rounds. The count is committed before
                // Commit and committed + 1 after, so four rounds give 4.
                Assert.Equal(committed, Count(other));
                tran.Commit();
                Assert.Equal(++committed, Count(other));
            }
            Assert.Equal(4L, Count(other));

            HanaTransaction rollback = conn.BeginTransaction();
            new HanaCommand("DELETE FROM X", conn, rollback).ExecuteNonQuery();
            // Inside the transaction the delete is visible, so the count is 0 until Rollback
            // brings back all 4 rows.
            Assert.Equal(0L, Count(conn, rollback));
            rollback.Rollback();
            Assert.Equal(4L, Count(conn));

            using (HanaTransaction disposed = conn.BeginTransaction())
            {
                new HanaCommand("DELETE FROM X", conn, disposed).ExecuteNonQuery();
                // A command on the connection that does not carry its transaction is refused.
                Assert.Throws<InvalidOperationException>(() => Count(conn));
            }
            // Leaving the using block disposes the transaction without a commit, so the delete is
            // undone and other still counts 4.
            Assert.Equal(4L, Count(other));
        }
    }

    [Fact]
    public void PreparesCancelsAndTimesOut()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE Q (ID INTEGER)");
            var insert = new HanaCommand("INSERT INTO Q VALUES (?)", conn);
            insert.Parameters.Add(new HanaParameter("id", HanaDbType.Integer));
            // The single parameter is declared before Prepare. Each loop pass changes only its
            // value and inserts one row, so three passes leave 3 rows.
            insert.Prepare();
            for (int i = 0; i < 3; i++)
            {
                insert.Parameters[0].Value = i;
                Assert.Equal(1, insert.ExecuteNonQuery());
            }
            Assert.Equal(3L, new HanaCommand("SELECT COUNT(*) FROM Q", conn).ExecuteScalar());

            // The recursive CTE counts to 100,000,000, long enough that both the one-second
            // timeout and the 300 ms cancel come first.
            const string slow = "WITH RECURSIVE C(N) AS (SELECT 1 UNION ALL SELECT N + 1 FROM C WHERE N < 100000000) SELECT COUNT(*) FROM C";
            var timed = new HanaCommand(slow, conn) { CommandTimeout = 1 };
            var ex = Assert.Throws<HanaException>(() => timed.ExecuteScalar());
            Assert.Contains("timeout", ex.Message);

            var cancelled = new HanaCommand(slow, conn);
            var canceller = new Thread(() => { Thread.Sleep(300); cancelled.Cancel(); });
            canceller.Start();
            // The cancel arrives from the other thread after about 300 ms, and the interrupted
            // scalar yields null instead of throwing.
            Assert.Null(cancelled.ExecuteScalar());
            // Join waits for the canceller thread before the connection is disposed.
            canceller.Join();
        }
    }
}
