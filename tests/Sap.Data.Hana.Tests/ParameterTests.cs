using System;
using System.Data;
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

            var byPosition = new HanaCommand("INSERT INTO P VALUES (?, ?, ?)", conn);
            byPosition.Parameters.AddWithValue("a", 1);
            byPosition.Parameters.AddWithValue("b", "one".ToCharArray());
            byPosition.Parameters.AddWithValue("c", 10);
            byPosition.ExecuteNonQuery();

            var byName = new HanaCommand("INSERT INTO P (ID, NAME, QTY) VALUES (:id, :name, :qty)", conn);
            byName.Parameters.Add(new HanaParameter("qty", HanaDbType.Integer) { Value = DBNull.Value });
            byName.Parameters.Add(new HanaParameter("name", HanaDbType.NVarChar, 20) { Value = "two" });
            byName.Parameters.Add(new HanaParameter("id", HanaDbType.Integer) { Value = 2 });
            byName.ExecuteNonQuery();

            var withDefault = new HanaCommand("INSERT INTO P (ID, NAME, QTY) VALUES (?, ?, ?)", conn);
            withDefault.Parameters.AddWithValue("id", 3);
            withDefault.Parameters.AddWithValue("name", "three");
            withDefault.Parameters.AddWithValue("qty", HanaDefault.Value);
            withDefault.ExecuteNonQuery();

            var select = new HanaCommand("SELECT NAME, QTY FROM P WHERE ID = :id", conn);
            select.Parameters.AddWithValue("id", 2);
            using (var r = select.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.Equal("two", r.GetString(0));
                Assert.True(r.IsDBNull(1));
            }
            Assert.Equal(10, new HanaCommand("SELECT QTY FROM P WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal("one", new HanaCommand("SELECT NAME FROM P WHERE ID = 1", conn).ExecuteScalar());
            Assert.Equal(5, new HanaCommand("SELECT QTY FROM P WHERE ID = 3", conn).ExecuteScalar());
        }
    }
}
