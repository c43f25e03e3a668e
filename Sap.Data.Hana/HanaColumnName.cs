/*
 * A column record for native code: sequential layout keeps Ordinal, type and the name pointer in
 * declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaColumnName {
		internal Int32 Ordinal;
		internal Int32 HanaDataType;
		internal IntPtr ColumnName;
	}
}
