using System;
using System.IO;
using System.Threading;
using Sap.Data.Hana;

/// <summary>
/// Connections to the native stand-in: every test gets a database of its own on one stand-in
/// server kept under a temporary folder.
/// </summary>
static class Db
{
    static int s_count;

    static Db()
    {
        string dir = Path.Combine(Path.GetTempPath(), "hana-stub-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("HANA_STUB_DATA", dir);
    }

    public static string NewDatabase(string extra = "")
    {
        return "Server=localhost:30015;UserName=SYSTEM;Password=manager;Database=T" +
               Interlocked.Increment(ref s_count) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ";" + extra;
    }

    public static HanaConnection Open(string extra = "")
    {
        var conn = new HanaConnection(NewDatabase(extra));
        conn.Open();
        return conn;
    }

    public static int Execute(this HanaConnection conn, string sql)
    {
        using (var cmd = new HanaCommand(sql, conn))
        {
            return cmd.ExecuteNonQuery();
        }
    }
}
