/*
 * A name and value pair handed to native code as two raw pointers, in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaConnectionProperty {
		internal IntPtr Name;
		internal IntPtr Value;
	}
}
