/*
 * Declares the 32-bit native entry points of the driver and a static trace API that calls one of
 * them. PInvokeMethods32 binds Kernel32's library loading functions and the exports of the library
 * named by UnmanagedDll. All of those exports use Cdecl, and all but Unmanaged_AllocMemory return
 * an int code. Native objects are referred to by int ids such as idConn, idCmd, idReader and idEx.
 * Larger results come back through ref IntPtr outputs, many of which have a Free export taking the
 * same count and pointer. HanaSqlTrace keeps options in a static Hashtable and sends them through
 * PInvokeMethods64 or PInvokeMethods32, chosen by the process pointer size.
 */
namespace Sap.Data.Hana
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Runtime.InteropServices;
    using System.Diagnostics.CodeAnalysis;

    
    /// <summary>
    /// Under code access security this attribute removes the runtime's stack walk for unmanaged
    /// code permission on every call into these imports. That makes each call cheaper, but it also
    /// means callers' permissions are not checked at call time.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    class PInvokeMethods32
    {
        /// <summary>
        /// The name has no extension, so DllImport applies the platform's usual naming rules when
        /// resolving it. HanaSqlTrace calls this class only when IntPtr.Size is not 8, so this name
        /// is only reached from a 32-bit process.
        /// </summary>
        private const string UnmanagedDll = "libadonetHDB32";
        private const string c_kernelDll = "Kernel32.dll";

        #region kernel methods

        /// <summary>
        /// CharSet.Auto binds the wide-character LoadLibrary export on Windows. SetLastError keeps
        /// the Win32 error so Marshal.GetLastWin32Error can explain a zero handle.
        /// </summary>
        [DllImport(c_kernelDll, CharSet=CharSet.Auto, SetLastError=true)]
        public static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// No SetLastError here, so the Win32 error after a false return is not preserved for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(c_kernelDll)]
        public static extern bool FreeLibrary(IntPtr hModule);
        #endregion

        #region unmanaged wrapper methods
        /// <summary>
        /// C# char is a 16-bit UTF-16 unit, so bufError points to a UTF-16 buffer owned by the
        /// caller. bufLenError gives its size to the native side.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int Unmanaged_Init(char* bufError, int bufLenError, int clientType);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_Fini();

        /// <summary>
        /// This is the only export from the native library that returns an IntPtr rather than an
        /// int code. It also writes a pointer into buffer by reference.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Unmanaged_AllocMemory(int size, ref IntPtr buffer);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_FreeMemory(IntPtr buffer);

        /// <summary>
        /// length is an int, so a single call covers at most int.MaxValue bytes.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Unmanaged_ZeroMemory(IntPtr buffer, int length);

        #endregion

        #region HanaCommand methods
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int HanaCommand_Fini(int idCmd);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_Cancel(int idCmd);

        /// <summary>
        /// cmdText is an IntPtr, so the caller marshals the SQL text itself; CharSet.Ansi does not
        /// touch it. The native side writes the new command id back through idCmd and sets
        /// namedParms by reference.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_Prepare(ref int idCmd, int idConn,
                                                    IntPtr cmdText,
                                                    int parmCount, IntPtr parms,
                                                    ref bool namedParms, IntPtr allParmNames, IntPtr inParmNames, IntPtr outParmNames);

        /// <summary>
        /// inputParmValues is a caller-built block sized by inputParmCount. The output values
        /// pointer written back here is the kind HanaCommand_FreeOutputParameterValues takes with
        /// its count.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteNonQuery(int idCmd, int inputParmCount, IntPtr inputParmValues,
                                                            ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// This works like HanaCommand_ExecuteNonQuery and also returns an idReader. The
        /// HanaDataReader_* imports below take that id.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_ExecuteReader(int idCmd, int inputParmCount, IntPtr inputParmValues,
                                                            ref int outputParmCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount, int cmdTimeout);

        /// <summary>
        /// Unlike Prepare, cmdText is a string, so CharSet.Ansi makes the marshaller copy it to a
        /// single-byte buffer for the length of the call. callback is a raw function pointer
        /// supplied by the caller.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet=CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_BeginExecuteNonQueryDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, IntPtr parms, IntPtr callback);

        /// <summary>
        /// The End call is keyed by idConn, not by the idCmd its Begin call wrote back.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteNonQuery(int idConn,
                                                            ref int outputParmCount, ref IntPtr outputParmValues, ref int rowCount);

        /// <summary>
        /// The reader form of the Begin/End pair. It takes the same parameters as the non-query
        /// Begin call.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_BeginExecuteReaderDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, IntPtr parms, IntPtr callback);

        
        /// <summary>
        /// Keyed by idConn, like HanaCommand_EndExecuteNonQuery. It also returns the idReader for
        /// the finished reader query.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_EndExecuteReader(int idConn,
                                                        ref int outputParmValueCount, ref IntPtr outputParmValues, ref int idReader, ref int rowCount);

        /// <summary>
        /// Takes the count and pointer returned as output parameter values by the Execute and End
        /// calls above.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaCommand_FreeOutputParameterValues(int count, IntPtr pValues);
        #endregion

        #region HanaConnection methods
        /// <summary>
        /// The delegate is marshalled as a function pointer for the native side. A managed
        /// reference to it must stay alive for as long as native code may call it, or the garbage
        /// collector can reclaim it.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Open(ref int idConn, int connPropCount, IntPtr connProps, HanaInfoMessageDelegate msgDelegate);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Close(int idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_CloseDataReaders(int idConn);

        /// <summary>
        /// bool is marshalled as a 4-byte Win32 BOOL by default. The same applies to every ref bool
        /// and bool parameter in this class.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsAlive(int idConn, ref bool isAlive);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_IsCloudEditionServer(int idConn, ref bool isCloudEditionServer);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetAutoCommit(int idConn, bool autoCommit);

        /// <summary>
        /// The same lifetime rule as for HanaConnection_Open applies to this delegate.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_SetMessageCallback(int idConn, HanaInfoMessageDelegate msgDelegate);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Commit(int idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_Rollback(int idConn);

        // Distributed Transaction
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_DtcEnlist(int idConn, bool enlist);

        // XAResource equivalent
        #region XAResource
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaSetXid(int idConn, int formatId, int globalTransIdLen, int branchQualifierLen, 
                                                        byte[] globalTransId, byte[] branchQualifier);

        /// <summary>
        /// flags is passed through unchanged; this class does not interpret it.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaStart(int idConn, int flags);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaEnd(int idConn, int flags);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaPrepare(int idConn);
        
        /// <summary>
        /// onePhase selects a single-phase commit instead of committing a branch that has already
        /// been prepared.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaCommit(int idConn, bool onePhase);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaRollback(int idConn);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaConnection_XaForget(int idConn);
        #endregion
        #endregion

        #region HanaException

        /// <summary>
        /// The int ids taken by the HanaException_* imports are separate from connection, command
        /// and reader ids.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_Fini(int idEx);

        /// <summary>
        /// count receives the number of entries, which the caller can then read one at a time with
        /// HanaException_GetErrorInfo.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaException_GetErrorCount(int idEx, ref int count);
        
        /// <summary>
        /// The SQL state and message are written into raw byte buffers with their capacities.
        /// lenSqlState and lenMsg receive the lengths, which the caller can compare with the
        /// capacities when sizing a retry.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int HanaException_GetErrorInfo(int idEx, int errorIndex,
                                                        ref int nativeError, 
                                                        byte* bufSqlState, int bufLenSqlState, ref int lenSqlState, 
                                                        byte* bufMsg, int bufLenMsg, ref int lenMsg);
        #endregion

        #region HanaDataReader methods
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Close(int idReader);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_IsDBNull(int idReader, int ordinal, ref bool isDBNull);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_NextResult(int idReader, ref bool nextResult);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_Read(int idReader, ref bool result);
        
        /// <summary>
        /// rowsObtained and values are both written back. No matching Free import with this name is
        /// declared in this class.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FetchRows(int idReader, ref int rowsObtained, ref IntPtr values);

        /// <summary>
        /// Paired with HanaDataReader_FreeColumnNames. That import takes the same idReader, count
        /// and pointer that this call wrote out.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetColumnNames(int idReader, ref int count, ref IntPtr columnNames);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeColumnNames(int idReader, int count, IntPtr columnNames);
        
        /// <summary>
        /// Fills the whole row at once; HanaDataReader_FreeValues takes back the count and pointer
        /// it returns.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValues(int idReader, ref int count, ref IntPtr values);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValues(int idReader, int count, IntPtr values);
        
        /// <summary>
        /// Returns a single column value; HanaDataReader_FreeValue takes the same ordinal and
        /// pointer.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValue(int idReader, int ordinal, ref IntPtr val);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeValue(int idReader, int ordinal, IntPtr val);
        
        /// <summary>
        /// index is a long offset into the column value and length an int. The caller can therefore
        /// read a large value piece by piece.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetValueL(int idReader, int ordinal, long index, int length, ref IntPtr val);

        /// <summary>
        /// Paired with HanaDataReader_FreeSchema, which takes the same count and pointer.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_GetSchema(int idReader, ref int count, ref IntPtr columnInfos);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_FreeSchema(int idReader, int count, IntPtr columnInfos);
        
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataReader_HasRows(int idReader, ref bool hasRows);
        
        /// <summary>
        /// dataIndex is a long offset into the column value, while bufferIndex and length describe
        /// where the bytes land in the caller's buffer. Example: dataIndex 100, bufferIndex 0,
        /// length 50 asks for bytes 100 to 149 of the value at the start of the buffer. bytesRead
        /// and actualSize are written back by reference.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int HanaDataReader_ReadBytes(int idReader, int ordinal, long dataIndex, 
                                                            byte *buffer, int bufferIndex, int length, ref int bytesRead, ref long actualSize);
        
        /// <summary>
        /// Same layout as HanaDataReader_ReadBytes, but the count comes back as charsRead. The
        /// destination is still a byte pointer.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public unsafe static extern int HanaDataReader_ReadChars(int idReader, int ordinal, long dataIndex,
                                                            byte *buffer, int bufferIndex, int length, ref int charsRead, ref long actualSize);
        #endregion
        #region HanaDataSourceEnumerator methods
        /// <summary>
        /// Writes numResults and a result pointer. HanaDataSourceEnumerator_FreeResults takes both
        /// back.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]        
        public static extern int HanaDataSourceEnumerator_GetDataSources(ref int numResults, ref IntPtr result);

        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HanaDataSourceEnumerator_FreeResults(int numResults, IntPtr result);
        #endregion

        #region SQLDBC

        /// <summary>
        /// traceOptionCount and traceOptions are the count and the pointer to
        /// HanaConnectionProperty entries built by HanaSqlTrace.Enable. HanaSqlTrace.Disable passes
        /// -1 and IntPtr.Zero instead.
        /// </summary>
        [DllImport(UnmanagedDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SQLDBC_SetTraceOptions(int traceOptionCount, IntPtr traceOptions);
        /// <summary>
        /// Both arguments are raw pointers, so the caller owns and sizes the SQL and hash buffers.
        /// </summary>
        [DllImport(UnmanagedDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SQLDBC_GetStatementHash(IntPtr sql, IntPtr hash);

        #endregion
    }


    #region API for HANA Trace

    /// <summary> 
    /// Provides the static API to manage the options of Hana .NET driver's internal trace.
    /// </summary>
    /// <example>
    ///     To set up trace options:
    ///     <code>
    ///     HanaSqlTrace.SetTraceOption("SQLDBC_TRACECLIENT_STACKMODE", "ON");
    ///     HanaSqlTrace.SetTraceOption("SQLDBC_TRACEPATH_CLIENT", "Trace");
    ///     </code>
    ///     To enable trace output:
    ///     <code>
    ///     HanaSqlTrace.Enable();
    ///     </code>
    ///     To disable trace output:
    ///     <code>
    ///     HanaSqlTrace.Disable();
    ///     </code>
    ///     To get tracing options:
    ///     <code>
    ///     Hashtable traceOptions = HanaSqlTrace.GetTraceOptions();
    ///     </code>    
    /// </example>  
    public static class HanaSqlTrace
    {

        /// <summary>
        /// Keys are stored trimmed and upper-cased, and values trimmed. The table lives for the
        /// whole process and is shared by every caller of this class.
        /// </summary>
        private static Hashtable _traceOptions = new Hashtable();

        /// <summary>
        /// Sets trace options for Hana .NET driver
        /// </summary>
        /// <param name="option">trace option name</param>
        /// <param name="value">value for trace option</param>
        public static void SetTraceOption(string option, string value)
        {
            // Both arguments are checked before either one is stored, so a rejected value leaves
            // the table unchanged.
            HanaUtility.CheckStringArgument(option, "option");
            HanaUtility.CheckStringArgument(value, "value");
            // Example: SetTraceOption(" sqldbc_tracepath_client ", " Trace ") stores the key
            // "SQLDBC_TRACEPATH_CLIENT" with the value "Trace". Setting the same name again
            // replaces the earlier value.
            _traceOptions[option.Trim().ToUpper()] = value.Trim();
        }

        /// <summary>
        /// Removes a trace option for Hana .NET driver
        /// </summary>
        /// <param name="option">name of the trace option to be removed</param>
        public static void RemoveTraceOption(string option)
        {
            HanaUtility.CheckStringArgument(option, "option");
            // The name is normalised the same way as in SetTraceOption, so any spelling that set
            // an option also removes it. Hashtable.Remove does nothing when the key is absent.
            _traceOptions.Remove(option.Trim().ToUpper());
        }

        /// <summary>
        /// Gets all trace option for Hana .NET driver
        /// </summary>
        /// <returns>Hashtable contains all set trace options</returns>
        public static Hashtable GetTraceOptions()
        {
            // Callers get the live table, not a copy, so entries they add or change are sent by
            // the next Enable.
            return _traceOptions;
        }

        /// <summary>
        /// Enables trace output
        /// </summary>
        /// <exception cref="InvalidOperationException">The trace options are not set</exception>
        public unsafe static void Enable()
        {
            // An empty table has nothing to send. Count is never negative, so this throws exactly
            // when no option is set.
            if (_traceOptions.Count <= 0)
                throw new InvalidOperationException();

            var dll = HanaUnmanagedDll.Instance;
            int ind = 0;
            // One HanaConnectionProperty per option, laid out back to back. With 3 options the
            // block is three times the marshalled struct size.
            HanaConnectionProperty* optPtr = (HanaConnectionProperty*)HanaUnmanagedMemory.Alloc(_traceOptions.Count * Marshal.SizeOf(typeof(HanaConnectionProperty)));
            foreach (DictionaryEntry opt in _traceOptions)
            {
                // Upper-casing again covers keys inserted straight into the table returned by
                // GetTraceOptions, which bypass SetTraceOption's normalisation.
                optPtr[ind].Name = HanaUtility.GetUnmanagedString((opt.Key as string).ToUpper());
                optPtr[ind].Value = HanaUtility.GetUnmanagedString(opt.Value as string);
                ++ind;
            }
            // An 8-byte pointer means a 64-bit process, so the 64-bit import class is used;
            // otherwise this file's 32-bit class is used.
            var retCode = IntPtr.Size == 8 ? PInvokeMethods64.SQLDBC_SetTraceOptions(_traceOptions.Count, new IntPtr(optPtr))
                                                    : PInvokeMethods32.SQLDBC_SetTraceOptions(_traceOptions.Count, new IntPtr(optPtr));
            // Every Name and Value string copy is freed as soon as the native call returns.
            for (int i = 0; i < _traceOptions.Count; ++i)
            {
                HanaUnmanagedMemory.Free(optPtr[i].Name);
                HanaUnmanagedMemory.Free(optPtr[i].Value);
            }
            // The array is freed last because the loop above still reads each entry's Name and
            // Value pointers from it.
            HanaUnmanagedMemory.Free((IntPtr)optPtr);
        }

        /// <summary>
        /// Disables trace output
        /// </summary>
        public static void Disable()
        {
            var dll = HanaUnmanagedDll.Instance;
            if (IntPtr.Size == 8)
            {
                // A count of -1 with a null pointer is the form Disable sends, distinct from
                // Enable's positive count and real array. The stored options are left in place, so
                // a later Enable sends them again.
                PInvokeMethods64.SQLDBC_SetTraceOptions(-1, IntPtr.Zero);
            }
            else
            {
                PInvokeMethods32.SQLDBC_SetTraceOptions(-1, IntPtr.Zero);
            }
        }
    }

    #endregion

}
