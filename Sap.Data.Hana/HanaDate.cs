/*
 * A date as three 16-bit fields, six bytes in sequential layout; only Year is signed.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaDate {
		internal Int16 Year;
		internal UInt16 Month;
		internal UInt16 Day;
	}
}
