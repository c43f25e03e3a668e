/*
 * Declares the P/Invoke entry points of the 32-bit native library: two Kernel32 calls to load and
 * free a library, and cdecl functions for memory, commands, connections, XA transactions,
 * exceptions, data readers, data source enumeration and tracing. Native objects are named by
 * integer ids (idConn, idCmd, idReader, idEx), which some calls write through a ref argument and
 * later calls take by value. Several calls return native memory as a count plus an nint, with a
 * Free function of matching shape that takes them back.
 */
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
	internal class PInvokeMethods32
	{
		/// <summary>
		/// A bare file name, so Windows resolves it through its normal DLL search order on the
		/// first call into any import below.
		/// </summary>
		private const string UnmanagedDll = "libadonetHDB32.dll";

		private const string c_kernelDll = "Kernel32.dll";

		/// <summary>
		/// CharSet.Auto binds to the wide LoadLibraryW on Windows; SetLastError keeps the Win32
		/// error code for Marshal.GetLastWin32Error when the returned handle is zero.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern nint LoadLibrary(string fileName);

		/// <summary>
		/// Takes a handle from LoadLibrary; the bool is the Win32 success flag.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
		public static extern bool FreeLibrary(nint hModule);

		/// <summary>
		/// Cdecl must match the native exports; a mismatch would unbalance the stack on 32-bit x86.
		/// bufError is a caller-owned char buffer whose capacity is passed as bufLenError.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern int Unmanaged_Init(char* bufError, int bufLenError, int clientType);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Unmanaged_Fini();

		/// <summary>
		/// Returns an nint and also writes one through buffer; the free and zero functions below
		/// take a buffer by value.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern nint Unmanaged_AllocMemory(int size, ref nint buffer);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Unmanaged_FreeMemory(nint buffer);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int Unmanaged_ZeroMemory(nint buffer, int length);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HanaCommand_Fini(int idCmd);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_Cancel(int idCmd);

		/// <summary>
		/// CharSet.Ansi only changes string parameters, and this signature has none: cmdText is an
		/// nint, so the caller must supply an already marshaled unmanaged string. idCmd and
		/// namedParms are ref, so both are passed in and written back.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_Prepare(ref int idCmd, int idConn, nint cmdText, int parmCount, nint parms, ref bool namedParms, nint allParmNames, nint inParmNames, nint outParmNames);

		/// <summary>
		/// Input parameters go in as a count plus a pointer; output parameters come back through
		/// two ref arguments in the count-and-pointer shape that
		/// HanaCommand_FreeOutputParameterValues takes.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_ExecuteNonQuery(int idCmd, int inputParmCount, nint inputParmValues, ref int outputParmCount, ref nint outputParmValues, ref int rowCount, int cmdTimeout);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_ExecuteReader(int idCmd, int inputParmCount, nint inputParmValues, ref int outputParmCount, ref nint outputParmValues, ref int idReader, ref int rowCount, int cmdTimeout);

		/// <summary>
		/// Here cmdText is a managed string, so CharSet.Ansi makes the marshaler pass an ANSI copy
		/// that lives only for the call. callback is a raw nint, so any delegate behind it must
		/// stay referenced for as long as native code may invoke it.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_BeginExecuteNonQueryDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, nint parms, nint callback);

		/// <summary>
		/// Keyed by the connection id rather than a command id, unlike the synchronous execute
		/// calls.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_EndExecuteNonQuery(int idConn, ref int outputParmCount, ref nint outputParmValues, ref int rowCount);

		[DllImport("libadonetHDB32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_BeginExecuteReaderDirect(ref int idCmd, int idConn, string cmdText, int cmdTimeout, int parmCount, nint parms, nint callback);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_EndExecuteReader(int idConn, ref int outputParmValueCount, ref nint outputParmValues, ref int idReader, ref int rowCount);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaCommand_FreeOutputParameterValues(int count, nint pValues);

		/// <summary>
		/// msgDelegate is marshaled as a function pointer; the managed delegate must stay
		/// referenced while native code may call it, or the garbage collector can reclaim it.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_Open(ref int idConn, int connPropCount, nint connProps, HanaInfoMessageDelegate msgDelegate);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_Close(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_CloseDataReaders(int idConn);

		/// <summary>
		/// ref bool marshals as a 4-byte Win32 BOOL by default, so the native side must read and
		/// write a 4-byte value; the same holds for every ref bool below.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_IsAlive(int idConn, ref bool isAlive);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_IsCloudEditionServer(int idConn, ref bool isCloudEditionServer);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_SetAutoCommit(int idConn, bool autoCommit);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_SetMessageCallback(int idConn, HanaInfoMessageDelegate msgDelegate);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_Commit(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_Rollback(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_DtcEnlist(int idConn, bool enlist);

		/// <summary>
		/// The arrays are marshaled for this call only, and the native side sees just the lengths
		/// given, so each length must not exceed its array's length.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaSetXid(int idConn, int formatId, int globalTransIdLen, int branchQualifierLen, byte[] globalTransId, byte[] branchQualifier);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaStart(int idConn, int flags);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaEnd(int idConn, int flags);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaPrepare(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaCommit(int idConn, bool onePhase);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaRollback(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaConnection_XaForget(int idConn);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaException_Fini(int idEx);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaException_GetErrorCount(int idEx, ref int count);

		/// <summary>
		/// Two caller-owned byte buffers, each passed with its capacity (bufLenSqlState,
		/// bufLenMsg), with a length written back for each through lenSqlState and lenMsg.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern int HanaException_GetErrorInfo(int idEx, int errorIndex, ref int nativeError, byte* bufSqlState, int bufLenSqlState, ref int lenSqlState, byte* bufMsg, int bufLenMsg, ref int lenMsg);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_Close(int idReader);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_IsDBNull(int idReader, int ordinal, ref bool isDBNull);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_NextResult(int idReader, ref bool nextResult);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_Read(int idReader, ref bool result);

		/// <summary>
		/// rowsObtained and values are both written back by ref.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_FetchRows(int idReader, ref int rowsObtained, ref nint values);

		/// <summary>
		/// Paired with FreeColumnNames, which takes back the same reader id, count and pointer.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_GetColumnNames(int idReader, ref int count, ref nint columnNames);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_FreeColumnNames(int idReader, int count, nint columnNames);

		/// <summary>
		/// GetValues, GetValue and GetSchema each hand out native memory through a ref nint, paired
		/// with FreeValues, FreeValue and FreeSchema, which take the same reader id, count or
		/// ordinal, and pointer.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_GetValues(int idReader, ref int count, ref nint values);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_FreeValues(int idReader, int count, nint values);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_GetValue(int idReader, int ordinal, ref nint val);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_FreeValue(int idReader, int ordinal, nint val);

		/// <summary>
		/// index is a long, so offsets past int.MaxValue can be addressed, but one slice's length
		/// is an int.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_GetValueL(int idReader, int ordinal, long index, int length, ref nint val);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_GetSchema(int idReader, ref int count, ref nint columnInfos);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_FreeSchema(int idReader, int count, nint columnInfos);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataReader_HasRows(int idReader, ref bool hasRows);

		/// <summary>
		/// buffer points at caller-pinned memory with no size passed, so the caller must keep
		/// bufferIndex + length within it; bytesRead and actualSize come back by ref, actualSize as
		/// a long.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern int HanaDataReader_ReadBytes(int idReader, int ordinal, long dataIndex, byte* buffer, int bufferIndex, int length, ref int bytesRead, ref long actualSize);

		/// <summary>
		/// Same shape as ReadBytes, and the buffer here is also byte*.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern int HanaDataReader_ReadChars(int idReader, int ordinal, long dataIndex, byte* buffer, int bufferIndex, int length, ref int charsRead, ref long actualSize);

		/// <summary>
		/// The count and pointer written here are the pair FreeResults takes.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataSourceEnumerator_GetDataSources(ref int numResults, ref nint result);

		[DllImport("libadonetHDB32.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HanaDataSourceEnumerator_FreeResults(int numResults, nint result);

		/// <summary>
		/// HanaSqlTrace.Enable passes traceOptionCount HanaConnectionProperty entries here, and
		/// Disable passes -1 with a null pointer. CharSet.Ansi has no effect, as no string
		/// parameter is declared.
		/// </summary>
		[DllImport("libadonetHDB32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SQLDBC_SetTraceOptions(int traceOptionCount, nint traceOptions);
	}
}
