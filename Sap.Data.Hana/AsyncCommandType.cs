namespace Sap.Data.Hana {
	/// <summary>
	/// Which Begin call started an asynchronous command, so that only the matching End call may
	/// finish it.
	/// </summary>
	internal enum AsyncCommandType {
		ExecuteReader,
		ExecuteNonQuery
	};
}
