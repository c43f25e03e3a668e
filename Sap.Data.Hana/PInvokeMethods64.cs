/*
 * Declares the native entry points of the libadonetHDB library, plus LoadLibrary and FreeLibrary
 * from Kernel32, as static extern methods for the rest of the provider to call. Native objects are
 * referred to by Int32 handles (connection, command, reader and exception ids). One call hands a
 * handle back through a ref parameter and later calls take it by value: for example,
 * HanaCommand_ExecuteReader sets idReader for the HanaDataReader_ calls. Most entries return an
 * int, and counts, flags and native buffers come back through ref parameters. Buffers from a
 * Get-style call have a Free-style partner that takes the same count and pointer shape.
 */
namespace Sap.Data.Hana
{
    using System;
    using System.Runtime.InteropServices;

    internal class PInvokeMethods64
    {
        /// <summary>
        /// No extension is given, so the runtime appends the platform's library suffix when
        /// probing, and every import below that names it resolves through this one library.
        /// </summary>
        private const string UnmanagedDll = "libadonetHDB";
        #region Win32 declarations
        private const string c_kernelDll = "Kernel32.dll";

        /// <summary>
        /// CharSet.Auto lets the marshaler bind the wide-character LoadLibraryW on current Windows.
        /// SetLastError keeps the Win32 error, so a zero handle can be explained with
        /// Marshal.GetLastWin32Error called right after this returns.
        /// </summary>
        [DllImport(c_kernelDll, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Takes the handle that LoadLibrary returned; the bool result is marshaled from the 4-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport(c_kernelDll)]
        public static extern bool FreeLibrary(IntPtr hModule);
        #endregion Win32 declarations

        /// <summary>
        /// The char* is passed as is, not marshaled, so the caller must pin its UTF-16 buffer
        /// (fixed or stackalloc) for the duration of the call; bufLenError is the only bound the
        /// native side gets for writing error text.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int Unmanaged_Init(char* bufError, int bufLenError, int clientType);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_Fini();

        /// <summary>
        /// Hands back a native pointer both as the return value and through buffer;
        /// Unmanaged_FreeMemory and Unmanaged_ZeroMemory take such a pointer by value.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Unmanaged_AllocMemory(Int32 size, ref IntPtr buffer);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_FreeMemory(IntPtr buffer);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_ZeroMemory(IntPtr buffer, int length);

        // Reference: HanaCommand methods
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int HanaCommand_Fini(int idCmd);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_Cancel(int idCmd);

        /// <summary>
        /// CharSet.Ansi only acts on string parameters, and every text argument here is an IntPtr,
        /// so the caller must supply text already encoded in unmanaged memory. idCmd is passed by
        /// ref so the native side can set the command handle, and namedParms comes back as a 4-byte
        /// BOOL.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_Prepare(ref Int32 idCmd, Int32 idConn, IntPtr cmdText, int parmCount, IntPtr parms, ref bool namedParms, IntPtr allParmNames, IntPtr inParmNames, IntPtr outParmNames);

        /// <summary>
        /// Input values go in as a count plus pointer, and output parameters come back the same
        /// way. HanaCommand_FreeOutputParameterValues takes that same count and pointer pair.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteNonQuery(Int32 idCmd, int inputParmCount, IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount, Int32 cmdTimeout);
        /// <summary>
        /// Same input and output handling as ExecuteNonQuery, but it also sets idReader, the handle
        /// every HanaDataReader_ call takes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteReader(Int32 idCmd, int inputParmCount, IntPtr inputParmValues, ref int outputParmCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// cmdText is a managed string, so the marshaler makes a null-terminated ANSI copy that
        /// lives only for this call. callback is a raw function pointer, so the marshaler does not
        /// track whatever it points to, and that target must stay alive while native code may call
        /// it.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_BeginExecuteNonQueryDirect(ref Int32 idCmd, Int32 idConn, string cmdText, Int32 cmdTimeout, int parmCount, IntPtr parms, IntPtr callback);

        /// <summary>
        /// The End calls are keyed by idConn; the idCmd set by the matching Begin call is not
        /// passed back here.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteNonQuery(Int32 idConn, ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaCommand_BeginExecuteReaderDirect(ref Int32 idCmd, Int32 idConn, string cmdText, Int32 cmdTimeout, int parmCount, IntPtr parms, IntPtr callback);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteReader(Int32 idConn, ref int outputParmValueCount, ref IntPtr outputParmValues, ref Int32 idReader, ref int rowCount);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_FreeOutputParameterValues(
            int count, IntPtr pValues);

