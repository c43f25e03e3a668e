/*
 * A parameter description for native code; HanaDataItem is embedded inline, so its fields follow
 * Scale directly rather than behind a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaParameterDM {
		internal Int32 Ordinal;
		internal IntPtr Name;
		internal Int32 Direction;
		internal Int32 IsNullable;
		internal Int32 Size;
		internal Int32 Precision;
		internal Int32 Scale;
		internal HanaDataItem Value;
	}
}
