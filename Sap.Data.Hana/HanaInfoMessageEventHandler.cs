/*
 * The public handler signature for info-message events, taking a sender and the event arguments.
 */
namespace Sap.Data.Hana {
	public delegate void HanaInfoMessageEventHandler(object obj, HanaInfoMessageEventArgs args);
}
