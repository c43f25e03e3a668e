/*
 * Declares the managed entry points into a native client library plus two Windows loader
 * functions. Through them the provider opens connections, prepares and runs commands, reads rows,
 * values and schema, drives XA transactions, reads error details and sets tracing. Connections,
 * commands, readers and exceptions are named by int ids that one call fills through a ref
 * parameter and later calls pass back in. Several entry points fill an IntPtr plus a count and
 * have a Free counterpart that takes that count and pointer back. Every entry point in the native
 * library uses the C calling convention.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Policy;
using Sap.Data.Hana;
namespace Sap.Data.Hana
{
    internal class PInvokeMethods64
    {
        /// <summary>
        /// Bare file name, so the Windows loader searches for it when the first entry point below
        /// is called; if a module with this name is already loaded in the process, for example
        /// through LoadLibrary, that module is used instead of a fresh search.
        /// </summary>
        const string UnmanagedDll = "libadonetHDB.dll";
        /// <summary>
        /// Only the two loader entry points bind to this library, and they use the default platform
        /// calling convention rather than Cdecl.
        /// </summary>
        const string c_kernelDll = "Kernel32.dll";

        /// <summary>
        /// CharSet.Auto lets the runtime pick the Unicode LoadLibraryW on current Windows, and
        /// SetLastError keeps the Win32 error code so Marshal.GetLastWin32Error can read it after a
        /// zero handle comes back.
        /// </summary>
        [DllImport(c_kernelDll, EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// The Win32 BOOL result is marshaled to bool; the handle must come from LoadLibrary, and
        /// each successful LoadLibrary needs one FreeLibrary to drop its reference count.
        /// </summary>
        [DllImport(c_kernelDll, EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// The error buffer is a raw pointer to UTF-16 chars with no marshaling, so the caller
        /// supplies memory that stays fixed for the call and gives its capacity in bufLenError.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "Unmanaged_Init", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int Unmanaged_Init(char* bufError, int bufLenError, int clientType);

        [DllImport(UnmanagedDll, EntryPoint = "Unmanaged_Fini", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_Fini();

        /// <summary>
        /// The block address comes back both as the return value and through the ref buffer
        /// parameter; size is an int, so one request cannot exceed int.MaxValue bytes.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "Unmanaged_AllocMemory", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Unmanaged_AllocMemory(int size, ref IntPtr buffer);

        [DllImport(UnmanagedDll, EntryPoint = "Unmanaged_FreeMemory", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_FreeMemory(IntPtr buffer);

        /// <summary>
        /// Pointer and length travel as separate arguments, so length must not exceed what was
        /// allocated at that address.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "Unmanaged_ZeroMemory", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_ZeroMemory(IntPtr buffer, int length);

        //
        // HanaCommand
        //

        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_Fini", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int HanaCommand_Fini(int idCmd);

        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_Cancel", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_Cancel(int idCmd);

        /// <summary>
        /// The command id is filled through ref idCmd; the text and parameter data pass as raw
        /// pointers, so the caller builds their unmanaged copies, and namedParms is passed by
        /// reference so the native side can change the value the caller set.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_Prepare", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_Prepare(ref int idCmd, int idConn, IntPtr cmdText, int parmCount, IntPtr parms,
            ref bool namedParms, IntPtr allParmNames, IntPtr inParmNames, IntPtr outParmNames);

        /// <summary>
        /// Inputs go in as a count and pointer; outputs come back through a ref count and ref
        /// pointer, together with rowCount.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_ExecuteNonQuery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteNonQuery(int idCmd, int inputParmCount,
            IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// Same shape as ExecuteNonQuery plus ref idReader, which receives the id that the
        /// HanaDataReader calls below take as idReader.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_ExecuteReader", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteReader(int idCmd, int inputParmCount,
            IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// The string cmdText is marshaled to a temporary ANSI copy that lasts only for the call;
        /// callback is already a native pointer and is passed unchanged.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_BeginExecuteNonQueryDirect", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_BeginExecuteNonQueryDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout,
            int parmCount, IntPtr parms, IntPtr callback);

        /// <summary>
        /// Keyed by idConn rather than the idCmd that BeginExecuteNonQueryDirect filled; its out
        /// parameters match those of ExecuteNonQuery.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_EndExecuteNonQuery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteNonQuery(int idConn, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount);

        /// <summary>
        /// Mirrors BeginExecuteNonQueryDirect, including the ANSI copy of cmdText and the unchanged
        /// callback pointer.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_BeginExecuteReaderDirect", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_BeginExecuteReaderDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout,
            int parmCount, IntPtr parms, IntPtr callback);

        /// <summary>
        /// Also keyed by idConn, and adds ref idReader to the outputs that EndExecuteNonQuery
        /// returns.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_EndExecuteReader", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteReader(int idConn, ref int outputParmValueCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount);

        /// <summary>
        /// Takes back the count and pointer pair that the execute calls fill as outputParmCount and
        /// outputParmValues.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaCommand_FreeOutputParameterValues", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_FreeOutputParameterValues(int count, IntPtr pValues);

        //
        // HanaConnection
        //

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_Open", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaConnection_Open(ref int idConn, int connPropCount, IntPtr connProps, HanaInfoMessageDelegate msgDelegate);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_Close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Close(int idConn);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_CloseDataReaders", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_CloseDataReaders(int idConn);

        /// <summary>
        /// ref bool here and in the calls below uses default bool marshaling, a 4-byte Win32 BOOL,
        /// so the native side writes a 4-byte value.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_IsAlive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsAlive(int idConn, ref bool isAlive);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_IsCloudEditionServer", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsCloudEditionServer(int idConn, ref bool isCloudEditionServer);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_SetAutoCommit", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetAutoCommit(int idConn, bool autoCommit);

        /// <summary>
        /// The delegate becomes a native function pointer for this call only; the caller must hold
        /// a managed reference to it for as long as native code may invoke it, or the collector can
        /// reclaim it.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_SetMessageCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetMessageCallback(int idConn, HanaInfoMessageDelegate msgDelegate);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_Commit", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Commit(int idConn);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_Rollback", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Rollback(int idConn);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_DtcEnlist", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_DtcEnlist(int idConn, bool enlist);

        /// <summary>
        /// Both byte arrays pass as pointers to their data for the duration of the call; the two
        /// length arguments tell the native side how many bytes of each to read, so each must not
        /// exceed its array's length.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaSetXid", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaSetXid(int idConn, int formatId, int globalTransIdLen, int branchQualifierLen,
            byte[] globalTransId, byte[] branchQualifier);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaStart", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaStart(int idConn, int flags);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaEnd", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaEnd(int idConn, int flags);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaPrepare", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaPrepare(int idConn);

        /// <summary>
        /// onePhase marshals as a 4-byte BOOL.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaCommit", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaCommit(int idConn, bool onePhase);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaRollback", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaRollback(int idConn);

        [DllImport(UnmanagedDll, EntryPoint = "HanaConnection_XaForget", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaForget(int idConn);

        //
        // HanaException
        //

        [DllImport(UnmanagedDll, EntryPoint = "HanaException_Fini", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_Fini(int idEx);

        /// <summary>
        /// Fills count through the ref parameter, giving the range for errorIndex in GetErrorInfo.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaException_GetErrorCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_GetErrorCount(int idEx, ref int count);

        /// <summary>
        /// Each text field has its own caller-owned byte buffer, capacity and ref length, so SQL
        /// state and message are copied and measured separately and are left as bytes for the
        /// caller to decode.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaException_GetErrorInfo", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public unsafe static extern int HanaException_GetErrorInfo(int idEx, int errorIndex, ref Int32 nativeError, byte* bufSqlState,
            int bufLenSqlState, ref int lenSqlState, byte* bufMsg, int bufLenMsg, ref int lenMsg);

        //
        // HanaDataReader
        //

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_Close", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Close(int idReader);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_IsDBNull", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_IsDBNull(int idReader, int ordinal, ref bool isDBNull);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_NextResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_NextResult(int idReader, ref bool nextResult);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_Read", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Read(int idReader, ref bool result);

        /// <summary>
        /// Fills rowsObtained and a pointer to the fetched values in one call.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_FetchRows", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FetchRows(int idReader, ref int rowsObtained, ref IntPtr values);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_GetColumnNames", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetColumnNames(int idReader, ref int count, ref IntPtr columnNames);

        /// <summary>
        /// Its parameters mirror GetColumnNames, taking back the count and pointer that call
        /// filled.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_FreeColumnNames", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeColumnNames(int idReader, int count, IntPtr columnNames);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_GetValues", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValues(int idReader, ref int count, ref IntPtr values);

        /// <summary>
        /// Takes back the count and pointer that GetValues filled for the same idReader.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_FreeValues", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValues(int idReader, int count, IntPtr values);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_GetValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValue(int idReader, int ordinal, ref IntPtr val);

        /// <summary>
        /// Takes the same idReader and ordinal that GetValue used, along with the pointer it
        /// filled.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_FreeValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValue(int idReader, int ordinal, IntPtr val);

        /// <summary>
        /// index is a long, so offsets beyond int.MaxValue within one column can be addressed,
        /// while length for each call stays an int.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_GetValueL", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValueL(int idReader, int ordinal, long index, int length, ref IntPtr val);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_GetSchema", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetSchema(int idReader, ref int count, ref IntPtr columnInfos);

        /// <summary>
        /// Takes back the count and columnInfos pointer that GetSchema filled.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_FreeSchema", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeSchema(int idReader, int count, IntPtr columnInfos);

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_HasRows", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_HasRows(int idReader, ref bool hasRows);

        /// <summary>
        /// Reads from offset dataIndex of the column into buffer starting at bufferIndex, so the
        /// pinned buffer needs at least bufferIndex + length bytes, for example 150 bytes when
        /// bufferIndex is 100 and length is 50; bytesRead and actualSize come back through ref.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_ReadBytes", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int HanaDataReader_ReadBytes(int idReader, int ordinal, long dataIndex, byte* buffer, int bufferIndex,
            int length, ref int bytesRead, ref long actualSize);

        /// <summary>
        /// Same signature as ReadBytes, with a byte* buffer and a bytesRead count, so characters
        /// arrive as bytes the caller has to decode.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataReader_ReadChars", CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int HanaDataReader_ReadChars(int idReader, int ordinal, long dataIndex, byte* buffer, int bufferIndex,
            int length, ref int bytesRead, ref long actualSize);

        //
        // HanaDataSourceEnumerator
        //

        [DllImport(UnmanagedDll, EntryPoint = "HanaDataSourceEnumerator_GetDataSources", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataSourceEnumerator_GetDataSources(ref int numResults, ref IntPtr result);


        /// <summary>
        /// Takes back the numResults and result pair that GetDataSources filled.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "HanaDataSourceEnumerator_FreeResults", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataSourceEnumerator_FreeResults(int numResults, IntPtr result);

        /// <summary>
        /// traceOptions is a raw pointer to traceOptionCount entries that the caller lays out in
        /// unmanaged memory.
        /// </summary>
        [DllImport(UnmanagedDll, EntryPoint = "SQLDBC_SetTraceOptions", CallingConvention = CallingConvention.Cdecl,CharSet=CharSet.Ansi)]
        public static extern int SQLDBC_SetTraceOptions(int traceOptionCount, IntPtr traceOptions);
    }
}
