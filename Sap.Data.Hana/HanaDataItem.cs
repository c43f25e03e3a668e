/*
 * A value record for native code: a type, a length, null and default flags, then a data pointer
 * and its buffer size.
 */
using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaDataItem {
		internal Int32 HanaDataType;
		internal Int32 Length;
		internal Int32 IsNull;
		internal Int32 IsDefault;
		internal IntPtr Value;
		internal Int32 BufferLength;
	}
}
