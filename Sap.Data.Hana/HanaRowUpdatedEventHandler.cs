/*
 * The handler signature for row-updated events, taking the sender and its arguments.
 */
namespace Sap.Data.Hana {
	public delegate void HanaRowUpdatedEventHandler(object sender, HanaRowUpdatedEventArgs e);
}
