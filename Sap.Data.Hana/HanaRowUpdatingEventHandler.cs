/*
 * The handler signature for row-updating events, taking the sender and its arguments.
 */
namespace Sap.Data.Hana {
	public delegate void HanaRowUpdatingEventHandler(object sender, HanaRowUpdatingEventArgs e);
}