        // Reference: HanaConnection methods
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HanaConnection_Open(ref Int32 idConn, Int32 connPropCount, IntPtr connProps, HanaInfoMessageDelegate msgDelegate);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Close(Int32 idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_CloseDataReaders(Int32 idConn);

        /// <summary>
        /// A ref bool marshals as a 4-byte BOOL by default, so the native side writes an int-sized
        /// flag; the same holds for every ref bool in this class.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsAlive(Int32 idConn, ref bool isAlive);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsCloudEditionServer(Int32 idConn, ref bool isCloudEditionServer);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetAutoCommit(Int32 idConn, bool autoCommit);

        /// <summary>
        /// The delegate is converted to a native function pointer, so the managed delegate object
        /// must stay referenced for as long as native code may call it, or the garbage collector
        /// can reclaim it. The same applies to the delegate given to HanaConnection_Open.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetMessageCallback(Int32 idConn, HanaInfoMessageDelegate msgDelegate);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Commit(Int32 idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Rollback(Int32 idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_DtcEnlist(Int32 idConn, bool enlist);

        /// <summary>
        /// byte[] is blittable, so each array is pinned and passed as a pointer to its first
        /// element. The native side receives no array length, so globalTransIdLen and
        /// branchQualifierLen must not exceed the array sizes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaSetXid(Int32 idConn, int formatId, int globalTransIdLen, int branchQualifierLen, byte[] globalTransId, byte[] branchQualifier);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaStart(Int32 idConn, int flags);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaEnd(Int32 idConn, int flags);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaPrepare(Int32 idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaCommit(Int32 idConn, bool onePhase);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaRollback(Int32 idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaForget(Int32 idConn);

        // Reference: HanaException

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_Fini(Int32 idEx);

        /// <summary>
        /// count comes back by ref for the same idEx whose entries HanaException_GetErrorInfo reads
        /// by errorIndex.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_GetErrorCount(Int32 idEx, ref int count);

        /// <summary>
        /// Each text field uses a caller buffer pointer, its capacity and a ref length filled by
        /// the native side, so the caller pins two byte buffers and decodes only the reported
        /// length. The byte pointers bypass marshaling, so decoding is left to the caller.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int HanaException_GetErrorInfo(Int32 idEx,
            int errorIndex,
            ref int nativeError,
            byte* bufSqlState, int bufLenSqlState, ref int lenSqlState,
            byte* bufMsg, int bufLenMsg, ref int lenMsg);

        // Reference: Hana data readers
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Close(Int32 idReader);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_IsDBNull(Int32 idReader, int ordinal, ref bool isDBNull);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_NextResult(Int32 idReader, ref bool nextResult);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Read(Int32 idReader, ref bool result);

        /// <summary>
        /// rowsObtained and values are both set by the native side; the pointer is only meaningful
        /// together with that count.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FetchRows(Int32 idReader, ref int rowsObtained, ref IntPtr values);
        /// <summary>
        /// The attribute on this line applies to GetColumnNames below despite the blank line. The
        /// names come back as a count plus pointer, the same shape HanaDataReader_FreeColumnNames
        /// takes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]

        public static extern int HanaDataReader_GetColumnNames(Int32 idReader, ref int count, ref IntPtr columnNames);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeColumnNames(Int32 idReader, int count, IntPtr columnNames);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValues(Int32 idReader, ref int count, ref IntPtr values);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValues(Int32 idReader, int count, IntPtr values);

        /// <summary>
        /// Fetches one value by ordinal; HanaDataReader_FreeValue takes the same ordinal and
        /// pointer, mirroring the GetValues and FreeValues pair.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValue(Int32 idReader, int ordinal, ref IntPtr val);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValue(Int32 idReader, int ordinal, IntPtr val);

        /// <summary>
        /// index is Int64 while length is an int, so positions beyond Int32.MaxValue can be
        /// addressed while each call's span stays within Int32 range.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValueL(Int32 idReader, int ordinal, Int64 index, int length, ref IntPtr val);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetSchema(Int32 idReader, ref int count, ref IntPtr columnInfos);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeSchema(Int32 idReader, int count, IntPtr columnInfos);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_HasRows(Int32 idReader, ref bool hasRows);

        /// <summary>
        /// dataIndex is an Int64 position in the column's data, while bufferIndex and length
        /// address the caller's pinned buffer. bytesRead and actualSize come back by ref.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int HanaDataReader_ReadBytes(Int32 idReader, int ordinal, Int64 dataIndex, byte* buffer, int bufferIndex, int length, ref int bytesRead, ref Int64 actualSize);

        /// <summary>
        /// Same shape as ReadBytes, but the buffer is still typed byte* and its count comes back in
        /// bytesRead, so turning the bytes into characters is up to the caller.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe int HanaDataReader_ReadChars(Int32 idReader, int ordinal, Int64 dataIndex, byte* buffer, int bufferIndex, int length, ref int bytesRead, ref Int64 actualSize);

        /// <summary>
        /// numResults and result come back together, and HanaDataSourceEnumerator_FreeResults takes
        /// that same count and pointer.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataSourceEnumerator_GetDataSources(ref int numResults, ref IntPtr result);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataSourceEnumerator_FreeResults(int numResults, IntPtr result);

        /// <summary>
        /// Options go in as a count and a caller-built pointer; CharSet.Ansi finds no string
        /// parameter to act on here.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SQLDBC_SetTraceOptions(Int32 traceOptionCount, IntPtr traceOptions);

        /// <summary>
        /// Both arguments are raw pointers, so the caller provides the hash buffer and supplies sql
        /// already encoded in unmanaged memory.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SQLDBC_GetStatementHash(IntPtr sql, IntPtr hash);
    }
}
