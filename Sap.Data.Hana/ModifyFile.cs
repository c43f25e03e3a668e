/*
 * Two modes for changing a file: adding or removing.
 */
namespace Sap.Data.Hana
{
    internal enum ModifyFile { Add, Remove };
}
