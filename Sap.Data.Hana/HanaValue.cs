/*
 * An Ordinal followed by an inline HanaDataItem, laid out in order for native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaValue {
		internal Int32 Ordinal;
		internal HanaDataItem Value;
	}
}
