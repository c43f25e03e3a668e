/*
 * Checks that the connection-string builder maps keywords and their aliases (uid, pwd, dsn, data
 * source) to typed properties, fills in defaults for options left out, and round-trips through
 * ConnectionString into a new builder.
 */
using Sap.Data.Hana;
using Xunit;

public class ConnectionStringBuilderTests
{
    [Fact]
    public void ReadsAndWritesTypedOptionsAliasesAndDefaults()
    {
        // Keywords match regardless of case and alias: uid sets UserName, pwd sets Password, and
        // proxyPort parses to an unsigned short.
        var builder = new HanaConnectionStringBuilder("Server=localhost:30015;uid=SYSTEM;pwd=secret;Pooling=false;Max Pool Size=7;proxyPort=8080");

        Assert.Equal("localhost:30015", builder.Server);
        Assert.Equal("SYSTEM", builder.UserName);
        Assert.Equal("secret", builder.Password);
        Assert.False(builder.Pooling);
        Assert.Equal(7, builder.MaxPoolSize);
        Assert.Equal((ushort)8080, builder.ProxyPort);

        // Defaults of each option type, the unsigned ones among them.
        Assert.Equal(15, builder.ConnectionTimeout);
        Assert.True(builder.Reconnect);
        Assert.Equal("STATEMENT", builder.Distribution);
        Assert.Equal((uint)1048576, builder.PacketSize);
        Assert.Equal((uint)int.MaxValue, builder.PacketSizeLimit);

        builder.Database = "HDB";
        builder.ConnectTimeout = 5;
        // Set through the short alias, the value is stored under the canonical keyword
        // DataSourceName.
        builder["dsn"] = "mydsn";
        Assert.True(builder.ContainsKey("DataSourceName"));
        Assert.Equal("mydsn", builder.DataSourceName);

        var copy = new HanaConnectionStringBuilder(builder.ConnectionString);
        Assert.Equal("HDB", copy.Database);
        Assert.Equal((ushort)5, copy.ConnectTimeout);
        Assert.Equal("SYSTEM", copy.UserName);
        Assert.Equal("DataSourceName", copy.GetKeyword("data source"));
    }
}
