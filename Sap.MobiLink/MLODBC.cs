namespace Sap.MobiLink
{
	/// <summary>
	/// ODBC handle types and transaction completion types.
	/// </summary>
	internal static class MLODBC
	{
		internal const short SQL_HANDLE_DBC = 2;
		internal const short SQL_HANDLE_STMT = 3;
		internal const short SQL_COMMIT = 0;
		internal const short SQL_ROLLBACK = 1;
	}
}
