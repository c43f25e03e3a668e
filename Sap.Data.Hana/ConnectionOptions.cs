namespace Sap.Data.Hana
{
    /// <summary>
    /// One option known to a connection string builder: its keyword, up to two other names it
    /// may be written under, the type of its value and the value it has when it is not set.
    /// </summary>
    internal class ConnectionOptions
    {
        internal string Key;
        internal string Alias1;
        internal string Alias2;
        internal ConnectionOptionType Type;
        internal object DefaultValue;

        internal ConnectionOptions(string key, string alias1, string alias2, ConnectionOptionType type, object defaultValue)
        {
            Key = key;
            Alias1 = alias1;
            Alias2 = alias2;
            Type = type;
            DefaultValue = defaultValue;
        }
    }
}
