using System.Runtime.InteropServices;

namespace Sap.MobiLink
{
	/// <summary>
	/// Writes to the server's message log.
	/// </summary>
	internal static class MLPrintStreamWriter
	{
		[DllImport("mldnet17.dll")]
		internal static extern int DNetPrintError(int fmt_id, params string[] args);
	}
}
