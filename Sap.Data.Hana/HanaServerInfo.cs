/*
 * A server record for native code: port type and number, name and address pointers, then a count
 * paired with a database-names pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct HanaServerInfo
    {
        internal Int32 PortType;
        internal Int32 PortNum;
        internal IntPtr Name;
        internal IntPtr Addr;
        internal Int32 NumDbNames;
        internal IntPtr DbNames;

        /// <summary>
        /// Constants take no space in the struct, so the marshaled layout holds only the six
        /// instance fields.
        /// </summary>
        internal const Int32 c_NumColumns = 4;
        internal const String c_DbNameDelim = ";";
    }
}
