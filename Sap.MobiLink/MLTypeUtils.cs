using System;
using System.Data;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Sap.MobiLink
{
    public class MLTypeUtils
    {
        public static System.Type _uint16_type;
        public static System.Type _uint32_type;
        public static System.Type _uint64_type;
        public static System.Type _int16_type;
        public static System.Type _int32_type;
        public static System.Type _int64_type;
        public static System.Type _decimal_type;
        public static System.Type _float_type;
        public static System.Type _double_type;
        public static System.Type _datetime_type;
        public static System.Type _string_type;
        public static System.Type _byte_array_type;
        public static System.Type _s_byte_type;
        public static System.Type _bool_type;
        public static System.Type _guid_type;
        public static System.Type _datetime_zone_type;

        public enum RP_TYPE
        {
            DOMAIN_ANY,             //   0
            DOMAIN_S_SHORT,         //    1
            DOMAIN_S_LONG,          //    2
            DOMAIN_NUMERIC,         //     3
            DOMAIN_REAL,            //    4
            DOMAIN_DOUBLE,          //    5
            DOMAIN_DATE,            //   6
            DOMAIN_STRING,          //    7
            DOMAIN_FIXCHAR,         //    8
            DOMAIN_VARCHAR,         //    9
            DOMAIN_LONGVARCHAR,     //    10
            DOMAIN_BINARY,          //    11
            DOMAIN_LONGBINARY,      //    12
            DOMAIN_TIMESTAMP,       //    13
            DOMAIN_TIME,            //    14
            DOMAIN_BASE100,         //    15
            DOMAIN_ST_GEOMETRY,     //    16
            DOMAIN_TIMESTAMP_STRUCT,//  17
            DOMAIN_VARIABLE,        //   18
            DOMAIN_TINY,            //    19
            DOMAIN_S_BIG,           //    20
            DOMAIN_LONG,            //    21
            DOMAIN_SHORT,           //    22
            DOMAIN_BIG,             //    23
            DOMAIN_BIT,             //    24
            DOMAIN_JAVA,            //    25
            DOMAIN_TIMESTAMP_ZONE,  //    26  timestamp + time zone
            DOMAIN_DECIMAL,         //     27
            DOMAIN_VARBINARY,       //     28
            DOMAIN_UUID,            //     29
            DOMAIN_VARBITSTRING,    //     30
            DOMAIN_LONGBITSTRING,   //     31
            DOMAIN_XML,             //     32
            DOMAIN_NSTRING,         //     33
            DOMAIN_NFIXCHAR,        //     34
            DOMAIN_NVARCHAR,        //     35
            DOMAIN_LONGNVARCHAR,    //     36
            DOMAIN_RECORD_ID,       //     37
            DOMAIN_BOOKMARK,        //     38

            PAST_LAST_DOMAIN        //     39
        };

        static public System.Type TypeForRPTYPE( RP_TYPE rp_type )
        {
            switch( rp_type )
            {
                case RP_TYPE.DOMAIN_ANY:
                    return null;

                case RP_TYPE.DOMAIN_S_SHORT:
                    return MLTypeUtils._int16_type;

                case RP_TYPE.DOMAIN_S_LONG:
                    return MLTypeUtils._int32_type;

                case RP_TYPE.DOMAIN_NUMERIC:
                case RP_TYPE.DOMAIN_DECIMAL:
                    return MLTypeUtils._decimal_type;

                case RP_TYPE.DOMAIN_REAL:
                    return MLTypeUtils._float_type;

                case RP_TYPE.DOMAIN_DOUBLE:
                    return MLTypeUtils._double_type;

                case RP_TYPE.DOMAIN_DATE:
                case RP_TYPE.DOMAIN_TIMESTAMP:
                case RP_TYPE.DOMAIN_TIME:
                case RP_TYPE.DOMAIN_TIMESTAMP_STRUCT:
                    return MLTypeUtils._datetime_type;

                case RP_TYPE.DOMAIN_STRING:
                case RP_TYPE.DOMAIN_FIXCHAR:
                case RP_TYPE.DOMAIN_VARCHAR:
                case RP_TYPE.DOMAIN_LONGVARCHAR:
                case RP_TYPE.DOMAIN_VARBITSTRING:
                case RP_TYPE.DOMAIN_LONGBITSTRING:
                case RP_TYPE.DOMAIN_XML:
                case RP_TYPE.DOMAIN_NSTRING:
                case RP_TYPE.DOMAIN_NFIXCHAR:
                case RP_TYPE.DOMAIN_NVARCHAR:
                case RP_TYPE.DOMAIN_LONGNVARCHAR:
                    return MLTypeUtils._string_type;

                case RP_TYPE.DOMAIN_BINARY:
                case RP_TYPE.DOMAIN_LONGBINARY:
                case RP_TYPE.DOMAIN_ST_GEOMETRY:
                case RP_TYPE.DOMAIN_JAVA:
                case RP_TYPE.DOMAIN_VARBINARY:
                    return MLTypeUtils._byte_array_type;

                case RP_TYPE.DOMAIN_TINY:
                    return typeof( System.Byte );

                case RP_TYPE.DOMAIN_S_BIG:
                    return MLTypeUtils._int64_type;

                case RP_TYPE.DOMAIN_LONG:
                    return MLTypeUtils._uint32_type;

                case RP_TYPE.DOMAIN_SHORT:
                    return MLTypeUtils._uint16_type;

                case RP_TYPE.DOMAIN_BIG:
                    return MLTypeUtils._uint64_type;

                case RP_TYPE.DOMAIN_BIT:
                    return MLTypeUtils._bool_type;

                case RP_TYPE.DOMAIN_UUID:
                    return MLTypeUtils._guid_type;

                case RP_TYPE.DOMAIN_TIMESTAMP_ZONE:
                    return MLTypeUtils._datetime_zone_type;

                default:
                    return null;
            }
        }

        static public System.Data.DbType DbTypeForRPTYPE( RP_TYPE rp_type )
        {
            switch( rp_type )
            {
                case RP_TYPE.DOMAIN_TIMESTAMP_ZONE:
                case RP_TYPE.DOMAIN_ANY:
                case RP_TYPE.DOMAIN_BASE100:
                case RP_TYPE.DOMAIN_ST_GEOMETRY:
                case RP_TYPE.DOMAIN_VARIABLE:
                    return System.Data.DbType.Object;

                case RP_TYPE.DOMAIN_S_SHORT:
                    return System.Data.DbType.Int16;

                case RP_TYPE.DOMAIN_S_LONG:
                    return System.Data.DbType.Int32;

                case RP_TYPE.DOMAIN_NUMERIC:
                case RP_TYPE.DOMAIN_DECIMAL:
                    return System.Data.DbType.Decimal;

                case RP_TYPE.DOMAIN_REAL:
                    return System.Data.DbType.Single;

                case RP_TYPE.DOMAIN_DOUBLE:
                    return System.Data.DbType.Double;

                case RP_TYPE.DOMAIN_DATE:
                    return System.Data.DbType.Date;

                case RP_TYPE.DOMAIN_TIME:
                    return System.Data.DbType.Time;

                case RP_TYPE.DOMAIN_TIMESTAMP:
                case RP_TYPE.DOMAIN_TIMESTAMP_STRUCT:
                    return System.Data.DbType.DateTime;

                case RP_TYPE.DOMAIN_STRING:
                case RP_TYPE.DOMAIN_FIXCHAR:
                case RP_TYPE.DOMAIN_VARCHAR:
                case RP_TYPE.DOMAIN_LONGVARCHAR:
                case RP_TYPE.DOMAIN_VARBITSTRING:
                case RP_TYPE.DOMAIN_LONGBITSTRING:
                case RP_TYPE.DOMAIN_XML:
                case RP_TYPE.DOMAIN_NSTRING:
                case RP_TYPE.DOMAIN_NFIXCHAR:
                case RP_TYPE.DOMAIN_NVARCHAR:
                case RP_TYPE.DOMAIN_LONGNVARCHAR:
                    return System.Data.DbType.String;

                case RP_TYPE.DOMAIN_BINARY:
                case RP_TYPE.DOMAIN_LONGBINARY:
                case RP_TYPE.DOMAIN_JAVA:
                case RP_TYPE.DOMAIN_VARBINARY:
                    return System.Data.DbType.Binary;

                case RP_TYPE.DOMAIN_TINY:
                    return System.Data.DbType.Byte;

                case RP_TYPE.DOMAIN_S_BIG:
                    return System.Data.DbType.Int64;

                case RP_TYPE.DOMAIN_LONG:
                    return System.Data.DbType.UInt32;

                case RP_TYPE.DOMAIN_SHORT:
                    return System.Data.DbType.UInt16;

                case RP_TYPE.DOMAIN_BIG:
                    return System.Data.DbType.UInt64;

                case RP_TYPE.DOMAIN_BIT:
                    return System.Data.DbType.Boolean;

                case RP_TYPE.DOMAIN_UUID:
                    return System.Data.DbType.Guid;

                default:
                    throw new SystemException("unknown rp type " + rp_type);
            }
        }

        // native functions exported by mldnet17.dll

        [DllImport("mldnet17.dll")]
        public static extern void native_SetColNull(int table_index,
            IntPtr native_table_data,
            int column_index );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColIsNull(int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref bool is_null );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSDouble( int table_index,
            IntPtr native_table_data,
            int column_index,
            ref double value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSDouble( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref double value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSBigint( int table_index,
            IntPtr native_table_data,
            int column_index,
#if DOTNET3
            [MarshalAs( UnmanagedType.I8 )]
#endif
            long value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSBigint( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref long value );
		
        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSBinary( int table_index,
            IntPtr native_table_data,
            int column_index,
            [MarshalAs( UnmanagedType.LPArray )]
            byte[] value,
            int size );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSBinaryLen( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int bin_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSBinaryValue( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            [MarshalAs( UnmanagedType.LPArray )]
            byte[] bin_value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSChar( int table_index,
            IntPtr native_table_data,
            int column_index,
            [MarshalAs( UnmanagedType.LPStr )]
            string value,
            int size );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSCharLen( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int str_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSCharValue( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            [MarshalAs( UnmanagedType.LPStr )]
            StringBuilder char_buff );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSDateStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            int year,
            int month,
            int day );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSDateStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int year,
            ref int month,
            ref int day );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSInteger( int table_index,
            IntPtr native_table_data,
            int column_index,
            int value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSInteger( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSReal( int table_index,
            IntPtr native_table_data,
            int column_index,
            ref float value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSReal( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref float value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSSmallint( int table_index,
            IntPtr native_table_data,
            int column_index,
            short value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSSmallint( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref short value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSTimestampStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            int year,
            int month,
            int day,
            int hours,
            int minutes,
            int seconds,
            int fraction);

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSTimestampStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int year,
            ref int month,
            ref int day,
            ref int hours,
            ref int minutes,
            ref int seconds,
            ref int fraction );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSTimestampStructWithZone( int table_index,
            IntPtr native_table_data,
            int column_index,
            int year,
            int month,
            int day,
            int hours,
            int minutes,
            int seconds,
            int fraction,
            int tz_hour,
            int tz_minute);

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSTimestampStructWithZone( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int year,
            ref int month,
            ref int day,
            ref int hours,
            ref int minutes,
            ref int seconds,
            ref int fraction,
            ref int tz_hour,
            ref int tz_minute );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSTimeStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            int hours,
            int minutes,
            int seconds );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSTimeStruct( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int hours,
            ref int minutes,
            ref int seconds );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSUinteger( int table_index,
            IntPtr native_table_data,
            int column_index,
            uint value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSUinteger( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref uint value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSUsmallint( int table_index,
            IntPtr native_table_data,
            int column_index,
            ushort value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSUsmallint( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref ushort value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSUbigint( int table_index,
            IntPtr native_table_data,
            int column_index,
#if DOTNET3
            [MarshalAs( UnmanagedType.U8 )]
#endif
            ulong value );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSUbigint( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref ulong value );

        [DllImport("mldnet17.dll")]
        public static extern bool native_SetColCSWChar( int table_index,
            IntPtr native_table_data,
            int column_index,
            [MarshalAs( UnmanagedType.LPWStr )]
            string value,
            int size );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSWCharLen( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            ref int str_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSWCharValue( int table_index,
            IntPtr native_table_data,
            int column_index,
            IntPtr native_row,
            bool new_col_ver,
            [MarshalAs( UnmanagedType.LPWStr )]
            StringBuilder char_buff );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColIsNullable( int table_index,
            IntPtr native_table_data,
            int cur_col_index,
            ref bool is_nullable );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColIsPK( int table_index,
            IntPtr native_table_data,
            int cur_col_index,
            ref bool is_pk );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColNameLen( int table_index,
            IntPtr native_table_data,
            int col_index,
            ref int col_name_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColName( int table_index,
            IntPtr native_table_data,
            int col_index,
            [MarshalAs( UnmanagedType.LPWStr )]
            StringBuilder col_name );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetNumColumns( int table_index,
            IntPtr native_table_data,
            ref int num_cols );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetNumPKColumns( int table_index,
            IntPtr native_table_data,
            ref int num_pk_cols );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetTableNameLen( int table_index,
            IntPtr native_table_data,
            ref int table_name_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetTableName( int table_index,
            IntPtr native_table_data,
            [MarshalAs( UnmanagedType.LPWStr )]
            StringBuilder table_name );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColRPType( int table_index,
            IntPtr native_table_data,
            int column_index,
            ref RP_TYPE rp_type );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetColCSType( int table_index,
            IntPtr native_table_data,
            int column_index,
            ref int cs_type );

        [DllImport("mldnet17.dll")]
        public static extern void native_SwapBinUUIDBytes( IntPtr native_table_data, [MarshalAs( UnmanagedType.LPArray )] byte[] uuid );

        [DllImport("mldnet17.dll")]
        public static extern void native_BinUUIDToStrUUID( IntPtr native_table_data, [MarshalAs( UnmanagedType.LPArray )] byte[] uuid,
            [MarshalAs( UnmanagedType.LPStr )]
            StringBuilder ret_val, int uuid_str_len );

        [DllImport("mldnet17.dll")]
        public static extern void native_GetLastDownloadTime( int table_index,
            IntPtr native_table_data,
            out int year,
            out int month,
            out int day,
            out int hours,
            out int minutes,
            out int seconds,
            out int fraction);

        [DllImport("mldnet17.dll")]
        public static extern void native_StartPendingRow( int table_index,
            IntPtr native_table_data,
            bool is_delete );

        [DllImport("mldnet17.dll")]
        public static extern void native_CheckFilterAndEndPendingRow( int table_index,
            IntPtr native_table_data,
            bool is_delete,
            ref bool was_filtered );

        [DllImport("mldnet17.dll")]
        public static extern void native_CancelPendingRow( int table_index,
            IntPtr native_table_data );

        [DllImport("mldnet17.dll")]
        public static extern void native_DoneAddingRows( int table_index,
            IntPtr native_table_data );

        [DllImport("mldnet17.dll")]
        public static extern bool native_MakeTableInfo( IntPtr native_download_tables,
 IntPtr native_uploaded_transaction,
 ref IntPtr new_table_data,
 ref int num_tables );

        [DllImport("mldnet17.dll")]
        public static extern void native_FreeTableInfo( IntPtr native_download_tables );

        [DllImport("mldnet17.dll")]
        public static extern void native_AllocDeleteRowSet( IntPtr native_table_data,
            int table_index,
 ref IntPtr row_set );

        [DllImport("mldnet17.dll")]
        public static extern void native_AllocInsertRowSet( IntPtr native_table_data,
            int table_index,
            ref IntPtr row_set );

        [DllImport("mldnet17.dll")]
        public static extern void native_AllocUpdateRowSet( IntPtr native_table_data,
            int table_index,
            ref IntPtr row_set );

        [DllImport("mldnet17.dll")]
        public static extern void native_FreeRow( IntPtr native_table_data,
            int table_index,
            IntPtr row_set,
            IntPtr cur_row );

        [DllImport("mldnet17.dll")]
        public static extern void native_FreeRowSet( IntPtr native_table_data,
            int table_index,
            IntPtr row_set );

        [DllImport("mldnet17.dll")]
        public static extern void native_NextRow( IntPtr native_table_data,
            int table_index,
            IntPtr row_set,
            ref IntPtr cur_row );

        static MLTypeUtils()
        {
            _uint16_type = System.Type.GetType( "System.UInt16", true );
            _uint32_type = System.Type.GetType( "System.UInt32", true );
            _uint64_type = System.Type.GetType( "System.UInt64", true );
            _int16_type = System.Type.GetType( "System.Int16", true );
            _int32_type = System.Type.GetType( "System.Int32", true );
            _int64_type = System.Type.GetType( "System.Int64", true );
            _decimal_type = System.Type.GetType( "System.Decimal", true );
            _float_type = System.Type.GetType( "System.Single", true );
            _double_type = System.Type.GetType( "System.Double", true );
            _datetime_type = System.Type.GetType( "System.DateTime", true );
            _string_type = System.Type.GetType( "System.String", true );
            _byte_array_type = System.Type.GetType( "System.Byte[]", true );
            _s_byte_type = System.Type.GetType( "System.SByte", true );
            _bool_type = System.Type.GetType( "System.Boolean", true );
            _guid_type = System.Type.GetType( "System.Guid", true );
            _datetime_zone_type = FindType( "Sap.MobiLink.Script", "Sap.MobiLink.Script.DateTimeWithTimeZone" );
        }

        private static System.Type FindType( string assembly, string className )
        {
            AppDomain dom = AppDomain.CurrentDomain;
            Assembly[] s = dom.GetAssemblies();
            foreach( Assembly str in s )
            {
                if( str.FullName.StartsWith( assembly + "," ) )
                    return str.GetType( className, true );
            }
            return null;
        }
    }
}
