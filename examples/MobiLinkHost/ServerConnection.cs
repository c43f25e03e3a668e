using System;
using System.Runtime.InteropServices;
using Sap.MobiLink;

/// <summary>
/// The host's part: the synchronization server opens an ODBC connection to its database, with
/// automatic commit off, and hands its handles to the script plug-in in a ConnInfo.
/// </summary>
public static class ServerConnection
{
    private const string Odbc = "libodbc.so.2";

    [DllImport(Odbc)]
    private static extern short SQLAllocHandle(short type, IntPtr input, out IntPtr output);

    [DllImport(Odbc)]
    private static extern short SQLSetEnvAttr(IntPtr env, int attribute, IntPtr value, int length);

    [DllImport(Odbc)]
    private static extern short SQLSetConnectAttr(IntPtr dbc, int attribute, IntPtr value, int length);

    [DllImport(Odbc, CharSet = CharSet.Unicode)]
    private static extern short SQLDriverConnectW(IntPtr dbc, IntPtr window, [MarshalAs(UnmanagedType.LPWStr)] string inString,
        short inLength, IntPtr outString, short outCapacity, out short outLength, ushort completion);

    private static IntPtr s_environment;

    /// <summary> Opens a connection to the SQLite file through the SQLite ODBC driver. </summary>
    public static ConnInfo Open(string databaseFile)
    {
        if (s_environment == IntPtr.Zero)
        {
            Check(SQLAllocHandle(1 /* SQL_HANDLE_ENV */, IntPtr.Zero, out s_environment));
            Check(SQLSetEnvAttr(s_environment, 200 /* SQL_ATTR_ODBC_VERSION */, (IntPtr)3, 0));
        }
        Check(SQLAllocHandle(2 /* SQL_HANDLE_DBC */, s_environment, out IntPtr dbc));
        Check(SQLDriverConnectW(dbc, IntPtr.Zero, "Driver=SQLite3;Database=" + databaseFile, -3 /* SQL_NTS */,
            IntPtr.Zero, 0, out _, 0 /* SQL_DRIVER_NOPROMPT */));
        Check(SQLSetConnectAttr(dbc, 102 /* SQL_ATTR_AUTOCOMMIT */, IntPtr.Zero /* off */, -5));
        // The factory is the environment the connection came from; the connection is its own data.
        return new ConnInfo(s_environment, dbc, dbc);
    }

    private static void Check(short rc)
    {
        if (rc != 0 && rc != 1)
        {
            throw new InvalidOperationException("ODBC call failed: " + rc);
        }
    }
}
