/*
 * Exercises pool bounds and lifetime. With Min and Max Pool Size of 2, the first open creates both
 * connections, and closing returns a connection for reuse. A third open waits out the one-second
 * Connect Timeout and fails until another connection is closed. Invalid size combinations are
 * refused at construction, and a connection older than Connection Lifetime is replaced on reopen.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Sap.Data.Hana;
using Xunit;

public class PoolingTests
{
    [Fact]
    public void ReusesConnectionsWithinTheirBoundsAndLifetime()
    {
        string cs = Db.NewDatabase("Min Pool Size=2;Max Pool Size=2;Connect Timeout=1");
        var first = new HanaConnection(cs);
        first.Open();
        HanaConnectionPoolStatistics stats = HanaConnection.GetPoolStatistics(first);
        Assert.Equal(2, stats.MinPoolSize);
        Assert.Equal(2L, stats.TotalCreated);
        first.Close();
        first.Open();
        // Reopening leases the pooled connection again, so TotalCreated stays 2 while TotalLeased
        // reaches 2.
        Assert.Equal(2L, HanaConnection.GetPoolStatistics(first).TotalCreated);
        Assert.Equal(2L, HanaConnection.GetPoolStatistics(first).TotalLeased);

        var second = new HanaConnection(cs);
        second.Open();
        var third = new HanaConnection(cs);
        var watch = Stopwatch.StartNew();
        Assert.Throws<InvalidOperationException>(() => third.Open());
        // Connect Timeout=1 means the failure comes after about a second; 900 ms leaves slack for
        // timer resolution.
        Assert.True(watch.ElapsedMilliseconds >= 900);
        Assert.Equal(1L, HanaConnection.GetPoolStatistics(first).TotalTimeouts);
        second.Close();
        third.Open();
        HanaConnection.ClearPool(third);
        third.Close();
        first.Close();
        HanaConnection.ClearAllPools();

        // A minimum above the maximum is refused, a minimum alone is checked against the default maximum.
        Assert.Throws<ArgumentException>(() => new HanaConnection(Db.NewDatabase("Min Pool Size=3;Max Pool Size=2")));
        Assert.Throws<ArgumentException>(() => new HanaConnection(Db.NewDatabase("Min Pool Size=101")));
        // Since 101 is refused and 3 is accepted, the default maximum lies between 3 and 100.
        new HanaConnection(Db.NewDatabase("Min Pool Size=3")).Dispose();

        var aging = new HanaConnection(Db.NewDatabase("Connection Lifetime=1"));
        aging.Open();
        // Sleeping 1.1 s outlives the one-second lifetime, so the reopen creates a second
        // connection instead of reusing the aged one.
        Thread.Sleep(1100);
        aging.Close();
        aging.Open();
        Assert.Equal(2L, HanaConnection.GetPoolStatistics(aging).TotalCreated);
        aging.Close();
    }
}
