namespace Sap.Data.Hana {
	/// <summary>
	/// Type codes of the values the native driver hands back in HanaDataItem.HanaDataType. The SQL
	/// types share their numbers with HanaDbType, as the name overloads of HanaDataConvert.IsString
	/// and the like rely on; the C types take the number of the SQL type they hold.
	/// </summary>
	internal enum HANA_C_TYPE {
		HANAT_ALPHANUM = 1,
		HANAT_INT64 = 2,
		HANAT_BLOB = 3,
		HANAT_BOOLEAN = 4,
		HANAT_CLOB = 5,
		HANAT_DATE = 6,
		HANAT_DECIMAL = 7,
		HANAT_DOUBLE = 8,
		HANAT_INT32 = 9,
		HANAT_NCLOB = 10,
		HANAT_NVARCHAR = 11,
		HANAT_FLOAT = 12,
		HANAT_REALVECTOR = 13,
		HANAT_SECONDDATE = 14,
		HANAT_SHORTTEXT = 15,
		HANAT_SMALLDECIMAL = 16,
		HANAT_INT16 = 17,
		HANAT_TIME = 19,
		HANAT_TIMESTAMP = 20,
		HANAT_TINYINT = 21,
		HANAT_VARBINARY = 22,
		HANAT_BINARY = 25,
		HANAT_STRING = 26,
		HANAT_STRING_UTF8 = 27
	};
}
