using System;
using System.Data;
using Sap.Data.Hana;
using Xunit;

public class CommandTests
{
    [Fact]
    public void ExecutesNonQueriesWithRowsAffectedAndScalars()
    {
        using (var conn = Db.Open())
        {
            Assert.Equal(0, conn.Execute("CREATE TABLE T (ID INTEGER PRIMARY KEY, NAME NVARCHAR(20))"));
            Assert.Equal(1, conn.Execute("INSERT INTO T VALUES (1, 'a')"));
            Assert.Equal(1, conn.Execute("INSERT INTO T VALUES (2, 'b')"));
            Assert.Equal(2, conn.Execute("UPDATE T SET NAME = 'c'"));
            Assert.Equal(1, conn.Execute("DELETE FROM T WHERE ID = 1"));
            Assert.Equal(1L, new HanaCommand("SELECT COUNT(*) FROM T", conn).ExecuteScalar());
            Assert.Equal("X", new HanaCommand("SELECT DUMMY FROM DUMMY", conn).ExecuteScalar());
            Assert.Equal("c", new HanaCommand("SELECT TOP 1 NAME FROM \"SYSTEM\".T ORDER BY ID", conn).ExecuteScalar());
        }
    }

    [Fact]
    public void ReadsTypedValuesNullsSchemaAndLongValues()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE V (I INTEGER PRIMARY KEY, B BIGINT, S SMALLINT, TI TINYINT, D DECIMAL(10,2), R REAL, " +
                         "DB DOUBLE, N NVARCHAR(50), VC VARCHAR(10), DT DATE, TM TIME, TS TIMESTAMP, BIN VARBINARY(10), " +
                         "BL BLOB, NC NCLOB, BO BOOLEAN)");
            var insert = new HanaCommand("INSERT INTO V VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", conn);
            string longText = new string('x', 10000) + "\u00e9\u20ac";
            byte[] longBytes = new byte[20000];
            new Random(1).NextBytes(longBytes);
            object[] values = { 1, 1234567890123L, (short)-7, (byte)200, 12.34m, 1.5f, 2.25, "h\u00e9llo", "abc",
                                new DateTime(2024, 2, 29), new TimeSpan(13, 14, 15), new DateTime(2024, 1, 2, 3, 4, 5, 678),
                                new byte[] { 1, 2, 3 }, longBytes, longText, true };
            foreach (object v in values)
            {
                insert.Parameters.Add(new HanaParameter { Value = v });
            }
            Assert.Equal(1, insert.ExecuteNonQuery());
            conn.Execute("INSERT INTO V (I) VALUES (2)");

            using (HanaDataReader r = new HanaCommand("SELECT * FROM V ORDER BY I", conn).ExecuteReader())
            {
                Assert.Equal(16, r.FieldCount);
                Assert.True(r.HasRows);
                Assert.True(r.Read());
                Assert.Equal(1, r.GetInt32(0));
                Assert.Equal(1234567890123L, r.GetInt64(1));
                Assert.Equal((short)-7, r.GetInt16(2));
                Assert.Equal((byte)200, r.GetByte(3));
                Assert.Equal(12.34m, r.GetDecimal(4));
                Assert.Equal(new HanaDecimal(12.34m).ToString(), ((HanaDecimal)r.GetValue(4)).ToString());
                Assert.Equal(1.5f, r.GetFloat(5));
                Assert.Equal(2.25, r.GetDouble(6));
                Assert.Equal("h\u00e9llo", r.GetString(7));
                Assert.Equal("abc", r.GetString(8));
                Assert.Equal(new DateTime(2024, 2, 29), r.GetDateTime(9));
                Assert.Equal(new TimeSpan(13, 14, 15), r.GetValue(10));
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, 678), r.GetDateTime(11));
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])r.GetValue(12));
                Assert.True(r.GetBoolean(15));
                Assert.Equal(typeof(decimal), r.GetFieldType(4));

                // A long value read in pieces.
                Assert.Equal(longBytes.Length, r.GetBytes(13, 0, null, 0, 0));
                byte[] piece = new byte[7000];
                Assert.Equal(7000, r.GetBytes(13, 14000, piece, 0, 7000) + 1000);
                Assert.Equal(longBytes[19999], piece[5999]);
                Assert.Equal(longText.Length, r.GetChars(14, 0, null, 0, 0));
                char[] chars = new char[4];
                Assert.Equal(2, r.GetChars(14, 10000, chars, 1, 3));
                Assert.Equal('\u20ac', chars[2]);

                Assert.True(r.Read());
                Assert.False(r.IsDBNull(0));
                Assert.True(r.IsDBNull(1));
                Assert.Equal(DBNull.Value, r.GetValue(7));
                Assert.False(r.Read());
            }

            DataTable schema = new HanaCommand("SELECT I, N, D, I + 1 AS E FROM V", conn).ExecuteReader().GetSchemaTable();
            Assert.Equal("I", schema.Rows[0]["ColumnName"]);
            Assert.True((bool)schema.Rows[0]["IsKey"]);
            Assert.True((bool)schema.Rows[0]["IsIdentity"]);
            Assert.False((bool)schema.Rows[0]["AllowDBNull"]);
            Assert.Equal("V", schema.Rows[1]["BaseTableName"]);
            Assert.Equal(50, schema.Rows[1]["ColumnSize"]);
            Assert.Equal((short)2, schema.Rows[2]["NumericScale"]);
            Assert.Equal(typeof(string), schema.Rows[1]["DataType"]);
            Assert.True((bool)schema.Rows[3]["IsReadOnly"]);
        }
    }
}
