using System;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana {
	/// <summary>
	/// Description of one result column as HanaDataReader_GetSchema returns it. The layout is
	/// shared with the native driver: HanaDataType is the column's HanaDbType, the names are
	/// zero-terminated UTF-8 (the base names may be null for an expression), and the flags are
	/// 0 or 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	internal struct HanaColumnInfo {
		internal Int32 Ordinal;
		internal Int32 HanaDataType;
		internal IntPtr ColumnName;
		internal IntPtr BaseColumnName;
		internal IntPtr BaseTableName;
		internal IntPtr BaseSchemaName;
		internal Int32 ColumnSize;
		internal Int32 Precision;
		internal Int32 Scale;
		internal Int32 AllowDBNull;
		internal Int32 IsKey;
		internal Int32 IsUnique;
		internal Int32 IsAutoIncrement;
		internal Int32 IsReadOnly;
	}
}
