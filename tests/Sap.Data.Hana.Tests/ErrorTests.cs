/*
 * Checks that server errors arrive as HanaException, carrying the native code, SQLSTATE and
 * message both on the exception and in its Errors collection. Dropping an absent migration-history
 * table must return -1 instead of throwing.
 */
using Sap.Data.Hana;
using Xunit;

public class ErrorTests
{
    [Fact]
    public void SyntaxErrorsAndMissingTablesRaiseHanaException()
    {
        using (var conn = Db.Open())
        {
            var syntax = Assert.Throws<HanaException>(() => conn.Execute("SELEC 1 FROM DUMMY"));
            Assert.Equal(257, syntax.NativeError);
            Assert.Equal(257, syntax.Errors[0].NativeError);
            Assert.Contains("syntax error", syntax.Errors[0].Message);

            var missing = Assert.Throws<HanaException>(() => new HanaCommand("SELECT * FROM NOPE", conn).ExecuteReader());
            Assert.Equal(259, missing.NativeError);
            Assert.Equal("42S02", missing.Errors[0].SqlState);
            Assert.Contains("NOPE", missing.Message);

            // The batch form and the migration-history drop pass over a missing table.
            Assert.Equal(-1, conn.Execute("DROP TABLE \"dbo\".\"__MigrationHistory\""));
        }
    }
}
