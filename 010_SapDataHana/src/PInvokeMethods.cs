/*
 * Declares the platform-invoke entry points used to reach native code: a few Kernel32 memory and
 * library-loading functions, plus the exports of libADONETHDB.dll grouped by common setup,
 * command, connection, exception, data reader, data source enumeration and tracing. Native objects
 * are named by int ids such as idConn, idCmd and idReader, which Open, Prepare and the Execute
 * calls write through ref parameters and later calls take by value. Native results come back as a
 * count plus a ref IntPtr. The class holds no state, so call order is left to its callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Internal, so these raw pointer-taking entry points are visible only inside this assembly.
    /// DllImport binds lazily, so the native module is located by the Windows loader the first time
    /// one of its entries is called.
    /// </summary>
    internal class PInvokeMethods
    {
        // Path to the unmanaged DLL that we are invoking:
        private const string UnmanagedDll = "libADONETHDB.dll";
        /// <summary>
        /// Apart from LoadLibrary, the Kernel32 functions declared here have no ANSI or Unicode
        /// variants, which is why ExactSpelling is set on them.
        /// </summary>
        private const string c_kernelDll = "Kernel32.dll";

        /// <summary>
        /// uBytes is UIntPtr so the size follows pointer width, 4 bytes in a 32-bit process and 8
        /// in a 64-bit one; new UIntPtr(256) requests 256 bytes. A block from LocalAlloc goes back
        /// through LocalFree, not HeapFree or Unmanaged_FreeMemory.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = false, ExactSpelling = true)]
        public static extern IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes);

        /// <summary>
        /// LocalFree returns IntPtr.Zero on success and hands the handle back on failure, so a
        /// non-zero result means the block is still allocated.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = false, ExactSpelling = true)]
        public static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// The process heap handle is owned by the process and is passed to HeapAlloc and HeapFree,
        /// never freed itself.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = false, ExactSpelling = true)]
        public static extern IntPtr GetProcessHeap();

        [DllImport(c_kernelDll, SetLastError = false, ExactSpelling = true)]
        public static extern IntPtr HeapAlloc(IntPtr hHeap, uint dwFlags, UIntPtr dwBytes);

        /// <summary>
        /// Boolean marshals as a 4-byte Win32 BOOL, false on failure; with SetLastError off,
        /// Marshal.GetLastWin32Error does not describe that failure.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = false, ExactSpelling = true)]
        public static extern Boolean HeapFree(IntPtr hHeap, UInt32 dwFlags, IntPtr lpMem);

        /// <summary>
        /// Without ExactSpelling, CharSet.Auto lets the runtime bind LoadLibraryW on Windows and
        /// pass fileName as UTF-16. SetLastError is on so Marshal.GetLastWin32Error gives the cause
        /// when IntPtr.Zero comes back. Each successful load adds a module reference that one
        /// FreeLibrary call releases.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport(c_kernelDll, SetLastError = false)]
        public static extern bool FreeLibrary(IntPtr hModule);

        // Common
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public unsafe static extern int Unmanaged_Init(char* bufError, int bufLenError);

        /// <summary>
        /// Unmanaged_Init above takes a char buffer and its capacity for error text, so the caller
        /// must pin the buffer, for example with fixed, for the whole call. Every libADONETHDB
        /// entry uses Cdecl and ExactSpelling, so export names are looked up verbatim with no A or
        /// W suffix.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int Unmanaged_Fini();

        /// <summary>
        /// Takes a raw void*, separate from the Kernel32 LocalFree and HeapFree paths.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public unsafe static extern int Unmanaged_FreeMemory(void* buffer);

        /// <summary>
        /// length is Int32, so one call covers at most 2,147,483,647 bytes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int Unmanaged_ZeroMemory(IntPtr buffer, Int32 length);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        internal static extern int HanaCommand_Fini(int idCmd);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_Cancel(int idCmd);

        /// <summary>
        /// CharSet.Unicode passes cmdText as a UTF-16 pointer. The runtime writes back the new
        /// command id through ref idCmd, and namedParms through a ref bool marshalled as a 4-byte
        /// BOOL. parms is an input block holding parmCount entries.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_Prepare(ref int idCmd, int idConn, string cmdText, int parmCount, [In()] IntPtr parms, ref bool namedParms, IntPtr allParmNames, IntPtr inParmNames, IntPtr outParmNames);

        /// <summary>
        /// Outputs arrive as a count plus a pointer, the same shape
        /// HanaCommand_FreeOutputParameterValues takes as its count and pValues.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_ExecuteNonQuery(int idCmd, int inputParmCount, [In()] IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// Like ExecuteNonQuery, but it also writes an idReader, which is the id the HanaDataReader
        /// entries below take.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_ExecuteReader(int idCmd, int inputParmCount, [In()] IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// Takes command text directly instead of a prepared id. callback is a raw IntPtr, so a
        /// caller building it from a delegate, for example with
        /// Marshal.GetFunctionPointerForDelegate, must keep that delegate referenced until native
        /// code has finished calling it.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_BeginExecuteNonQueryDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, [In()] IntPtr parms, IntPtr callback);

        /// <summary>
        /// The End calls are keyed by idConn, not by the command id that the Begin call wrote.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_EndExecuteNonQuery(int idConn, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_BeginExecuteReaderDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, [In()] IntPtr parms, IntPtr callback);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_EndExecuteReader(int idConn, ref int outputParmValueCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaCommand_FreeOutputParameterValues(int count, IntPtr pValues);

        // Connection
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_Open(ref int idConn, int connPropCount, IntPtr connProps);

        /// <summary>
        /// HanaConnection_Open above writes the new connection id through ref idConn and reads
        /// connPropCount entries from connProps. Its CharSet.Unicode affects only string
        /// parameters, and Open has none.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_Close(int idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_CloseDataReaders(int idConn);

        /// <summary>
        /// isAlive is a ref bool marshalled as a 4-byte BOOL, as are every other ref bool and the
        /// autoCommit argument below. Native code writing a 1-byte bool would need
        /// MarshalAs(UnmanagedType.I1).
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_IsAlive(int idConn, ref bool isAlive);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_SetAutoCommit(int idConn, bool autoCommit);

        /// <summary>
        /// The delegate is marshalled to a function pointer for this call, but the runtime does not
        /// keep it alive afterwards. The caller must hold a reference for as long as native code
        /// may raise messages on the connection.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaConnection_SetMessageCallback(int idConn, HanaInfoMessageDelegate msgDelegate);

        // Exception
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaException_Fini(int idEx);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaException_GetErrorCount(int idEx, ref int count);

        /// <summary>
        /// Both text outputs are caller-pinned char buffers with their capacities, and lenSqlState
        /// and lenMsg report the lengths written. No CharSet is needed because char* passes as a
        /// plain pointer.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public unsafe static extern int HanaException_GetErrorInfo(int idEx, int errorIndex, ref int nativeError, char* bufSqlState, int bufLenSqlState, ref int lenSqlState, char* bufMsg, int bufLenMsg, ref int lenMsg);

        // DataReader
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_Close(int idReader);

        /// <summary>
        /// HanaDataReader_Close above and the calls below take the idReader written by
        /// ExecuteReader or EndExecuteReader.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_IsDBNull(int idReader, int ordinal, ref bool isDBNull);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_NextResult(int idReader, ref bool nextResult);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_Read(int idReader, ref bool result);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_FetchRows(int idReader, ref int rowsObtained, ref IntPtr values);

        /// <summary>
        /// Get and Free entries for names, values and schema share a shape: the ref count and ref
        /// IntPtr a Get call fills match the count and pointer its Free entry takes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_GetColumnNames(int idReader, ref int count, ref IntPtr columnNames);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_FreeColumnNames(int idReader, int count, IntPtr columnNames);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_GetValues(int idReader, ref int count, ref IntPtr values);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_FreeValues(int idReader, int count, IntPtr values);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_GetValue(int idReader, int ordinal, ref IntPtr val);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_FreeValue(int idReader, int ordinal, IntPtr val);

        /// <summary>
        /// Unlike GetValue, it takes an Int64 index and an int length as well as the ordinal.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_GetValueL(int idReader, int ordinal, Int64 index, int length, ref IntPtr val);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_GetSchema(int idReader, ref int count, ref IntPtr columnInfos);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_FreeSchema(int idReader, int count, IntPtr columnInfos);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataReader_HasRows(int idReader, ref bool hasRows);

        /// <summary>
        /// buffer is the start of a pinned array and bufferIndex is a separate offset into it,
        /// while dataIndex is an Int64 position in the column value. Native code gets only a raw
        /// pointer, so the caller must keep bufferIndex plus length inside the array: a 100-byte
        /// array with bufferIndex 10 allows length up to 90.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public unsafe static extern int HanaDataReader_ReadBytes(int idReader, int ordinal, Int64 dataIndex, byte* buffer, int bufferIndex, int length, ref int bytesRead, ref Int64 actualSize);

        /// <summary>
        /// Mirrors ReadBytes with a char* buffer, reporting charsRead and actualSize.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public unsafe static extern int HanaDataReader_ReadChars(int idReader, int ordinal, Int64 dataIndex, char* buffer, int bufferIndex, int length, ref int charsRead, ref Int64 actualSize);

        // Data Source Enumerator
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataSourceEnumerator_GetDataSources(ref int numResults, ref IntPtr result);

        /// <summary>
        /// GetDataSources above writes a count and pointer, and the same pair is what FreeResults
        /// takes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaDataSourceEnumerator_FreeResults(int numResults, IntPtr result);

        // Tracing
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int HanaTrace_FireEvent(string msg);

        /// <summary>
        /// HanaTrace_FireEvent above passes msg as UTF-16. SetTraceOptions takes a count and a
        /// block of that many options, in the same count-plus-pointer form as the parameter blocks.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        public static extern int SQLDBC_SetTraceOptions(int traceOptionCount, IntPtr traceOptions);
    }
}
