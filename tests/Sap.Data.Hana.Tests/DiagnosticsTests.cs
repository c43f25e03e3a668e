/*
 * Checks the provider's diagnostic channels together: the InfoMessage event, a logger factory
 * installed through HanaLogging, the SQL trace that HanaSqlTrace writes to files, and the
 * TraceSource named Sap.Data.Hana. The module initializer turns on the trace switch and attaches
 * Recorder before any test runs. The shared s_traced queue therefore collects what the provider
 * traces across the whole process. A second test drives the provider only through
 * DbProviderFactories and the abstract System.Data.Common types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Sap.Data.Hana;
using Xunit;

public class DiagnosticsTests
{
    // What the provider's TraceSource wrote; its switches are turned on the way a configuration
    // file would, before the provider first traces.
    static readonly ConcurrentQueue<string> s_traced = new ConcurrentQueue<string>();

    /// <summary>
    /// Every written fragment goes into s_traced. Both Write and WriteLine enqueue, so one trace
    /// event may arrive as several entries.
    /// </summary>
    class Recorder : TraceListener
    {
        public override void Write(string message) { s_traced.Enqueue(message); }
        public override void WriteLine(string message) { s_traced.Enqueue(message); }
    }

    /// <summary>
    /// Runs once before any other code in the test assembly. The handlers are therefore attached
    /// before the provider's switch and source are created, when the Initializing events can still
    /// change them.
    /// </summary>
    [ModuleInitializer]
    internal static void ConfigureTrace()
    {
        // The native stand-in hooks SQLite's warnings when it starts SQLite; that has to come before
        // another SQLite user in this process (the ODBC driver of the MobiLink tests) starts it.
        RuntimeHelpers.RunClassConstructor(typeof(HanaConnection).TypeHandle);
        Switch.Initializing += (s, e) =>
        {
            // Sets the value as a string, the form a configuration file would give.
            if (e.Switch.DisplayName == "HanaTraceFunctionSwitch") e.Switch.Value = "1";
        };
        TraceSource.Initializing += (s, e) =>
        {
            if (e.TraceSource.Name == "Sap.Data.Hana")
            {
                e.TraceSource.Switch.Level = SourceLevels.All;
                e.TraceSource.Listeners.Add(new Recorder());
            }
        };
    }

    /// <summary>
    /// Serves as both provider and logger. Every category gets this same instance, all levels are
    /// enabled, and each formatted message goes into Lines.
    /// </summary>
    class Capture : ILoggerProvider, ILogger
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public ILogger CreateLogger(string categoryName) { return this; }
        public IDisposable BeginScope<TState>(TState state) { return null; }
        public bool IsEnabled(LogLevel logLevel) { return true; }
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception e, Func<TState, Exception, string> formatter)
        {
            Lines.Enqueue(formatter(state, e));
        }
        public void Dispose() { }
    }

    [Fact]
    public void ReportsInfoMessagesLogsTracesAndTraceSource()
    {
        var messages = new List<string>();
        var capture = new Capture();
        string traceDir = Path.Combine(Path.GetTempPath(), "hana-trace-" + Guid.NewGuid().ToString("N"));
        // The logger factory is process-wide, so the finally block resets it to null. The asserts
        // on capture run after that, against lines already recorded.
        HanaLogging.UseLoggerFactory(LoggerFactory.Create(b => b.AddProvider(capture).SetMinimumLevel(LogLevel.Trace)));
        try
        {
            var conn = new HanaConnection(Db.NewDatabase());
            conn.InfoMessage += (s, e) => messages.Add(e.Message);
            conn.Open();
            conn.Execute("CREATE TABLE L (A INTEGER, B INTEGER)");
            conn.Execute("CREATE TABLE R (A INTEGER, C INTEGER)");
            // A join on unindexed columns produces an informational message that mentions an
            // automatic index, and it reaches InfoMessage.
            new HanaCommand("SELECT * FROM L JOIN R ON L.A = R.A", conn).ExecuteReader().Close();
            Assert.Contains(messages, m => m.Contains("automatic index"));

            // The trace path is set before Enable. Only statements between Enable and Disable are
            // written, so DELETE FROM L appears and DELETE FROM R does not.
            HanaSqlTrace.SetTraceOption("SQLDBC_TRACEPATH_CLIENT", traceDir);
            HanaSqlTrace.Enable();
            conn.Execute("DELETE FROM L");
            HanaSqlTrace.Disable();
            conn.Execute("DELETE FROM R");
            // Reads the first file in the trace directory, so tracing must have created at least
            // one.
            string trace = File.ReadAllText(Directory.GetFiles(traceDir)[0]);
            Assert.Contains("DELETE FROM L", trace);
            Assert.DoesNotContain("DELETE FROM R", trace);
            conn.Close();
        }
        finally
        {
            HanaSqlTrace.RemoveTraceOption("SQLDBC_TRACEPATH_CLIENT");
            HanaLogging.UseLoggerFactory(null);
        }
        Assert.Contains(capture.Lines, l => l.Contains("HanaConnection.Open"));
        Assert.Contains(s_traced, l => l.Contains("HanaCommand.ExecuteNonQuery"));
    }

    [Fact]
    public void RunsThroughTheRegisteredFactory()
    {
        // Registering under the invariant name makes GetFactory return this instance. Every object
        // below comes from that factory or from the connection.
        DbProviderFactories.RegisterFactory("Sap.Data.Hana", HanaFactory.Instance);
        DbProviderFactory factory = DbProviderFactories.GetFactory("Sap.Data.Hana");
        DbConnectionStringBuilder builder = factory.CreateConnectionStringBuilder();
        builder.ConnectionString = Db.NewDatabase();
        using (DbConnection conn = factory.CreateConnection())
        {
            conn.ConnectionString = builder.ConnectionString;
            conn.Open();
            DbCommand create = factory.CreateCommand();
            create.Connection = conn;
            create.CommandText = "CREATE TABLE F (ID INTEGER PRIMARY KEY, V NVARCHAR(5))";
            create.ExecuteNonQuery();
            DbDataAdapter adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = conn.CreateCommand();
            adapter.SelectCommand.CommandText = "SELECT ID, V FROM F";
            DbCommandBuilder commands = factory.CreateCommandBuilder();
            commands.DataAdapter = adapter;
            var table = new System.Data.DataTable();
            adapter.Fill(table);
            table.Rows.Add(1, "x");
            adapter.Update(table);
            DbCommand select = conn.CreateCommand();
            select.CommandText = "SELECT V FROM F WHERE ID = ?";
            // The factory's parameter has no name and binds by position to the question mark.
            DbParameter id = factory.CreateParameter();
            id.Value = 1;
            select.Parameters.Add(id);
            Assert.Equal("x", select.ExecuteScalar());
        }
    }
}
