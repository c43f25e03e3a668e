/*
 * Provides the fixed list of reserved words that the ReservedWords metadata collection reports.
 */
namespace Sap.Data.Hana
{
    /// <summary>
    /// The words of the SQL dialect that cannot be used as plain identifiers; listed by the
    /// ReservedWords metadata collection.
    /// </summary>
    internal static class ReservedWordsList
    {
        /// <summary>
        /// The words are upper case and in ascending ordinal order. An ordinal lookup must
        /// upper-case its input first, and a new word should go in its sorted place. Words that are
        /// prefixes of others, such as IN and INNER or RETURN and RETURNS, are separate entries.
        /// </summary>
        internal static string[] s_ReservedWords =
        {
            "ALL", "ALTER", "AS", "BEFORE", "BEGIN", "BOTH", "CASE", "CHAR", "CONDITION", "CONNECT",
            "CROSS", "CUBE", "CURRENT_CONNECTION", "CURRENT_DATE", "CURRENT_SCHEMA", "CURRENT_TIME",
            "CURRENT_TIMESTAMP", "CURRENT_TRANSACTION_ISOLATION_LEVEL", "CURRENT_USER", "CURRENT_UTCDATE",
            "CURRENT_UTCTIME", "CURRENT_UTCTIMESTAMP", "CURRVAL", "CURSOR", "DECLARE", "DISTINCT",
            "ELSE", "ELSEIF", "END", "EXCEPT", "EXCEPTION", "EXEC", "FALSE", "FOR", "FROM", "FULL",
            "GROUP", "HAVING", "IF", "IN", "INNER", "INOUT", "INTERSECT", "INTO", "IS", "JOIN",
            "LATERAL", "LEADING", "LEFT", "LIMIT", "LOOP", "MINUS", "NATURAL", "NCHAR", "NEXTVAL",
            "NULL", "ON", "ORDER", "OUT", "PRIOR", "RETURN", "RETURNS", "REVERSE", "RIGHT", "ROLLUP",
            "ROWID", "SELECT", "SESSION_USER", "SET", "SQL", "START", "SYSUUID", "TABLESAMPLE", "TOP",
            "TRAILING", "TRUE", "UNION", "UNKNOWN", "USING", "UTCTIMESTAMP", "VALUES", "WHEN", "WHERE",
            "WHILE", "WITH"
        };
    }
}
