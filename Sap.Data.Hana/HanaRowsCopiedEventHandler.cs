/*
 * The handler signature for rows-copied events, taking the sender and its arguments.
 */
namespace Sap.Data.Hana
{
    public delegate void HanaRowsCopiedEventHandler(object sender, HanaRowsCopiedEventArgs rowsCopiedEventArgs);
}
