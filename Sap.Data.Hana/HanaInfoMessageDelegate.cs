/*
 * A native callback shape for messages; the unsafe Char* parameter passes the text as a raw
 * character pointer.
 */
using System;

namespace Sap.Data.Hana {
	unsafe internal delegate void HanaInfoMessageDelegate(Byte msgType, Int32 code, Char* msg);
}
