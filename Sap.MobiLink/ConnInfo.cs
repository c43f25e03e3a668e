using System;

namespace Sap.MobiLink
{
	/// <summary>
	/// The native handles of a connection the server hands to a script: the connection factory,
	/// its data for the connection, and the ODBC connection handle. One object is shared by
	/// everything that uses the connection, so closing it zeroes the handles for all.
	/// </summary>
	public class ConnInfo
	{
		public IntPtr _connFactory;
		public IntPtr _connData;
		public IntPtr _connHandle;

		public ConnInfo(IntPtr connFactory, IntPtr connData, IntPtr connHandle)
		{
			_connFactory = connFactory;
			_connData = connData;
			_connHandle = connHandle;
		}
	}
}
