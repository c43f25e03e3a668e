// Stand-in for the synchronization server's .NET script API, the assembly Sap.MobiLink.Script
// that the server loads and hands to scripts. The server is not on these machines; these are the
// types and members the plug-in in Sap.MobiLink uses and overrides, written from its calls.
using System;
using System.Collections.Generic;
using System.Data;

namespace Sap.MobiLink.Script
{
    /// <summary> A connection of the server that a script runs SQL on. </summary>
    public abstract class DBConnection
    {
        public abstract void Commit();
        public abstract void Rollback();
        public abstract void Close();
        public abstract DBCommand CreateCommand();
    }

    /// <summary> A SQL statement on a DBConnection. </summary>
    public interface DBCommand
    {
        void Prepare();
        int ExecuteNonQuery();
        DBRowReader ExecuteReader();
        void Close();
        string CommandText { get; set; }
        DBParameterCollection Parameters { get; }
    }

    /// <summary> The rows of a query, one array of values at a time; null at the end. </summary>
    public abstract class DBRowReader
    {
        public abstract object[] NextRow();
        public abstract void Close();
        public abstract string[] ColumnNames { get; }
        public abstract SQLType[] ColumnTypes { get; }
    }

    /// <summary> The tables a synchronization downloads. </summary>
    public abstract class DownloadData
    {
        public abstract DownloadTableData[] GetDownloadTables();
        public abstract DownloadTableData GetDownloadTableByName(string table_name);
    }

    /// <summary> One table of the download. </summary>
    public abstract class DownloadTableData
    {
        public abstract string GetName();
    }

    /// <summary> ODBC SQL type codes. </summary>
    public enum SQLType : short
    {
        SQL_CHAR = 1,
        SQL_VARCHAR = 12,
        SQL_LONGVARCHAR = -1,
        SQL_WCHAR = -8,
        SQL_WVARCHAR = -9,
        SQL_WLONGVARCHAR = -10,
        SQL_DECIMAL = 3,
        SQL_NUMERIC = 2,
        SQL_INTEGER = 4,
        SQL_SMALLINT = 5,
        SQL_TINYINT = -6,
        SQL_BIGINT = -5,
        SQL_REAL = 7,
        SQL_FLOAT = 6,
        SQL_DOUBLE = 8,
        SQL_BIT = -7,
        SQL_DATE = 9,
        SQL_TIME = 10,
        SQL_TIMESTAMP = 11,
        SQL_TYPE_DATE = 91,
        SQL_TYPE_TIME = 92,
        SQL_TYPE_TIMESTAMP = 93,
        SQL_BINARY = -2,
        SQL_VARBINARY = -3,
        SQL_LONGVARBINARY = -4,
        SQL_GUID = -11,
        SQL_SS_TIMESTAMPOFFSET = -155,
        SQL_INTERVAL_HOUR_TO_SECOND = 112,
    }

    /// <summary> A parameter of a prepared DBCommand. </summary>
    public class DBParameter
    {
        private object _value;

        public DBParameter(SQLType dbType, object value)
        {
            DbType = dbType;
            _value = value;
            Direction = ParameterDirection.Input;
            HasChanged = true;
        }

        /// <summary> Set when the type or size changed, so the command binds the parameter again. </summary>
        public bool HasChanged { get; set; }
        public SQLType DbType { get; }
        public uint Size { get; set; }
        public byte Precision { get; set; }
        public short Scale { get; set; }
        public ParameterDirection Direction { get; set; }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    /// <summary> The parameters of a command, numbered from 1 as their markers are; a number without one gives null. </summary>
    public class DBParameterCollection
    {
        private readonly List<DBParameter> _parameters = new List<DBParameter>();

        public int Count
        {
            get { return _parameters.Count; }
        }

        public object this[int i]
        {
            get { return i >= 1 && i <= _parameters.Count ? _parameters[i - 1] : null; }
        }

        public void Add(DBParameter parameter)
        {
            _parameters.Add(parameter);
        }
    }

    /// <summary> A point in time with the offset of its time zone. </summary>
    public class DateTimeWithTimeZone
    {
        public DateTimeWithTimeZone(int year, int month, int day, int hour, int minute, int second, int millisecond, int tzHour, int tzMinute)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
            Millisecond = millisecond;
            TimeZoneHour = tzHour;
            TimeZoneMinute = tzMinute;
        }

        public int Year { get; }
        public int Month { get; }
        public int Day { get; }
        public int Hour { get; }
        public int Minute { get; }
        public int Second { get; }
        public int Millisecond { get; }
        public int TimeZoneHour { get; }
        public int TimeZoneMinute { get; }
    }

    /// <summary> An error that ends the synchronization. </summary>
    public class FatalException : Exception
    {
    }

    /// <summary> An error of the server's own database. </summary>
    public class ServerException : Exception
    {
    }

    /// <summary> An error of a statement a script runs. </summary>
    public class SynchronizationException : Exception
    {
    }
}
