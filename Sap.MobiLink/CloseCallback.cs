namespace Sap.MobiLink
{
	/// <summary>
	/// Raised by a connection or a command when it closes, so what depends on it closes first.
	/// </summary>
	internal delegate void CloseCallback();
}
