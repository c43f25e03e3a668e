/*
 * A pair of native pointers, Type then Options, in sequential layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaPortInfo {
		internal IntPtr Type;
		internal IntPtr Options;
	}
}
