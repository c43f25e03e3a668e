/*
 * Converts values and type descriptors between ADO.NET DbType, .NET runtime types and HanaDbType,
 * and moves parameter values into unmanaged HanaDataItem buffers and back. A static constructor
 * fills four fixed-size lookup arrays once. The Map and Get lookups scan those arrays linearly and
 * throw InvalidOperationException when nothing matches, most of them after passing the exception
 * to HanaTrace. DotNetToHana writes a HanaParameter's value into the parameter's own unmanaged
 * buffer in the binary layout chosen by its HanaDbType, growing the buffer through
 * CheckBufferLength and caching the result. HanaToDotNet reads a HanaDataItem back into a boxed
 * .NET value for a requested DotNetType. Its overload slices strings and binaries by size and
 * offset with the same GetStartIndexAndLength rule that the write path uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;

namespace Sap.Data.Hana
{
	/// <summary>
	/// Has only static members. Its only shared state is the lookup tables built by the static
	/// constructor, which are only read afterwards.
	/// </summary>
	class HanaDataConvert
	{
		/// <summary>
		/// Capacity of each lookup array. Slots past the last filled entry keep default struct
		/// values, and every lookup scans the whole array. Adding more than 50 entries to one map
		/// makes its builder throw IndexOutOfRangeException.
		/// </summary>
		const int MAX_MAPS = 50;
		
		/// <summary>
		/// Public marker for an unset size. GetStartIndexAndLength treats any size of zero or below
		/// as "to the end", so -1 takes everything from the offset on.
		/// </summary>
		public const int SIZE_UNSPECIFIED = -1;
		/// <summary>
		/// Public marker for an unset offset; an offset of zero or below starts at the first
		/// element.
		/// </summary>
		public const int OFFSET_UNSPECIFIED = 0;
		
        /// <summary>
        /// Pair used by MapToHanaDbType. Entries are matched on _dbType and the first match wins.
        /// </summary>
        private struct MapDbTypeToHanaDbType
		{
			public DbType _dbType;
			public HanaDbType _hanaDbType;
			public MapDbTypeToHanaDbType(DbType dbType, HanaDbType hanaDbType)
			{
				_dbType = dbType;
				_hanaDbType = hanaDbType;
			}
		}
		
		/// <summary>
		/// Pair used by MapToDbType. Several HANA types map to the same DbType, so this table is
		/// not the inverse of the DbType-to-HANA table.
		/// </summary>
		private struct MapHanaDbTypeToDbType
		{
			public HanaDbType _hanaDbType;
			public DbType _dbType;
			public MapHanaDbTypeToDbType(HanaDbType hanaDbType, DbType dbType)
			{
			    _hanaDbType = hanaDbType;
			    _dbType = dbType;
			}
		}

		/// <summary>
		/// Keyed by Type.Name, the short name without namespace, such as "Int32" or "Byte[]".
		/// Unused array slots have a null name, which never equals a real type name.
		/// </summary>
		private struct MapDotNetTypeToHanaType
		{
			public string _dotNetTypeName;
			public HanaDbType _hanaDbType;
			public MapDotNetTypeToHanaType(string dotNetTypeName, HanaDbType hanaDbType)
			{
				_dotNetTypeName = dotNetTypeName;
				_hanaDbType = hanaDbType;
			}
		}
		
		/// <summary>
		/// Pair used by MapToDotNetType, which decides the default .NET type that a HANA column
		/// value is read as.
		/// </summary>
		private struct MapHanaDbTypeToDotNetType
		{
			public HanaDbType _hanaDbType;
			public DotNetType _dotNetType;
			public MapHanaDbTypeToDotNetType(HanaDbType hanaDbType, DotNetType dotNetType)
			{
				_hanaDbType = hanaDbType;
				_dotNetType = dotNetType;
			}
		}
		
		/// <summary>
		/// The four tables start null and are filled by the static constructor. Each builder
		/// returns early when its table already exists.
		/// </summary>
		static MapDbTypeToHanaDbType[] s_mapDbTypeToHanaDbType = null;
		static MapHanaDbTypeToDbType[] s_mapHanaDbTypeToDbType = null;
		static MapDotNetTypeToHanaType[] s_mapDotNetTypeToHanaType = null;
		static MapHanaDbTypeToDotNetType[] s_mapHanaDbTypeToDotNetType = null;
		
		/// <summary>
		/// Must stay index-aligned with s_hanaDbTypeNames. GetHanaDataTypeName and GetHanaDbType
		/// find a position in one array and return the element at that position in the other.
		/// </summary>
		static HanaDbType[] s_hanaDbTypes = new HanaDbType[23] { 
			HanaDbType.AlphaNum, 
			HanaDbType.BigInt, 
			HanaDbType.Blob, 
			HanaDbType.Boolean, 
			HanaDbType.Clob, 
			HanaDbType.Date, 
			HanaDbType.Decimal, 
			HanaDbType.Double, 
			HanaDbType.Integer, 
			HanaDbType.NClob, 
			HanaDbType.NVarChar,
			HanaDbType.Real, 
			HanaDbType.RealVector,
			HanaDbType.SecondDate, 
			HanaDbType.ShortText, 
			HanaDbType.SmallDecimal, 
			HanaDbType.SmallInt, 
			HanaDbType.Text, 
			HanaDbType.Time, 
			HanaDbType.TimeStamp, 
			HanaDbType.TinyInt, 
			HanaDbType.VarBinary, 
			HanaDbType.VarChar 
		};
		
		/// <summary>
		/// Lowercase SQL names for s_hanaDbTypes at the same index. GetHanaDbType compares them
		/// ignoring case and spaces, so "REAL_VECTOR" resolves to HanaDbType.RealVector.
		/// </summary>
		static string[] s_hanaDbTypeNames = new string[23] { 
			"alphanum",
			"bigint",
			"blob",
			"boolean",
			"clob",
			"date",
			"decimal",
			"double",
			"integer",
			"nclob",
			"nvarchar",
			"real",
			"real_vector",
			"seconddate",
			"shorttext",
			"smalldecimal",
			"smallint",
			"text",
			"time",
			"timestamp",
			"tinyint",
			"varbinary",
			"varchar" 
		};


		/// <summary>
		/// Builds all four tables before any static member is used, so no lookup meets a null
		/// table.
		/// </summary>
		static HanaDataConvert()
		{
		    GetMapDbTypeToHanaDbType();
		    GetMapHanaDbTypeToDbType();
		    GetMapDotNetTypeToHanaType();
		    GetMapHanaDbTypeToDotNetType();
		}

		/// <summary>
		/// Fills 22 entries. Fixed-length and variable-length ADO.NET string types both collapse
		/// onto the variable HANA types, and Guid and DateTimeOffset travel as NVarChar text.
		/// </summary>
		private static void GetMapDbTypeToHanaDbType()
		{
			if (s_mapDbTypeToHanaDbType != null)
			    return;

			int i = 0;
			s_mapDbTypeToHanaDbType = new MapDbTypeToHanaDbType[MAX_MAPS];
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.AnsiString, HanaDbType.VarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.AnsiStringFixedLength, HanaDbType.VarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.String, HanaDbType.NVarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.StringFixedLength, HanaDbType.NVarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Binary, HanaDbType.VarBinary);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Boolean, HanaDbType.Boolean);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Byte, HanaDbType.TinyInt);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Currency, HanaDbType.Decimal);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Date, HanaDbType.Date);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTime, HanaDbType.TimeStamp);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTime2, HanaDbType.TimeStamp);
			// DateTimeOffset is sent as text. DotNetToHana formats it with GetDateTimeOffsetString
			// when the parameter has a character type.
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.DateTimeOffset, HanaDbType.NVarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Decimal, HanaDbType.Decimal);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Double, HanaDbType.Double);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Guid, HanaDbType.NVarChar);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int16, HanaDbType.SmallInt);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int32, HanaDbType.Integer);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Int64, HanaDbType.BigInt);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Single, HanaDbType.Real);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Time, HanaDbType.Time);
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.VarNumeric, HanaDbType.Decimal);
			// Xml goes to NClob, which IsLong counts as a long type.
			s_mapDbTypeToHanaDbType[i++] = new MapDbTypeToHanaDbType(DbType.Xml, HanaDbType.NClob);
		}
		
		/// <summary>
		/// Fills 23 entries, one per element of s_hanaDbTypes. AlphaNum, Clob and VarChar read as
		/// AnsiString, while NVarChar, NClob, ShortText and Text read as String.
		/// </summary>
		private static void GetMapHanaDbTypeToDbType()
		{
			if (s_mapHanaDbTypeToDbType != null)
			    return;

			int i = 0;
			s_mapHanaDbTypeToDbType = new MapHanaDbTypeToDbType[MAX_MAPS];
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.AlphaNum, DbType.AnsiString);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.BigInt, DbType.Int64);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Blob, DbType.Binary);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Boolean, DbType.Boolean);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Clob, DbType.AnsiString);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Date, DbType.Date);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Decimal, DbType.Decimal);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Double, DbType.Double);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Integer, DbType.Int32);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.NClob, DbType.String);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.NVarChar, DbType.String);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Real, DbType.Single);
			// RealVector is reported as Binary because its values move as packed bytes; see the
			// RealVector branch in DotNetToHana.
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.RealVector, DbType.Binary);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SecondDate, DbType.DateTime);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.ShortText, DbType.String);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SmallDecimal, DbType.Decimal);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.SmallInt, DbType.Int16);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Text, DbType.String);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.Time, DbType.Time);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.TimeStamp, DbType.DateTime);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.TinyInt, DbType.Byte);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.VarBinary, DbType.Binary);
			s_mapHanaDbTypeToDbType[i++] = new MapHanaDbTypeToDbType(HanaDbType.VarChar, DbType.AnsiString);
		}
		

		/// <summary>
		/// Fills 17 entries keyed by Type.Name. GetHanaDbTypeFromValue and
		/// GetHanaDataTypeFromNetType use them to infer a HANA type from a value or a Type.
		/// </summary>
		private static void GetMapDotNetTypeToHanaType()
		{
			if (s_mapDotNetTypeToHanaType != null)
			    return;

			int i = 0;
			s_mapDotNetTypeToHanaType = new MapDotNetTypeToHanaType[MAX_MAPS];
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Boolean", HanaDbType.Boolean);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Byte", HanaDbType.TinyInt);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateTime", HanaDbType.TimeStamp);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateTimeOffset", HanaDbType.NVarChar);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Decimal", HanaDbType.Decimal);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Double", HanaDbType.Double);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Guid", HanaDbType.NVarChar);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int16", HanaDbType.SmallInt);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int32", HanaDbType.Integer);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Int64", HanaDbType.BigInt);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Single", HanaDbType.Real);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("String", HanaDbType.NVarChar);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("TimeSpan", HanaDbType.Time);
			// Array types are matched by their short name, so byte[] is found as "Byte[]". float[]
			// has no entry, so inferring a type from a float[] value throws, and a RealVector
			// parameter needs its HanaDbType set explicitly.
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Byte[]", HanaDbType.VarBinary);
			s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("Char[]", HanaDbType.NVarChar);
            // for .NET6
            s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("DateOnly", HanaDbType.Date);
            // DateOnly and TimeOnly are matched by name like every other entry, so they resolve
            // wherever those types exist at run time.
            s_mapDotNetTypeToHanaType[i++] = new MapDotNetTypeToHanaType("TimeOnly", HanaDbType.Time);
            // HanaDbType.RealVector is float[] only
		}
		
        /// <summary>
        /// Fills 23 entries. Date, SecondDate and TimeStamp all read as DateTime, Time reads as
        /// TimeSpan, and every binary type, RealVector included, reads as a byte array.
        /// </summary>
        private static void GetMapHanaDbTypeToDotNetType()
		{
			if (s_mapHanaDbTypeToDotNetType != null)
			    return;

			int i = 0;
			s_mapHanaDbTypeToDotNetType = new MapHanaDbTypeToDotNetType[MAX_MAPS];
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.AlphaNum, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.BigInt, DotNetType.Int64);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Blob, DotNetType.Bytes);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Boolean, DotNetType.Boolean);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Clob, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Date, DotNetType.DateTime);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Decimal, DotNetType.Decimal);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Double, DotNetType.Double);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Integer, DotNetType.Int32);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.NClob, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.NVarChar, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Real, DotNetType.Single);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.RealVector, DotNetType.Bytes);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SecondDate, DotNetType.DateTime);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.ShortText, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SmallDecimal, DotNetType.Decimal);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.SmallInt, DotNetType.Int16);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Text, DotNetType.String);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.Time, DotNetType.TimeSpan);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.TimeStamp, DotNetType.DateTime);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.TinyInt, DotNetType.Byte);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.VarBinary, DotNetType.Bytes);
			s_mapHanaDbTypeToDotNetType[i++] = new MapHanaDbTypeToDotNetType(HanaDbType.VarChar, DotNetType.String);
		}
		
		/// <summary>
		/// Linear scan over all 50 slots. DbType values without an entry, such as Object or UInt32,
		/// throw InvalidOperationException after the exception is passed to HanaTrace for logging.
		/// </summary>
		public static HanaDbType MapToHanaDbType(DbType dbType)
		{
            for (int i = 0; i < s_mapDbTypeToHanaDbType.Length; i++)
            {
                if (s_mapDbTypeToHanaDbType[i]._dbType == dbType)
                    return s_mapDbTypeToHanaDbType[i]._hanaDbType;
            }
            
            Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_DBTYPE));
            HanaTrace.Exception(ex);
            throw ex;
		}

		/// <summary>
		/// Example: HanaDbType.ShortText finds its entry and returns DbType.String. A HanaDbType
		/// without an entry throws InvalidOperationException.
		/// </summary>
		public static DbType MapToDbType(HanaDbType hanaDbType)
		{
            for (int i = 0; i < s_mapHanaDbTypeToDbType.Length; i++)
            {
                if (s_mapHanaDbTypeToDbType[i]._hanaDbType == hanaDbType)
                    return s_mapHanaDbTypeToDbType[i]._dbType;
            }
            
            Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
            HanaTrace.Exception(ex);
            throw ex;
		}

        /// <summary>
        /// Infers the HANA type from a boxed value's runtime type. An enum is handled through its
        /// underlying integer type. Any other value has its short type name looked up, so a Guid
        /// yields NVarChar and a List&lt;int&gt; throws InvalidOperationException. The value must
        /// not be null, since GetType is called on it.
        /// </summary>
        public static HanaDbType GetHanaDbTypeFromValue(Object val)
        {
            if (val is Enum)
                return GetHanaDbTypeFromEnumValue(val);

			// Type.Name drops the namespace, so two types with the same short name map alike.
			string dotNetTypeName = val.GetType().Name;

            for (int i = 0; i < s_mapDotNetTypeToHanaType.Length; i++)
            {
                if (dotNetTypeName.Equals(s_mapDotNetTypeToHanaType[i]._dotNetTypeName))
                    return s_mapDotNetTypeToHanaType[i]._hanaDbType;
            }

            Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
            HanaTrace.Exception(ex);
            throw ex;
        }

        /// <summary>
        /// Picks an integer HANA type for the enum's underlying type. An enum based on Byte becomes
        /// TinyInt. SByte and any unlisted underlying type, such as UInt32 or UInt64, fall back to
        /// Integer.
        /// </summary>
        private static HanaDbType GetHanaDbTypeFromEnumValue(Object value)
        {
            Type enumU;

            enumU = Enum.GetUnderlyingType(value.GetType());

            if (enumU.Equals(typeof(Byte)))
                return HanaDbType.TinyInt;
            else if (enumU.Equals(typeof(SByte)))
                return HanaDbType.Integer;
            else if (enumU.Equals(typeof(Int16)))
                return HanaDbType.SmallInt;
            else if (enumU.Equals(typeof(Int32)))
                return HanaDbType.Integer;
            else if (enumU.Equals(typeof(Int64)))
                return HanaDbType.BigInt;
            else
                return HanaDbType.Integer;
        }

        /// <summary>
        /// Chains two lookups, so the result follows the HANA type rather than the original type. A
        /// Guid value gives NVarChar and then DbType.String, and a DateTimeOffset gives the same.
        /// </summary>
        public static DbType GetDbTypeFromValue(Object val)
        {
            return MapToDbType(GetHanaDbTypeFromValue(val));
        }

		/// <summary>
		/// Supplies the default DotNetType for reading a column of the given type. A type without
		/// an entry throws InvalidOperationException.
		/// </summary>
		public static DotNetType MapToDotNetType(HanaDbType hanaDbType)
		{
            for (int i = 0; i < s_mapHanaDbTypeToDotNetType.Length; i++)
            {
                if (s_mapHanaDbTypeToDotNetType[i]._hanaDbType == hanaDbType)
                    return s_mapHanaDbTypeToDotNetType[i]._dotNetType;
            }

            Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
            HanaTrace.Exception(ex);
            throw ex;
		}

        /// <summary>
        /// Turns the DotNetType from MapToDotNetType into a System.Type. Chars maps to string
        /// rather than char[]. Any DotNetType without a case returns null, while a HANA type
        /// missing from the table throws inside MapToDotNetType before the switch is reached.
        /// </summary>
        public static Type GetDotNetType(HanaDbType hanaDbType)
        {
            DotNetType dotNetType = MapToDotNetType(hanaDbType);

            switch (dotNetType)
            {
                case DotNetType.Boolean:
                    return typeof(bool);
                case DotNetType.Byte:
                    return typeof(byte);
                case DotNetType.Bytes:
                    return typeof(byte[]);
                case DotNetType.Char:
                    return typeof(char);
                case DotNetType.Chars:
                    return typeof(string);
                case DotNetType.DateTime:
                    return typeof(System.DateTime);
                case DotNetType.DateTimeOffset:
                    return typeof(System.DateTimeOffset);
                case DotNetType.Decimal:
                    return typeof(Decimal);
                case DotNetType.Double:
                    return typeof(Double);
                case DotNetType.Single:    
                    return typeof(float);
                case DotNetType.Guid:
                    return typeof(System.Guid);
                case DotNetType.Int16:
                    return typeof(Int16);
                case DotNetType.Int32:
                    return typeof(Int32);
                case DotNetType.Int64:
                    return typeof(Int64);
                case DotNetType.String:
                    return typeof(string);
                case DotNetType.TimeSpan:
                    return typeof(TimeSpan);
                default:
                    return null;
            }
        }


        /// <summary>
        /// Returns the lowercase SQL name at the same index as the type in s_hanaDbTypes, for
        /// example "smalldecimal" for SmallDecimal, or null when the type is not listed.
        /// </summary>
        public static string GetHanaDataTypeName(HanaDbType HanaDbType)
        {
            for (int i = 0; i < s_hanaDbTypes.GetLength(0); i++)
            {
                if (s_hanaDbTypes[i] == HanaDbType) 
                    return s_hanaDbTypeNames[i];
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetHanaDbTypeFromValue but from a Type and without enum handling. An enum
        /// type or any unlisted type throws InvalidOperationException with the general
        /// invalid-operation message, and nothing is passed to HanaTrace.
        /// </summary>
        public static HanaDbType GetHanaDataTypeFromNetType(Type type)
        {
            for (int i = 0; i < s_mapDotNetTypeToHanaType.GetLength(0); i++)
            {
                if (type.Name.Equals(s_mapDotNetTypeToHanaType[i]._dotNetTypeName))
                    return s_mapDotNetTypeToHanaType[i]._hanaDbType;
            }
			throw new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_OPERATION));
        }

        /// <summary>
        /// Resolves the first usable name among several candidates. Each name has its spaces
        /// removed and is compared ignoring case, so ("", "Small Int") skips the empty first name
        /// and returns SmallInt. "st_geometry" is checked before spaces are stripped and maps to
        /// NClob. If no candidate matches, InvalidOperationException is thrown; a null element
        /// throws when Replace is called on it.
        /// </summary>
        public static HanaDbType GetHanaDbType(params String[] typeNames)
        {
            foreach (string typeName in typeNames)
            {
                if (string.Compare("st_geometry", typeName, StringComparison.OrdinalIgnoreCase) == 0)
                    return HanaDbType.NClob;
                string tName = typeName.Replace(" ", "");
                // A name that is empty or only spaces is skipped rather than compared.
                if (tName.Length <= 0)
                    continue;
                for (int i = 0; i < s_hanaDbTypeNames.GetLength(0); i++)
                {
                    if (string.Compare(s_hanaDbTypeNames[i].Replace(" ", ""), tName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return s_hanaDbTypes[i];
                    }
                }
            }
            throw new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
        }
        /// <summary>
        /// Returns the part of a DateTime finer than one second, in microseconds. Rebuilding the
        /// value from its whole-second fields and subtracting leaves ticks of 100 ns, and dividing
        /// by 10 drops the seventh fractional digit. So 12:00:00.1234567 leaves 1234567 ticks and
        /// gives 123456 microseconds.
        /// </summary>
        private unsafe static UInt32 CaculateMicrosecond(DateTime dt)
        {
            DateTime tmp = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            return (uint)((dt.Ticks - tmp.Ticks) / 10);
        }

        /// <summary>
        /// Same rule for a TimeSpan. The rebuilt span keeps days, hours, minutes and seconds, so
        /// only the sub-second remainder is converted.
        /// </summary>
        private unsafe static UInt32 CaculateMicrosecond(TimeSpan ts)
        {
            TimeSpan tmp = new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            return (uint)((ts.Ticks - tmp.Ticks) / 10);
        }
        /// <summary>
        /// Reverse of CaculateMicrosecond: adds microsecond * 10 ticks to a whole-second DateTime.
        /// So 123456 microseconds becomes 1234560 ticks, and the value ends in .123456.
        /// </summary>
        private unsafe static DateTime CaculateDateTime(DateTime dt, UInt32 microsecond)
        {
            long ticks = dt.Ticks + (microsecond * 10);
            return new DateTime(ticks);

        }
        /// <summary>
        /// Adds the microseconds to a whole-second TimeSpan in the same way.
        /// </summary>
        private unsafe static TimeSpan CaculateTimeSpan(TimeSpan ts, UInt32 microsecond)
        {
            long ticks = ts.Ticks + (microsecond * 10);
            return new TimeSpan(ticks);
        }

        /// <summary>
        /// DateTimeOffset variant. The rebuilt value keeps the same offset, so the subtraction
        /// removes only the sub-second ticks.
        /// </summary>
        private unsafe static UInt32 CaculateMicrosecond(DateTimeOffset dto)
        {
            DateTimeOffset tmp = new DateTimeOffset(dto.Year, dto.Month, dto.Day,
                dto.Hour, dto.Minute, dto.Second, dto.Offset);
            return (uint)((dto.Ticks - tmp.Ticks) / 10);
        }
        /// <summary>
        /// Parses server text into a DateTimeOffset. The last colon, the one inside the offset, is
        /// removed before ParseExact is applied against a fixed pattern with six fractional digits.
        /// Text in any other shape makes ParseExact throw FormatException, and text with no colon
        /// makes Remove throw ArgumentOutOfRangeException. The null provider uses the current
        /// culture's formatting data.
        /// </summary>
        private static DateTimeOffset GetDateTimeOffset(string dtoStr)
        {
            string format = "yyyy-MM-dd HH:mm:ss.ffffffzzzz";
            int index = dtoStr.LastIndexOf(':');//2014-11-26 14:07:31.928000-08:00
            string converted = dtoStr.Remove(index, 1);//2014-11-26 14:07:31.928000-0800
            DateTimeOffset res = DateTimeOffset.ParseExact(converted, format, null);
            return res;
        }
        /// <summary>
        /// Builds "yyyy-MM-dd HH:mm:ss.ffffff" text followed by a signed hh:mm offset, for a
        /// DateTimeOffset sent as a character type. The sign comes from the offset's hours, or from
        /// its minutes when the hours are zero. An offset of -00:30 has Hours 0 and Minutes -30,
        /// giving "-00" and then "30", so the suffix is "-00:30". An offset of +05:30 gives
        /// "+05:30".
        /// </summary>
        private static string GetDateTimeOffsetString(DateTimeOffset dto)
        {
            TimeSpan offset = dto.Offset;

            string offsetStr = string.Empty;
            if (offset.Hours > 0)
                offsetStr = "+" + GetDTOString(2, offset.Hours);
            else if(offset.Hours == 0)
                offsetStr = offset.Minutes >= 0 ? "+00" : "-00";
            else
                offsetStr = "-" + GetDTOString(2, -offset.Hours);
            
            
            // Minutes are printed as an absolute value because the sign is already in offsetStr.
            // The fraction is the six-digit microsecond count, so 0.928 seconds is written as
            // 928000 and 0.000928 seconds as 000928.
            return String.Format("{0}-{1}-{2} {3}:{4}:{5}.{6}{7}:{8}",
                GetDTOString(4, dto.Year), GetDTOString(2, dto.Month), GetDTOString(2, dto.Day),
                GetDTOString(2, dto.Hour), GetDTOString(2, dto.Minute), GetDTOString(2, dto.Second),
                GetDTOString(6, (int)CaculateMicrosecond(dto)), offsetStr, offset.Minutes > 0 ? GetDTOString(2, offset.Minutes) : 
                GetDTOString(2, -offset.Minutes));
        }
        /// <summary>
        /// Left-pads the decimal text of number with zeros to length characters, so (4, 987) gives
        /// "0987". A number with more characters than length gives the string constructor a
        /// negative count, and it throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetDTOString(int length, int number)
        {
            string str = number.ToString();
            return new string('0', length - str.Length) + str;
        }

        /// <summary>
        /// Records len as the item's data length and returns the item's buffer pointer. The buffer
        /// is replaced by a new unmanaged allocation of bufLen bytes only when the current one is
        /// smaller. A buffer that is already big enough is reused as it is, so callers write over
        /// the old contents.
        /// </summary>
        private unsafe static IntPtr CheckBufferLength(HanaParameter parm, Int32 len, Int32 bufLen)
        {
            parm.SetHanaDataItemLength(len);
            if (parm.GetHanaDataItemBufferLength() < bufLen)
            {
                parm.SetHanaDataItemValue(HanaUnmanagedMemory.Alloc(bufLen));
                parm.SetHanaDataItemBufferLength(bufLen);
            }
            return parm.GetHanaDataItemValue();
                
        }

        /// <summary>
        /// Writes parm.Value into the parameter's unmanaged HanaDataItem in the layout for
        /// parm.HanaDbType, then caches and returns the item. When the parameter reports a usable
        /// cached item, no conversion happens. Size and Offset affect only character and binary
        /// types, where they select a slice of the value. Convert.To* calls can throw for
        /// unconvertible or out-of-range values, and unsupported type combinations throw
        /// InvalidOperationException.
        /// </summary>
        public unsafe static HanaDataItem DotNetToHana(HanaParameter parm)
        {
            if (parm.UseCachedHanaDataItem())
                return parm.GetHanaDataItem();

            int len;
            int size = parm.Size;
            int offset = parm.Offset;

            Object paramVal = parm.Value; // size = 0 means no length specified
            HanaDbType dbType = parm.HanaDbType;
            // The item's data type is set from the parameter first. The HanaDecimal branch later
            // overrides it with VarChar.
            parm.SetHanaDataItemDataType((int)dbType);

            IntPtr buf;
            int bufLen = parm.GetHanaDataItemBufferLength();
            // Clears any existing buffer before it is reused, so bytes from an earlier, longer
            // value are not left after the new data.
            if (bufLen > 0)
                HanaUnmanagedMemory.ZeroMemory(parm.GetHanaDataItemValue(), bufLen);

            switch (dbType)
            {
                // Each fixed-size case converts the value to the exact CLR type, sizes the buffer
                // with Marshal.SizeOf and writes the value through a typed pointer.
                case HanaDbType.Integer:

                    Int32 ival;
                    if (paramVal is Int32)
                        ival = (Int32)paramVal;
                    else
                        ival = Convert.ToInt32(paramVal);

                    len = Marshal.SizeOf(typeof(Int32));
                    buf = CheckBufferLength(parm, len, len);
                    *(Int32*)buf = ival;
                    break;
                case HanaDbType.NVarChar:
                case HanaDbType.VarChar:
                case HanaDbType.AlphaNum:
                case HanaDbType.ShortText:
                case HanaDbType.Text:
                case HanaDbType.Clob:
                case HanaDbType.NClob:
                    {
						// A string is used as it is, and a DateTimeOffset is formatted as offset
						// text. Entity Framework spatial values become well-known text, and
						// anything else goes through Convert.ToString, which turns null into an
						// empty string that is then sent with length 0.
						String str;
						if (paramVal is string)
							str = (string)paramVal;
						else if (paramVal is DateTimeOffset)
							str = GetDateTimeOffsetString((DateTimeOffset)paramVal);
                        else
						{
                            // Spatial types are recognised by full type name and read through
                            // reflection, so no compile-time reference to those types is needed.
                            string fullType = paramVal == null ? null : paramVal.GetType().FullName;
                            if (fullType != null
                                 && (fullType.Equals("System.Data.Entity.Spatial.DbGeography")
                               || fullType.Equals("System.Data.Entity.Spatial.DbGeometry")))
                           {
                               Type dbgeoType = paramVal.GetType();
                               string wkt = dbgeoType.GetMethod("AsText").Invoke(paramVal, null) as string;
                               // For a point, a present Elevation or Measure is made explicit in
                               // the text. "POINT (1 2 3)" with only Elevation set becomes "POINT
                               // Z (1 2 3)"; Substring(5) drops the leading "POINT".
                               if (wkt.StartsWith("POINT", StringComparison.OrdinalIgnoreCase))
                               {
                                   object elevation = dbgeoType.GetProperty("Elevation").GetValue(paramVal, null);
                                   object measure = dbgeoType.GetProperty("Measure").GetValue(paramVal, null);

                                   if (elevation != null && measure != null)
                                       wkt = "POINT ZM" + wkt.Substring(5);
                                   else if (elevation != null)
                                       wkt = "POINT Z" + wkt.Substring(5);
                                   else if (measure != null)
                                       wkt = "POINT M" + wkt.Substring(5);
                               }

                               str = wkt;
                           }
                           else
							   str = Convert.ToString(paramVal);
						}

                        int startIndex, strLen;
                        // Slices in UTF-16 characters before encoding. With size 2 and offset 1,
                        // "héllo" gives "él", which is 3 UTF-8 bytes, and that byte count becomes
                        // the item length.
                        GetStartIndexAndLength(size, offset, str.Length, out startIndex, out strLen);

                        if (strLen > 0)
                        {
                            char[] charActual = new char[strLen];
                            str.CopyTo(startIndex, charActual, 0, strLen);
                            byte[] strBytes = Encoding.UTF8.GetBytes(charActual);

                            // Requests one byte more than the encoded text, so the buffer always
                            // has room for a byte after the data.
                            buf = CheckBufferLength(parm, strBytes.Length, strBytes.Length + 1);
                            Marshal.Copy(strBytes, 0, buf, strBytes.Length);
                        }
                        else
                            parm.SetHanaDataItemLength(0);
                    }
                    break;
                case HanaDbType.Decimal:
                case HanaDbType.SmallDecimal:
					if (paramVal is HanaDecimal)
					{
						// A HanaDecimal is sent as its text with type VarChar, so size and offset
						// slice its characters exactly as they slice a string value.
						parm.SetHanaDataItemDataType((int)HanaDbType.VarChar);
						string strVal = ((HanaDecimal)paramVal).ToString();

						int startIndex, strLen;
                        GetStartIndexAndLength(size, offset, strVal.Length, out startIndex, out strLen);

                        if (strLen > 0)
                        {
                            char[] charActual = new char[strLen];
                            strVal.CopyTo(startIndex, charActual, 0, strLen);
                            byte[] strBytes = Encoding.UTF8.GetBytes(charActual);

                            buf = CheckBufferLength(parm, strBytes.Length, strBytes.Length + 1);
                            Marshal.Copy(strBytes, 0, buf, strBytes.Length);
                        }
                        else
                        {
                            // An empty slice is sent with length 0. When the parameter has no
                            // buffer yet, its value pointer is set to IntPtr.Zero.
                            parm.SetHanaDataItemLength(0);
                            if (parm.GetHanaDataItemBufferLength() == 0)
                                parm.SetHanaDataItemValue(IntPtr.Zero);
                        }
					}
					else
					{
						Decimal decVal;
						if (paramVal is decimal)
							decVal = (decimal)paramVal;
						else
							decVal = Convert.ToDecimal(paramVal);

						// Any other value becomes a System.Decimal and is copied field by field
						// into the HanaInternalDecimal layout.
						len = Marshal.SizeOf(typeof(HanaInternalDecimal));
						buf = CheckBufferLength(parm, len, len);
						// Decimal.GetBits returns the 96-bit integer as three ints plus a flags
						// int. For -1.25 these are 125, 0, 0 and 0x80020000.
						int[] bits = Decimal.GetBits(decVal);

						HanaInternalDecimal* hd = (HanaInternalDecimal*)buf;

						hd->Lo = (uint)bits[0];
						hd->Mid = (uint)bits[1];
						hd->Hi = (uint)bits[2];

						// Scale sits in bits 16 to 23 of the flags and the sign in bit 31, so the
						// -1.25 flags give Scale 2 and Sign 1.
						hd->Scale = (byte)((bits[3] & 0x00FF0000) >> 16);
						hd->Sign = (byte)((bits[3] & 0xF0000000) >> 31);
					}
					break;
                case HanaDbType.SecondDate:
				case HanaDbType.TimeStamp:

                    // SecondDate and TimeStamp share the HanaDateTime layout. A DateTimeOffset is
                    // converted to its UTC DateTime first, so 10:00 at -08:00 is stored as 18:00.
                    // A plain DateTime is stored with its fields as they are, whatever its Kind.
                    DateTime tsVal;
                    if (paramVal is DateTime)
                        tsVal = (DateTime)paramVal;
                    else if (paramVal is DateTimeOffset)
                    {
                        DateTimeOffset dtoVal = (DateTimeOffset)paramVal;
                        tsVal = dtoVal.UtcDateTime;
                    }
                    else
                        tsVal = Convert.ToDateTime(paramVal);

                    len = Marshal.SizeOf(typeof(HanaDateTime));
                    buf = CheckBufferLength(parm, len, len);
                    HanaDateTime* dp = (HanaDateTime*)buf;
                    dp->Year = (short)tsVal.Year;
                    dp->Month = (ushort)tsVal.Month;
                    dp->Day = (ushort)tsVal.Day;
                    dp->Hour = (ushort)tsVal.Hour;
                    dp->Minute = (ushort)tsVal.Minute;
                    dp->Second = (ushort)tsVal.Second;
                    // Sub-second precision is kept to whole microseconds.
                    dp->Microsecond = CaculateMicrosecond(tsVal);
                    break;
                case HanaDbType.Date:
                    // Date stores only year, month and day. A DateTimeOffset is moved to UTC
                    // first, which can change the day near midnight.
                    DateTime cal;

                    if (paramVal is DateTime)
                        cal = (DateTime)paramVal;
                    else if (paramVal is DateTimeOffset)
                    {
                        DateTimeOffset dto = (DateTimeOffset)paramVal;
                        cal = dto.UtcDateTime;
                    }
                    else
                        cal = Convert.ToDateTime(paramVal);

                    len = Marshal.SizeOf(typeof(HanaDate));
                    buf = CheckBufferLength(parm, len, len);
                    HanaDate* date = (HanaDate*)buf;
                    date->Year = (short)cal.Year;
                    date->Month = (ushort)cal.Month;
                    date->Day = (ushort)cal.Day;
                    break;
                case HanaDbType.Time:
                    len = Marshal.SizeOf(typeof(HanaTime));
                    buf = CheckBufferLength(parm, len, len);
                    HanaTime* time = (HanaTime*)buf;

                    // A TimeSpan supplies its Hours, Minutes and Seconds components, so any Days
                    // part is not stored. Other values are converted to DateTime and give their
                    // time of day, with a DateTimeOffset moved to UTC first.
                    if (paramVal is TimeSpan)
                    {
                        TimeSpan timeSpan;
                        timeSpan = (TimeSpan)paramVal;
                        time->Hour = (ushort)timeSpan.Hours;
                        time->Minute = (ushort)timeSpan.Minutes;
                        time->Second = (ushort)timeSpan.Seconds;
                        time->Microsecond = CaculateMicrosecond(timeSpan);
                    }
                    else
                    {
                        DateTime dateTime;

                        if (paramVal is DateTime)
                            dateTime = (DateTime)paramVal;
                        else if (paramVal is DateTimeOffset)
                            dateTime = ((DateTimeOffset)paramVal).UtcDateTime;
                        else
                            dateTime = Convert.ToDateTime(paramVal);

                        time->Hour = (ushort)dateTime.Hour;
                        time->Minute = (ushort)dateTime.Minute;
                        time->Second = (ushort)dateTime.Second;
                        time->Microsecond = CaculateMicrosecond(dateTime);
                    }
                    break;

                case HanaDbType.Double:
                    Double dval;
                    if (paramVal is Double)
                        dval = (Double)paramVal;
                    else
                        dval = Convert.ToDouble(paramVal);

                    len = Marshal.SizeOf(typeof(Double));
                    buf = CheckBufferLength(parm, len, len);
                    *(Double*)buf = dval;
                    break;

                case HanaDbType.Real:
                    float fval;
                    if (paramVal is Single)
                        fval = (Single)paramVal;
                    else
                        fval = Convert.ToSingle(paramVal);

                    len = Marshal.SizeOf(typeof(float));
                    buf = CheckBufferLength(parm, len, len);
                    *(float*)buf = fval;
                    break;

                case HanaDbType.Boolean:
                    bool bval;
                    if (paramVal is bool)
                        bval = (bool)paramVal;
                    else
                        bval = Convert.ToBoolean(paramVal);

                    len = Marshal.SizeOf(typeof(bool));
                    buf = CheckBufferLength(parm, len, len);
                    *(bool*)buf = bval;
                    break;

                // Convert.ToByte throws OverflowException for values outside 0 to 255, so larger
                // integers need SmallInt or wider.
                case HanaDbType.TinyInt:
                    byte b;
                    if (paramVal is byte)
                        b = (byte)paramVal;
                    else
                        b = Convert.ToByte(paramVal);

                    len = Marshal.SizeOf(typeof(byte));
                    buf = CheckBufferLength(parm, len, len);
                    *(byte*)buf = b;
                    break;

                case HanaDbType.SmallInt:
                    Int16 sval;
                    if (paramVal is Int16)
                        sval = (Int16)paramVal;
                    else
                        sval = Convert.ToInt16(paramVal);

                    len = Marshal.SizeOf(typeof(Int16));
                    buf = CheckBufferLength(parm, len, len);
                    *(Int16*)buf = sval;
                    break;

                case HanaDbType.BigInt:
                    long lval;
                    if (paramVal is Int64)
                        lval = (Int64)paramVal;
                    else
                        lval = Convert.ToInt64(paramVal);

                    len = Marshal.SizeOf(typeof(Int64));
                    buf = CheckBufferLength(parm, len, len);
                    *(Int64*)buf = lval;
                    break;

                case HanaDbType.VarBinary:
                case HanaDbType.Blob:
                case HanaDbType.RealVector:
                    // For RealVector, a float[] is packed as a 4-byte element count followed by 4
                    // bytes per element in BitConverter's byte order, and is then handled as
                    // binary. For example, {1.5f, 2.0f} gives 12 bytes with the count 2 first. A
                    // RealVector value that is already a byte[] is sent unchanged.
                    if (parm.HanaDbType == HanaDbType.RealVector)
                    {
                        if (parm.Value is float[])
                        {
                            float[] floats = parm.Value as float[];
                            byte[] data = new byte[floats.Length * 4 + 4];
                            byte[] np = BitConverter.GetBytes(floats.Length);
                            np.CopyTo(data, 0);
                            for(int i = 0; i < floats.Length; i++)
                            {
                                np = BitConverter.GetBytes(floats[i]);
                                np.CopyTo(data, (i+1)*4);
                            }
                            paramVal = data;
                        }
                    }

                    // Binary data is sliced in bytes by size and offset and copied with no extra
                    // trailing byte. Any value that is not a byte[] throws
                    // InvalidOperationException.
                    if (paramVal is byte[])
                    {
                        byte[] b2 = ((byte[])paramVal);

                        int startIndex, strLen;
                        GetStartIndexAndLength(size, offset, b2.Length, out startIndex, out strLen);


                        if (strLen > 0)
                        {
                            buf = CheckBufferLength(parm, strLen, strLen);
                            Marshal.Copy(b2, startIndex, buf, strLen);
                        }
                        else
                        {
                            parm.SetHanaDataItemLength(0);
                            if (parm.GetHanaDataItemBufferLength() == 0)
                                parm.SetHanaDataItemValue(IntPtr.Zero);
                        }

                    }
                    else
                    {
                        Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
                        HanaTrace.Exception(ex);
                        throw ex;
                    }
                    break;
                default:
                    {
                        Exception ex = new InvalidOperationException(HanaRes.GetString(HanaRes.ERR_INVALID_HANADBTYPE));
                        HanaTrace.Exception(ex);
                        throw ex;
                    }

            }

            // Caching lets a later call return early when UseCachedHanaDataItem reports the cached
            // item usable.
            parm.CacheHanaDataItem();
            return parm.GetHanaDataItem();
        }

        /// <summary>
        /// Reads a HanaDataItem as the requested DotNetType. Each case accepts only particular HANA
        /// data types and otherwise breaks out to an InvalidCastException, so asking for Int32 from
        /// a BigInt column throws instead of narrowing. A null item, with IsNull equal to 1,
        /// returns DBNull.Value before any type check.
        /// </summary>
        public unsafe static Object HanaToDotNet(HanaDataItem valIn, DotNetType dotNetType)
        {
            if (valIn.IsNull == 1)
                return DBNull.Value;

            switch (dotNetType)
            {
                case DotNetType.Int32:
                    if (valIn.HanaDataType == (int)HanaDbType.Integer)
                        return *(Int32*)valIn.Value;
                    break;
                case DotNetType.String:
                    // Character types are decoded from UTF-8 by HanaUtility.
                    if (IsString(valIn.HanaDataType))
                    {
                        return HanaUtility.GetStringFromUtf8(valIn);
                    }
                    break;
                case DotNetType.Decimal:
                    // Decimal columns are rebuilt from the HanaInternalDecimal fields, the reverse
                    // of the write in DotNetToHana, and returned as HanaDecimal. NVarChar and
                    // VarChar text is parsed by the HanaDecimal string constructor.
                    if (IsDecimal(valIn.HanaDataType))
                    {
                        HanaInternalDecimal* hd = (HanaInternalDecimal*)valIn.Value;
                        bool s = ((hd->Sign == 1) ? true : false);
                        Decimal dec = new Decimal((int)hd->Lo, (int)hd->Mid, (int)hd->Hi, s, (byte)hd->Scale);
                        return new HanaDecimal(dec);
                    }
                    else if (valIn.HanaDataType == (int)HanaDbType.NVarChar ||
                             valIn.HanaDataType == (int)HanaDbType.VarChar)
                    {
                       string val = HanaUtility.GetStringFromUtf8(valIn);
                       return new HanaDecimal(val);
                    }
                    break;
                case DotNetType.DateTime:
                    if (valIn.HanaDataType == (int)HanaDbType.Date)
                    {
                        HanaDate* dp = (HanaDate*)valIn.Value;
                        return new DateTime(dp->Year, dp->Month, dp->Day);
                    }
                    else if (valIn.HanaDataType == (int)HanaDbType.Time)
                    {
                        // A Time value read as DateTime is placed on the current local date, so
                        // the same column gives different dates on different days.
                        HanaTime* tv = (HanaTime*)valIn.Value;
                        DateTime now = DateTime.Now;
                        DateTime retVal = CaculateDateTime(new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, tv->Hour, tv->Minute, tv->Second),
                                                        tv->Microsecond);
                        return retVal;
                    }
                    else if (IsTimeStamp(valIn.HanaDataType))
                    {
                        // SecondDate and TimeStamp rebuild the whole-second DateTime and add the
                        // microseconds. The result's Kind is Unspecified.
                        HanaDateTime* dp = (HanaDateTime*)valIn.Value;
                        DateTime retVal = CaculateDateTime(new DateTime(dp->Year, dp->Month, dp->Day, dp->Hour, dp->Minute, dp->Second),
                                                         dp->Microsecond);
                        return retVal;
                    }
                    break;
                case DotNetType.DateTimeOffset:
                    if (IsString(valIn.HanaDataType))
                    {
                        // Here the buffer is read as zero-terminated UTF-16 text, not through the
                        // UTF-8 decoder, and parsed with GetDateTimeOffset.
                        string dtoString = new string((char*)valIn.Value);
                        return GetDateTimeOffset(dtoString);
                    }
                    break;
                case DotNetType.Double:
                    if (valIn.HanaDataType == (int)HanaDbType.Double)
                        return *(Double*)valIn.Value;
                    break;
                case DotNetType.Single:
                    if (valIn.HanaDataType == (int)HanaDbType.Real)
                        return *(float*)valIn.Value;
                    break;
                case DotNetType.TimeSpan:
                    if (valIn.HanaDataType == (int)HanaDbType.Time)
                    {
                        HanaTime* tv = (HanaTime*)valIn.Value;
                        // Only hours, minutes, seconds and microseconds are used, so a TimeStamp
                        // read as a TimeSpan gives its time of day and drops the date.
                        TimeSpan retVal = CaculateTimeSpan(new TimeSpan(0, tv->Hour, tv->Minute, tv->Second), tv->Microsecond);
                        return retVal;
                    }
                    else if (IsTimeStamp(valIn.HanaDataType))
                    {
                        HanaDateTime* dp = (HanaDateTime*)valIn.Value;
                        TimeSpan retVal = CaculateTimeSpan(new TimeSpan(0, dp->Hour, dp->Minute, dp->Second), dp->Microsecond);
                        return retVal;
                    }
                    break;
                case DotNetType.Boolean:
                    if (valIn.HanaDataType == (int)HanaDbType.Boolean)
                        return (*(sbyte*)valIn.Value != 0);
                    break;
                case DotNetType.Byte:
                    if (valIn.HanaDataType == (int)HanaDbType.TinyInt)
                        return *(byte*)valIn.Value;
                    break;
                case DotNetType.Int16:
                    if (valIn.HanaDataType == (int)HanaDbType.SmallInt)
                        return *(Int16*)valIn.Value;
                    break;
                case DotNetType.Int64:
                    if (valIn.HanaDataType == (int)HanaDbType.BigInt)
                        return *(Int64*)valIn.Value;
                    break;
                case DotNetType.Bytes:
                    if (IsBinary(valIn.HanaDataType))
                    {
                        // Copies exactly Length bytes. A zero Length returns an empty array
                        // without reading the pointer.
                        byte[] bb2 = new byte[valIn.Length];
                        if (valIn.Length > 0)
                        {
                            Marshal.Copy(valIn.Value, bb2, 0, valIn.Length);
                        }
                        return bb2;
                    }
                    break;
                case DotNetType.Char:
                    if (IsString(valIn.HanaDataType) && valIn.Length > 0)
                    {
                        // Returns the first UTF-16 code unit in the buffer, and only when Length
                        // is above zero.
                        char c = (char)*(ushort*)valIn.Value;
                        return c;
                    }
                    break;
                case DotNetType.Chars:
                    if (IsString(valIn.HanaDataType))
                    {
                        // Chars, like Guid below, reads the buffer as zero-terminated UTF-16 text.
                        string temp = new string((char*)valIn.Value);
                        return temp.ToCharArray();
                    }
                    break;
                case DotNetType.Guid:
                    if (IsString(valIn.HanaDataType))
                    {
                        // The Guid constructor throws FormatException for text that is not a GUID.
                        string temp = new string((char*)valIn.Value);
                        return new Guid(temp);
                    }
                    break;
                default:
                    break;
            }

            Exception ex = new InvalidCastException(HanaRes.GetString(HanaRes.ERR_INVALID_CAST));
            HanaTrace.Exception(ex);
            throw ex;
        }

        /// <summary>
        /// Adds size and offset handling for String, Chars and Bytes and hands every other
        /// DotNetType to the two-argument overload. Slicing happens only when offset is positive,
        /// or when size is positive and smaller than the length. Otherwise the full value is
        /// returned.
        /// </summary>
        public unsafe static Object HanaToDotNet(HanaDataItem valIn, DotNetType dotNetType, Int32 size, Int32 offset)
        {
            int startIndex = 0;
            int strLen = 0;

            if (valIn.IsNull == 1)
                return DBNull.Value;

            if (dotNetType == DotNetType.String)
            {
                return HanaToString(valIn, dotNetType, size, offset);
            }
            else if (dotNetType == DotNetType.Chars)
            {
                string s = HanaToString(valIn, dotNetType, size, offset);
                if (s != null)
                {
                    return s.ToCharArray();
                }
                else
                    return null;
            }
            else if (dotNetType == DotNetType.Bytes)
            {
                // A non-binary item leaves this branch and reaches the InvalidCastException below.
                if (IsBinary(valIn.HanaDataType))
                {
                    byte[] actual = new byte[valIn.Length];
                    if (valIn.Length == 0)
                        return actual;

                    Marshal.Copy(valIn.Value, actual, 0, valIn.Length);
                    // Example: a 10-byte value with size 4 and offset 3 returns bytes 3 to 6. An
                    // offset of 10 or more returns an empty array.
                    if (offset > 0 || (size > 0 && size < valIn.Length))
                    {
                        GetStartIndexAndLength(size, offset, valIn.Length, out startIndex, out strLen);
                        byte[] data = new byte[strLen];
                        System.Array.Copy(actual, startIndex, data, 0, strLen);
                        return data;
                    }
                    else
                        return actual;
                }
            }
            else
            {
                // Numbers, dates, decimals and other fixed-size values ignore size and offset.
                return HanaToDotNet(valIn, dotNetType);
            }

            Exception ex = new InvalidCastException(HanaRes.GetString(HanaRes.ERR_INVALID_CAST));
            HanaTrace.Exception(ex);
            throw ex;
        }

        /// <summary>
        /// Slices the UTF-8-decoded string in characters, matching the character positions used
        /// when the value was written. Any non-character type throws InvalidCastException, and a
        /// null decoded string returns null.
        /// </summary>
        private unsafe static string HanaToString(HanaDataItem valIn, DotNetType dotNetType, Int32 size, Int32 offset)
        {
            int startIndex = 0;
            int strLen = 0;

            if (IsString(valIn.HanaDataType))
            {
                string actual = HanaUtility.GetStringFromUtf8(valIn);
                if (actual == null)
                    return null;

                // Example: "abcdef" with size 3 and offset 2 returns "cde". Size 0 with offset 0
                // returns the whole string.
                if (offset > 0 || (size > 0 && size < actual.Length))
                {
                    GetStartIndexAndLength(size, offset, actual.Length, out startIndex, out strLen);
                    return actual.Substring(startIndex, strLen);
                }
                else
                    return actual;
            }
            else
            {
                Exception ex = new InvalidCastException(HanaRes.GetString(HanaRes.ERR_INVALID_CAST));
                HanaTrace.Exception(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Computes the slice used by both the write and read paths. An offset of zero or less
        /// starts at 0, a size of zero or less runs to the end, and a slice past the end is
        /// clipped. With arrayLength 10: size 0 and offset 3 give start 3 and length 7; size 5 and
        /// offset 8 give length 2; offset 10 gives length 0. An empty array always gives length 0.
        /// </summary>
        private static void GetStartIndexAndLength(int size, int offset, int arrayLength, out int startIndex, out int length)
        {
            startIndex = offset <= 0 ? 0 : offset;

            if (startIndex > arrayLength - 1)
            {
                length = 0;
                return;
            }

            if (size <= 0)  // take from offset to end
                length = arrayLength - startIndex;
            else
                length = (startIndex + size <= arrayLength) ? size : arrayLength - startIndex;
        }

        /// <summary>
        /// Character types, which DotNetToHana encodes as UTF-8 and HanaToDotNet decodes as
        /// strings.
        /// </summary>
        public static bool IsString(int hanaType)
        {
            if (hanaType == (int)HanaDbType.AlphaNum || hanaType == (int)HanaDbType.NVarChar
                || hanaType == (int)HanaDbType.VarChar || hanaType == (int)HanaDbType.Clob
                || hanaType == (int)HanaDbType.NClob
                || hanaType == (int)HanaDbType.ShortText || hanaType == (int)HanaDbType.Text)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The string overloads resolve the name through GetHanaDbType first, so an unknown name
        /// throws InvalidOperationException instead of returning false.
        /// </summary>
        public static bool IsString(string dataType)
        {
            return IsString((int)GetHanaDbType(dataType));
        }

        public static bool IsDecimal(int hanaType)
        {
            if (hanaType == (int)HanaDbType.Decimal || hanaType == (int)HanaDbType.SmallDecimal)
                return true;
            else
                return false;
        }

        public static bool IsDecimal(string dataType)
        {
            return IsDecimal((int)GetHanaDbType(dataType));
        }

        /// <summary>
        /// Exact and floating-point numeric types; Boolean is not counted.
        /// </summary>
        public static bool IsNumber(int hanaType)
        {
            if (hanaType == (int)HanaDbType.Decimal || hanaType == (int)HanaDbType.SmallDecimal 
                || hanaType == (int)HanaDbType.BigInt || hanaType == (int)HanaDbType.Integer 
                || hanaType == (int)HanaDbType.SmallInt || hanaType == (int)HanaDbType.TinyInt 
                || hanaType == (int)HanaDbType.Double || hanaType == (int)HanaDbType.Real)
                return true;
            else
                return false;
        }

        public static bool IsNumber(string dataType)
        {
            return IsNumber((int)GetHanaDbType(dataType));
        }

        /// <summary>
        /// The two types stored in the HanaDateTime layout.
        /// </summary>
        public static bool IsTimeStamp(int hanaType)
        {
            if (hanaType == (int)HanaDbType.TimeStamp || hanaType == (int)HanaDbType.SecondDate)
                return true;
            return false;
        }

        public static bool IsTimeStamp(string dataType)
        {
            return IsTimeStamp((int)GetHanaDbType(dataType));
        }

        /// <summary>
        /// Compares the lowercased name exactly, without removing spaces and without going through
        /// GetHanaDbType, so an unknown name returns false instead of throwing.
        /// </summary>
        public static bool IsDateOrTime(string dataType)
        {
            dataType = dataType.ToLower();
            if (dataType.Equals("date") || dataType.Equals("time")
                || dataType.Equals("seconddate") || dataType.Equals("timestamp"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// RealVector counts as binary because its values are exchanged as packed bytes.
        /// </summary>
        public static bool IsBinary(int hanaType)
        {
            if (hanaType == (int)HanaDbType.Blob || hanaType == (int)HanaDbType.VarBinary || hanaType == (int)HanaDbType.RealVector)
                return true;
            return false;
        }

        public static bool IsBinary(string dataType)
        {
            return IsBinary((int)GetHanaDbType(dataType));
        }

        /// <summary>
        /// Long types are Blob, Clob, NClob and Text; NVarChar, VarBinary and ShortText are not.
        /// </summary>
        public static bool IsLong(int hanaType)
        {
            if (hanaType == (int)HanaDbType.Blob || hanaType == (int)HanaDbType.Clob || hanaType == (int)HanaDbType.NClob || hanaType == (int)HanaDbType.Text)
                return true;
            return false;
        }

        public static bool IsLong(HanaDbType hanaType)
        {
            return IsLong((int)hanaType);
        }

        public static bool IsLong(string dataType)
        {
            return IsLong((int)GetHanaDbType(dataType));
        }

        /// <summary>
        /// Reverses bytes 0 to 3 in place and swaps bytes 4 and 5 and bytes 6 and 7. This converts
        /// the first three GUID fields between little-endian and big-endian order. The array must
        /// hold at least 8 bytes, or indexing throws IndexOutOfRangeException.
        /// </summary>
        private static void UuidSwapBytes(byte[] bytes)
        {
            byte b;
            b = bytes[0]; bytes[0] = bytes[3]; bytes[3] = b;
            b = bytes[1]; bytes[1] = bytes[2]; bytes[2] = b;
            b = bytes[4]; bytes[4] = bytes[5]; bytes[5] = b;
            b = bytes[6]; bytes[6] = bytes[7]; bytes[7] = b;
        }
	}
}
