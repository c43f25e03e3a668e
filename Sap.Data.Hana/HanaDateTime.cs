/*
 * A date and time to the microsecond; its seven 16-bit fields fill fourteen bytes, so two padding
 * bytes come before the 32-bit Microsecond.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaDateTime {
		internal Int16 Year;
		internal UInt16 Month;
		internal UInt16 Day;
		internal UInt16 Hour;
		internal UInt16 Minute;
		internal UInt16 Second;
		internal UInt32 Microsecond;
	}
}
