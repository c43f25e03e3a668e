/*
 * Declares the integer-backed enums and plain field-only structs used for the DBSC client's return
 * codes, errors and events. The code has no methods, so nothing in it fills or reads these values.
 */
namespace Sap.MobiLink.Client
{
	/// <summary>
	/// Every enum here starts its values at 1, so a default or zero value matches no named member.
	/// </summary>
	public enum DBSC_CancelRet: int
	{
		DBSC_CANCEL_OK_QUEUED = 1, 
		DBSC_CANCEL_OK_ACTIVE, 
		DBSC_CANCEL_FAILED
	}
	/// <summary>
	/// A default instance has type 0, which is no named member, and null strings.
	/// </summary>
	public struct DBSC_ErrorInfo
	{
		public Sap.MobiLink.Client.DBSC_ErrorType type;
		public string str1;
		public string str2;
		public int val1;
		public int val2;
		public uint hdl1;
	}

	public enum DBSC_ErrorType: int
	{
		DBSC_ERR_OK = 1, 
		DBSC_ERR_NOT_INITIALIZED, 
		DBSC_ERR_ALREADY_INITIALIZED, 
		DBSC_ERR_NOT_CONNECTED, 
		DBSC_ERR_CANT_RESOLVE_HOST, 
		DBSC_ERR_CONNECT_FAILED, 
		DBSC_ERR_INITIALIZING_TCP_LAYER, 
		DBSC_ERR_ALREADY_CONNECTED, 
		DBSC_ERR_PROTOCOL_ERROR, 
		DBSC_ERR_CONNECTION_REJECTED, 
		DBSC_ERR_TIMED_OUT, 
		DBSC_ERR_STILL_CONNECTED, 
		/// <summary>
		/// The explicit 14 skips 13, and the values after it run from 15 to 18.
		/// </summary>
		DBSC_ERR_SYNC_NOT_CANCELED = 14, 
		DBSC_ERR_INVALID_VALUE, 
		DBSC_ERR_INVALID_PROP_NAME, 
		DBSC_ERR_VALUE_TOO_LONG, 
		DBSC_ERR_SERVER_SIDE_ERROR, 
		/// <summary>
		/// This jumps to 20, skipping 19, so DBSC_ERR_DEAD_SERVER ends up as 31.
		/// </summary>
		DBSC_ERR_CREATE_PROCESS_FAILED = 20, 
		DBSC_ERR_READ_FAILED, 
		DBSC_ERR_WRITE_FAILED, 
		DBSC_ERR_NO_SERVER_RESPONSE, 
		DBSC_ERR_UID_OR_PWD_TOO_LONG, 
		DBSC_ERR_UID_OR_PWD_NOT_VALID, 
		DBSC_ERR_INVALID_PARAMETER, 
		DBSC_ERR_WAIT_FAILED, 
		DBSC_ERR_SHUTDOWN_NOT_CALLED, 
		DBSC_ERR_NO_SYNC_ACK, 
		DBSC_ERR_ACTIVE_SYNC_NOT_CANCELED, 
		DBSC_ERR_DEAD_SERVER
	}
	/// <summary>
	/// A default instance also has type 0 and null strings.
	/// </summary>
	public struct DBSC_Event
	{
		public uint hdl;
		public Sap.MobiLink.Client.DBSC_EventType type;
		public string str1;
		public string str2;
		public int val1;
		public int val2;
		public int val3;
	}

	public enum DBSC_EventType: int
	{
		DBSC_EVENTTYPE_ERROR_MSG = 1, 
		DBSC_EVENTTYPE_WARNING_MSG, 
		DBSC_EVENTTYPE_INFO_MSG, 
		DBSC_EVENTTYPE_PROGRESS_INDEX, 
		DBSC_EVENTTYPE_PROGRESS_TEXT, 
		DBSC_EVENTTYPE_TITLE, 
		DBSC_EVENTTYPE_SYNC_START, 
		DBSC_EVENTTYPE_SYNC_DONE, 
		/// <summary>
		/// The explicit 10 skips 9, so DBSC_EVENTTYPE_DOWNLOAD_START is 15.
		/// </summary>
		DBSC_EVENTTYPE_ML_CONNECT = 10, 
		DBSC_EVENTTYPE_UPLOAD_COMMITTED, 
		DBSC_EVENTTYPE_DOWNLOAD_COMMITTED, 
		DBSC_EVENTTYPE_UPLOAD_START, 
		DBSC_EVENTTYPE_UPLOAD_SENT, 
		DBSC_EVENTTYPE_DOWNLOAD_START, 
		DBSC_EVENTTYPE_UNKNOWN = 1000, 
		/// <summary>
		/// This shares 1000 with DBSC_EVENTTYPE_UNKNOWN, so the two compare equal. Counting on from
		/// it, DBSC_EVENTTYPE_INVALID is 1001 and DBSC_EVENTTYPE_PID is 1009.
		/// </summary>
		DBSC_EVENTTYPE_FIRST_INTERNAL = 1000, 
		DBSC_EVENTTYPE_INVALID, 
		DBSC_EVENTTYPE_PING, 
		DBSC_EVENTTYPE_HELLO, 
		DBSC_EVENTTYPE_CANCEL, 
		DBSC_EVENTTYPE_AUTH, 
		DBSC_EVENTTYPE_SYNC_ACK, 
		DBSC_EVENTTYPE_SHUTDOWN_ACK, 
		DBSC_EVENTTYPE_SHUTTING_DOWN, 
		DBSC_EVENTTYPE_PID
	}
	public enum DBSC_GetEventRet: int
	{
		DBSC_GETEVENT_OK = 1, 
		DBSC_GETEVENT_TIMED_OUT, 
		DBSC_GETEVENT_FAILED
	}
	public enum DBSC_ShutdownType: int
	{
		DBSC_SHUTDOWN_ON_EMPTY_QUEUE = 1, 
		DBSC_SHUTDOWN_CLEANLY
	}
	/// <summary>
	/// This enum has only two members, 1 and 2.
	/// </summary>
	public enum DBSC_StartType: int
	{
		DBSC_SS_STARTED = 1, 
		DBSC_SS_ALREADY_RUNNING
	}
}
