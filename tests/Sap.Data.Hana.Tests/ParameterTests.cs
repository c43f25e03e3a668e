/*
 * Checks how commands bind parameters against a scratch table. Positional ? markers take
 * parameters in collection order, whatever their names, while :name markers match by name in any
 * order. DBNull stores NULL, and HanaDefault.Value lets the column default apply. The other tests
 * reuse one parameter object across executions that include a zero-length byte array, and convert
 * decimal text under a culture whose decimal separator is a comma.
 */
using System;
using System.Data;
using System.Globalization;
using Sap.Data.Hana;
using Xunit;

public class ParameterTests
{
    [Fact]
    public void BindsByPositionAndByNameWithNullsAndDefaults()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE P (ID INTEGER, NAME NVARCHAR(20), QTY INTEGER DEFAULT 5)");

            // With ? markers the names a, b and c play no part. The char array must arrive as
            // text, since the scalar for ID 1 later reads "one".
            var byPosition = new HanaCommand("INSERT INTO P VALUES (?, ?, ?)", conn);
            byPosition.Parameters.AddWithValue("a", 1);
            byPosition.Parameters.AddWithValue("b", "one".ToCharArray());
            byPosition.Parameters.AddWithValue("c", 10);
            byPosition.ExecuteNonQuery();

            // The parameters are added in reverse order of the markers, so only matching by name
            // puts 2, "two" and NULL into the right columns.
            var byName = new HanaCommand("INSERT INTO P (ID, NAME, QTY) VALUES (:id, :name, :qty)", conn);
            byName.Parameters.Add(new HanaParameter("qty", HanaDbType.Integer) { Value = DBNull.Value });
            byName.Parameters.Add(new HanaParameter("name", HanaDbType.NVarChar, 20) { Value = "two" });
            byName.Parameters.Add(new HanaParameter("id", HanaDbType.Integer) { Value = 2 });
            byName.ExecuteNonQuery();

            var withDefault = new HanaCommand("INSERT INTO P (ID, NAME, QTY) VALUES (?, ?, ?)", conn);
            withDefault.Parameters.AddWithValue("id", 3);
            withDefault.Parameters.AddWithValue("name", "three");
            // QTY has DEFAULT 5, so the row for ID 3 reads back 5.
            withDefault.Parameters.AddWithValue("qty", HanaDefault.Value);
            withDefault.ExecuteNonQuery();

            var select = new HanaCommand("SELECT NAME, QTY FROM P WHERE ID = :id", conn);
            select.Parameters.AddWithValue("id", 2);
            using (var r = select.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal("two", r.GetString(0));
                // QTY for ID 2 was bound to DBNull, so it comes back NULL and not as the default
                // 5.
                Assert.True(r.IsDBNull(1));
            }
            Assert.Equal(10, new HanaCommand("SELECT QTY FROM P WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal("one", new HanaCommand("SELECT NAME FROM P WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal(5, new HanaCommand("SELECT QTY FROM P WHERE ID = 3", conn).ExecuteScalar());
        }
    }

    [Fact]
    public void ReusesAParameterAfterAnEmptyValue()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE B (V VARBINARY(10))");
            var insert = new HanaCommand("INSERT INTO B VALUES (?)", conn);
            HanaParameter value = insert.Parameters.Add(new HanaParameter("v", HanaDbType.VarBinary));
            // The empty array sits between two non-empty ones, so the last insert shows the
            // parameter still binds after a zero-length value. Only the row holding { 3 } has
            // length 1.
            foreach (byte[] bytes in new[] { new byte[] { 1, 2 }, new byte[0], new byte[] { 3 } })
            {
                value.Value = bytes;
                insert.ExecuteNonQuery();
            }
            Assert.Equal(new byte[] { 3 }, new HanaCommand("SELECT V FROM B WHERE LENGTH(V) = 1", conn).ExecuteScalar());
        }
    }

    [Fact]
    public void ConvertsDecimalTextWhateverTheCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, so "1.5" gives 1.5 only if the text is parsed
        // without regard to the current culture. The finally block restores the previous culture
        // for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5, Convert.ToDouble(new HanaDecimal("1.5")));
            Assert.Equal(1.5f, Convert.ToSingle(new HanaDecimal("1.5")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
