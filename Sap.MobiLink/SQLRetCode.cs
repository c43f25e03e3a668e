namespace Sap.MobiLink
{
	/// <summary>
	/// ODBC return codes of the native bridge.
	/// </summary>
	internal enum SQLRetCode : short
	{
		SQL_SUCCESS = 0,
		SQL_SUCCESS_WITH_INFO = 1,
		SQL_STILL_EXECUTING = 2,
		SQL_ERROR = -1,
		SQL_INVALID_HANDLE = -2,
		SQL_NEED_DATA = 99,
		SQL_NO_DATA_FOUND = 100
	}
}
