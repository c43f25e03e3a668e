using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Sap.Data.Hana
{
    /// <summary>
    /// Reads the rows of a result set forward only. The rows stay in the native driver, which
    /// owns the reader behind the id; each value is fetched when it is asked for and converted
    /// by HanaDataConvert. A statement without a result set gives a fake reader that has no
    /// columns and only reports the rows affected.
    /// </summary>
    public sealed class HanaDataReader : DbDataReader
    {
        private readonly HanaConnection _conn;
        private readonly CommandBehavior _behavior;
        private readonly int _idReader;
        private readonly int _recordsAffected;
        private readonly HanaCommand _cmd;
        private readonly bool _isFake;
        private bool _isClosed;
        private int _rowsRead;
        private string[] _names = new string[0];
        private HanaDbType[] _types = new HanaDbType[0];
        private readonly GetCharsInfo _charsInfo = new GetCharsInfo();
        private int _charsOrdinal = -1;
        private long _charsByte;

        internal HanaDataReader(HanaConnection conn, CommandBehavior behavior, int idReader, int recordsAffected, HanaCommand cmd, bool isFake)
        {
            _conn = conn;
            _behavior = behavior;
            _idReader = idReader;
            _recordsAffected = recordsAffected;
            _cmd = cmd;
            _isFake = isFake;
            if (!isFake)
            {
                GetColumnNames();
            }
        }

        internal bool IsFake
        {
            get { return _isFake; }
        }

        private unsafe void GetColumnNames()
        {
            int count = 0;
            IntPtr names = IntPtr.Zero;
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_GetColumnNames(_idReader, ref count, ref names)
                : PInvokeMethods32.HanaDataReader_GetColumnNames(_idReader, ref count, ref names));
            _names = new string[count];
            _types = new HanaDbType[count];
            HanaColumnName* column = (HanaColumnName*)names;
            for (int i = 0; i < count; i++, column++)
            {
                _names[i] = HanaUtility.GetStringFromUtf8((byte*)column->ColumnName);
                _types[i] = (HanaDbType)column->HanaDataType;
            }
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_FreeColumnNames(_idReader, count, names)
                : PInvokeMethods32.HanaDataReader_FreeColumnNames(_idReader, count, names));
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return _names.Length; }
        }

        public override bool HasRows
        {
            get
            {
                bool hasRows = false;
                if (!_isFake)
                {
                    HanaException.CheckException(IntPtr.Size == 8
                        ? PInvokeMethods64.HanaDataReader_HasRows(_idReader, ref hasRows)
                        : PInvokeMethods32.HanaDataReader_HasRows(_idReader, ref hasRows));
                }
                return hasRows;
            }
        }

        public override bool IsClosed
        {
            get { return _isClosed; }
        }

        public override int RecordsAffected
        {
            get { return _recordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override bool Read()
        {
            bool result = false;
            if (_isFake || _isClosed || (_behavior & CommandBehavior.SchemaOnly) != 0 ||
                ((_behavior & CommandBehavior.SingleRow) != 0 && _rowsRead > 0))
            {
                return false;
            }
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_Read(_idReader, ref result)
                : PInvokeMethods32.HanaDataReader_Read(_idReader, ref result));
            if (result)
            {
                _rowsRead++;
            }
            _charsOrdinal = -1;
            return result;
        }

        public override bool NextResult()
        {
            bool nextResult = false;
            if (_isFake || _isClosed)
            {
                return false;
            }
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_NextResult(_idReader, ref nextResult)
                : PInvokeMethods32.HanaDataReader_NextResult(_idReader, ref nextResult));
            _charsOrdinal = -1;
            if (nextResult)
            {
                _rowsRead = 0;
                GetColumnNames();
            }
            return nextResult;
        }

        public override void Close()
        {
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            if (!_isFake)
            {
                HanaException.CheckException(IntPtr.Size == 8
                    ? PInvokeMethods64.HanaDataReader_Close(_idReader)
                    : PInvokeMethods32.HanaDataReader_Close(_idReader));
            }
            if (_cmd != null)
            {
                _cmd.DataReaderClosed();
            }
            if ((_behavior & CommandBehavior.CloseConnection) != 0)
            {
                _conn.Close();
            }
        }

        public override string GetName(int ordinal)
        {
            return _names[ordinal];
        }

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < _names.Length; i++)
            {
                if (string.Equals(_names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return HanaDataConvert.GetHanaDataTypeName(_types[ordinal]).ToUpperInvariant();
        }

        public override Type GetFieldType(int ordinal)
        {
            return HanaDataConvert.GetDotNetType(_types[ordinal]);
        }

        public override bool IsDBNull(int ordinal)
        {
            bool isDBNull = false;
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_IsDBNull(_idReader, ordinal, ref isDBNull)
                : PInvokeMethods32.HanaDataReader_IsDBNull(_idReader, ordinal, ref isDBNull));
            return isDBNull;
        }

        /// <summary>
        /// Decimal columns give HanaDecimal values unless the connection string turns that off.
        /// The numeric getters convert the value to their type, as the server's result types need
        /// not be the ones a caller reads them as (an expression may come back wider).
        /// </summary>
        public override object GetValue(int ordinal)
        {
            object value = GetValue(ordinal, HanaDataConvert.MapToDotNetType(_types[ordinal]));
            if (value is HanaDecimal && !_conn.ReturnHanaDecimal)
            {
                value = ((HanaDecimal)value).ToDecimal();
            }
            return value;
        }

        private unsafe object GetValue(int ordinal, DotNetType type)
        {
            IntPtr value = IntPtr.Zero;
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_GetValue(_idReader, ordinal, ref value)
                : PInvokeMethods32.HanaDataReader_GetValue(_idReader, ordinal, ref value));
            try
            {
                return HanaDataConvert.HanaToDotNet(((HanaValue*)value)->Value, type);
            }
            finally
            {
                HanaException.CheckException(IntPtr.Size == 8
                    ? PInvokeMethods64.HanaDataReader_FreeValue(_idReader, ordinal, value)
                    : PInvokeMethods32.HanaDataReader_FreeValue(_idReader, ordinal, value));
            }
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, _names.Length);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override char GetChar(int ordinal)
        {
            return GetString(ordinal)[0];
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return (DateTime)GetValue(ordinal, DotNetType.DateTime);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            return new Guid(GetString(ordinal));
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override string GetString(int ordinal)
        {
            return (string)GetValue(ordinal, DotNetType.String);
        }

#if NETCOREAPP
        /// <summary>
        /// DATE and TIME values give DateTime and TimeSpan; they are also read as DateOnly and
        /// TimeOnly, the types they are written from.
        /// </summary>
        public override T GetFieldValue<T>(int ordinal)
        {
            if (typeof(T) == typeof(DateOnly))
            {
                return (T)(object)DateOnly.FromDateTime(GetDateTime(ordinal));
            }
            if (typeof(T) == typeof(TimeOnly))
            {
                return (T)(object)TimeOnly.FromTimeSpan((TimeSpan)GetValue(ordinal, DotNetType.TimeSpan));
            }
            return base.GetFieldValue<T>(ordinal);
        }
#endif

        /// <summary>
        /// Reads length bytes of a binary value from dataOffset on; with no buffer, returns the
        /// value's length.
        /// </summary>
        public override unsafe long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            int bytesRead = 0;
            long actualSize = 0;
            fixed (byte* pBuffer = buffer)
            {
                HanaException.CheckException(IntPtr.Size == 8
                    ? PInvokeMethods64.HanaDataReader_ReadBytes(_idReader, ordinal, dataOffset, pBuffer, bufferOffset, buffer == null ? 0 : length, ref bytesRead, ref actualSize)
                    : PInvokeMethods32.HanaDataReader_ReadBytes(_idReader, ordinal, dataOffset, pBuffer, bufferOffset, buffer == null ? 0 : length, ref bytesRead, ref actualSize));
            }
            return buffer == null ? actualSize : bytesRead;
        }

        /// <summary>
        /// Copies length characters of a text value from dataOffset on; with no buffer, returns
        /// the value's length in characters. The driver hands the text over in pieces of its
        /// UTF-8 bytes; reading on from where the last call ended goes on from there, with
        /// _charsInfo keeping the last character given and whether it was the first half of a
        /// surrogate pair, whose second half the next call gives first.
        /// </summary>
        public override unsafe long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            byte[] bytes = new byte[4096];
            char[] pair = new char[2];
            int count = 0;
            long chars = 0;
            if (buffer == null || ordinal != _charsOrdinal || dataOffset <= _charsInfo.LastCharPosition)
            {
                _charsInfo.Init();
                _charsOrdinal = buffer == null ? -1 : ordinal;
                _charsByte = 0;
            }
            while (buffer == null || count < length)
            {
                int bytesRead = 0;
                long actualSize = 0;
                fixed (byte* pBytes = bytes)
                {
                    HanaException.CheckException(IntPtr.Size == 8
                        ? PInvokeMethods64.HanaDataReader_ReadChars(_idReader, ordinal, _charsByte, pBytes, 0, bytes.Length, ref bytesRead, ref actualSize)
                        : PInvokeMethods32.HanaDataReader_ReadChars(_idReader, ordinal, _charsByte, pBytes, 0, bytes.Length, ref bytesRead, ref actualSize));
                }
                int at = 0;
                for (int size; at < bytesRead && (buffer == null || count < length); at += size)
                {
                    size = bytes[at] < 0x80 ? 1 : bytes[at] < 0xE0 ? 2 : bytes[at] < 0xF0 ? 3 : 4;
                    if (at + size > bytesRead)
                    {
                        break; // the rest of the character comes with the next piece
                    }
                    int n = System.Text.Encoding.UTF8.GetChars(bytes, at, size, pair, 0);
                    if (buffer == null)
                    {
                        chars += n;
                        continue;
                    }
                    for (int k = _charsInfo.LastCharIsHighSurrogate ? 1 : 0; k < n && count < length; k++)
                    {
                        if (++_charsInfo.LastCharPosition >= dataOffset)
                        {
                            buffer[bufferOffset + count++] = pair[k];
                        }
                        _charsInfo.LastCharIsHighSurrogate = k == 0 && n == 2;
                    }
                    if (_charsInfo.LastCharIsHighSurrogate)
                    {
                        return count; // the pair's bytes are read again for its second half
                    }
                    _charsByte += size;
                }
                if (buffer == null)
                {
                    _charsByte += at;
                }
                if (at == 0 || _charsByte >= actualSize)
                {
                    break;
                }
            }
            return buffer == null ? chars : count;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this, (_behavior & CommandBehavior.CloseConnection) != 0);
        }

        public override unsafe DataTable GetSchemaTable()
        {
            DataTable table = new DataTable("SchemaTable");
            DataColumnCollection columns = table.Columns;
            columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            columns.Add(SchemaTableColumn.DataType, typeof(Type));
            columns.Add(SchemaTableColumn.ProviderType, typeof(int));
            columns.Add(SchemaTableColumn.IsLong, typeof(bool));
            columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            columns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
            columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            columns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
            columns.Add("IsIdentity", typeof(bool));
            columns.Add(SchemaTableColumn.IsExpression, typeof(bool));
            columns.Add(SchemaTableColumn.BaseSchemaName, typeof(string));
            columns.Add(SchemaTableColumn.BaseTableName, typeof(string));
            columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            if (_isFake)
            {
                return table;
            }

            int count = 0;
            IntPtr infos = IntPtr.Zero;
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_GetSchema(_idReader, ref count, ref infos)
                : PInvokeMethods32.HanaDataReader_GetSchema(_idReader, ref count, ref infos));
            HanaColumnInfo* info = (HanaColumnInfo*)infos;
            for (int i = 0; i < count; i++, info++)
            {
                HanaDbType type = (HanaDbType)info->HanaDataType;
                DataRow row = table.NewRow();
                row[SchemaTableColumn.ColumnName] = HanaUtility.GetStringFromUtf8((byte*)info->ColumnName);
                row[SchemaTableColumn.ColumnOrdinal] = info->Ordinal;
                row[SchemaTableColumn.ColumnSize] = info->ColumnSize;
                row[SchemaTableColumn.NumericPrecision] = (short)info->Precision;
                row[SchemaTableColumn.NumericScale] = (short)info->Scale;
                row[SchemaTableColumn.DataType] = HanaDataConvert.GetDotNetType(type);
                row[SchemaTableColumn.ProviderType] = (int)type;
                row[SchemaTableColumn.IsLong] = HanaDataConvert.IsLong(type);
                row[SchemaTableColumn.AllowDBNull] = info->AllowDBNull != 0;
                row[SchemaTableOptionalColumn.IsReadOnly] = info->IsReadOnly != 0;
                row[SchemaTableColumn.IsUnique] = info->IsUnique != 0;
                row[SchemaTableColumn.IsKey] = info->IsKey != 0;
                row[SchemaTableOptionalColumn.IsAutoIncrement] = info->IsAutoIncrement != 0;
                row["IsIdentity"] = info->IsAutoIncrement != 0;
                row[SchemaTableColumn.IsExpression] = info->BaseColumnName == IntPtr.Zero;
                if (info->BaseSchemaName != IntPtr.Zero)
                {
                    row[SchemaTableColumn.BaseSchemaName] = HanaUtility.GetStringFromUtf8((byte*)info->BaseSchemaName);
                }
                if (info->BaseTableName != IntPtr.Zero)
                {
                    row[SchemaTableColumn.BaseTableName] = HanaUtility.GetStringFromUtf8((byte*)info->BaseTableName);
                }
                if (info->BaseColumnName != IntPtr.Zero)
                {
                    row[SchemaTableColumn.BaseColumnName] = HanaUtility.GetStringFromUtf8((byte*)info->BaseColumnName);
                }
                table.Rows.Add(row);
            }
            HanaException.CheckException(IntPtr.Size == 8
                ? PInvokeMethods64.HanaDataReader_FreeSchema(_idReader, count, infos)
                : PInvokeMethods32.HanaDataReader_FreeSchema(_idReader, count, infos));
            return table;
        }
    }
}
