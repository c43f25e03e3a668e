/*
 * A time of day with microseconds; padding after the three 16-bit fields places Microsecond at
 * offset eight.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaTime {
		internal UInt16 Hour;
		internal UInt16 Minute;
		internal UInt16 Second;
		internal UInt32 Microsecond;
	}
}
