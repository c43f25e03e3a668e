/*
 * A decimal laid out for native code: Lo, Mid and Hi carry 96 bits, then one-byte Scale and Sign,
 * padded to sixteen bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaInternalDecimal {
		internal UInt32 Lo;
		internal UInt32 Mid;
		internal UInt32 Hi;
		internal Byte Scale;
		internal Byte Sign;
	}
}
