/*
 * Opens and closes a connection to a new database with pooling off. A wrong password must fail
 * with native error -103 and leave the connection closed.
 */
using System.Data;
using Sap.Data.Hana;
using Xunit;

public class ConnectionTests
{
    [Fact]
    public void OpensAndClosesAndRefusesAWrongPassword()
    {
        string cs = Db.NewDatabase("Pooling=false");
        using (var conn = new HanaConnection(cs))
        {
            Assert.Equal(ConnectionState.Closed, conn.State);
            conn.Open();
            Assert.Equal(ConnectionState.Open, conn.State);
            conn.Close();
            Assert.Equal(ConnectionState.Closed, conn.State);
        }

        var bad = new HanaConnection(cs.Replace("Password=manager", "Password=wrong"));
        var ex = Assert.Throws<HanaException>(() => bad.Open());
        Assert.Equal(-103, ex.NativeError);
        Assert.Equal(ConnectionState.Closed, bad.State);
    }
}
