/*
 * Checks GetSchema and the connection's descriptive properties against a schema built in the test:
 * DEPT and EMP with keys, a foreign key, a descending index and a view. Column flattens one column
 * of a schema table to strings, so results compare as arrays. Restrictions are positional: schema,
 * then table, then column or index name. The second test also changes the database and a password,
 * and later opens see the effect.
 */
using System;
using System.Data;
using System.Linq;
using Sap.Data.Hana;
using Xunit;

public class MetadataTests
{
    /// <summary>
    /// Convert.ToString turns DBNull into an empty string, so missing values compare as empty
    /// instead of failing.
    /// </summary>
    static string[] Column(DataTable table, string name)
    {
        return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name])).ToArray();
    }

    [Fact]
    public void AnswersEveryCollectionWithRestrictions()
    {
        using (var conn = Db.Open())
        {
            conn.Execute("CREATE TABLE DEPT (ID INTEGER PRIMARY KEY, NAME NVARCHAR(30) NOT NULL UNIQUE)");
            conn.Execute("CREATE TABLE EMP (ID INTEGER PRIMARY KEY, DEPT_ID INTEGER REFERENCES DEPT(ID), SALARY DECIMAL(12,3))");
            conn.Execute("CREATE INDEX EMP_SAL ON EMP (SALARY DESC)");
            conn.Execute("CREATE VIEW RICH AS SELECT ID, SALARY FROM EMP WHERE SALARY > 100");

            DataTable collections = conn.GetSchema();
            Assert.Contains("Tables", Column(collections, "CollectionName"));
            Assert.Contains("ReservedWords", Column(collections, "CollectionName"));
            // Every listed collection must be answerable without restrictions.
            foreach (string name in Column(collections, "CollectionName"))
            {
                Assert.NotNull(conn.GetSchema(name));
            }
            Assert.Contains("SELECT", Column(conn.GetSchema("ReservedWords"), "reserved_word"));
            Assert.Contains("NVARCHAR", Column(conn.GetSchema("DataTypes"), "TypeName"));
            Assert.Matches(@"^\d\d\.", (string)conn.GetSchema("DataSourceInformation").Rows[0]["DataSourceProductVersion"]);

            // Filters by schema SYSTEM alone. The order DEPT then EMP is part of the expectation,
            // and the view RICH is not among the tables.
            Assert.Equal(new[] { "DEPT", "EMP" }, Column(conn.GetSchema("Tables", new[] { "SYSTEM" }), "TABLE_NAME"));
            // A null leaves the schema position open, while the second restriction filters by
            // table name.
            Assert.Equal(new[] { "EMP" }, Column(conn.GetSchema("Tables", new[] { null, "EMP" }), "TABLE_NAME"));
            Assert.Equal(new[] { "RICH" }, Column(conn.GetSchema("Views"), "VIEW_NAME"));
            Assert.Equal(new[] { "ID", "SALARY" }, Column(conn.GetSchema("ViewColumns", new[] { "SYSTEM", "RICH" }), "COLUMN_NAME"));

            DataTable columns = conn.GetSchema("Columns", new[] { "SYSTEM", "EMP" });
            Assert.Equal(new[] { "ID", "DEPT_ID", "SALARY" }, Column(columns, "COLUMN_NAME"));
            Assert.Equal("DECIMAL", columns.Rows[2]["DATA_TYPE"]);
            // Precision and scale come back as longs: 12 and 3 for DECIMAL(12,3).
            Assert.Equal(12L, columns.Rows[2]["NUMERIC_PRECISION"]);
            Assert.Equal(3L, columns.Rows[2]["NUMERIC_SCALE"]);
            Assert.Equal(new[] { "SALARY" }, Column(conn.GetSchema("AllColumns", new[] { null, "EMP", "SALARY" }), "COLUMN_NAME"));

            DataTable fk = conn.GetSchema("ForeignKeys", new[] { null, "EMP" });
            Assert.Equal("DEPT_ID", fk.Rows[0]["COLUMN_NAME"]);
            Assert.Equal("DEPT", fk.Rows[0]["REFERENCED_TABLE_NAME"]);
            Assert.Equal("ID", fk.Rows[0]["REFERENCED_COLUMN_NAME"]);

            string[] indexes = Column(conn.GetSchema("Indexes", new[] { null, "DEPT" }), "CONSTRAINT");
            Assert.Contains("PRIMARY KEY", indexes);
            Assert.Contains("UNIQUE", indexes);
            DataTable indexColumns = conn.GetSchema("IndexColumns", new[] { null, "EMP", "EMP_SAL" });
            Assert.Equal("SALARY", indexColumns.Rows[0]["COLUMN_NAME"]);
            // The index was declared SALARY DESC, so ascending order is the string FALSE.
            Assert.Equal("FALSE", indexColumns.Rows[0]["ASCENDING_ORDER"]);

            Assert.Contains("SYSTEM", Column(conn.GetSchema("Users"), "USER_NAME"));
            Assert.Empty(conn.GetSchema("Users", new[] { "NOBODY" }).Rows);

            Assert.Throws<ArgumentException>(() => conn.GetSchema("Nope"));
            Assert.Throws<ArgumentException>(() => conn.GetSchema("Nope", new[] { "x" }));
            // Users takes one restriction, so two are rejected.
            Assert.Throws<ArgumentException>(() => conn.GetSchema("Users", new[] { "a", "b" }));
        }
    }

    [Fact]
    public void ReportsConnectionFactsAndChangesDatabaseAndPassword()
    {
        using (var conn = Db.Open())
        {
            string first = conn.Database;
            Assert.StartsWith("T", first);
            Assert.Equal("localhost", conn.DataSource);
            Assert.Matches(@"^\d\d\.\d+\.\d+\.\d+\.\d+$", conn.ServerVersion);
            Assert.False(conn.IsCloudEditionServer);

            conn.Execute("CREATE TABLE ONLY_IN_FIRST (ID INTEGER)");
            // After the switch, the table made in the first database is gone. The error is 259,
            // the same code a missing table raises in ErrorTests.
            conn.ChangeDatabase("OTHERDB" + Guid.NewGuid().ToString("N"));
            Assert.NotEqual(first, conn.Database);
            Assert.Equal(259, Assert.Throws<HanaException>(() => conn.Execute("SELECT * FROM ONLY_IN_FIRST")).NativeError);
        }

        // A random server name keeps this password change apart from every other test. With
        // pooling off, each Open makes a new connection instead of reusing one.
        string server = "Server=pwd" + Guid.NewGuid().ToString("N").Substring(0, 8) + ":30015;UserName=SYSTEM;Pooling=false;";
        new HanaConnection(server + "Password=old").Open();
        // The new password contains a double quote, so it must be wrapped in single quotes to
        // parse as one value in a connection string.
        HanaConnection.ChangePassword(server + "Password=old", "new\"pw");
        // The old password is now refused with -103, the same code a wrong password gives in
        // ConnectionTests.
        Assert.Equal(-103, Assert.Throws<HanaException>(() => new HanaConnection(server + "Password=old").Open()).NativeError);
        new HanaConnection(server + "Password='new\"pw'").Open();
    }
}
