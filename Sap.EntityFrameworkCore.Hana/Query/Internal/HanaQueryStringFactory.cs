using System.Data.Common;
using System.Text;

using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;


/// <summary>
/// HQLQueryStringFactory inherits the Relational implementation
/// HanaDB supports embedded parameters in SQL queries
/// This implementation adds support for embedded parameters in the query string
/// </summary>
/// <remarks>
///     Creates a new instance of the <see cref="HanaQueryStringFactory" /> class.
/// </remarks>
public class HanaQueryStringFactory(
    IRelationalTypeMappingSource typeMapper) : IRelationalQueryStringFactory
{
    private readonly IRelationalTypeMappingSource _typeMapper = typeMapper;
    /// <summary>
    /// Create a query string with embedded parameters
    /// This is a dev diagnose tool and not meant to querying HQL directly
    /// </summary>
    /// <param name="command">The current database command with its commandtext and parameters</param>
    /// <returns>The modified query string with embedded parameters</returns>
    public virtual string Create(DbCommand command)
    {
        // With no parameters, the command text is returned unchanged.
        if (command.Parameters.Count == 0)
        {
            return command.CommandText;
        }

        // Each parameter becomes a ".param set name value" line, and a blank line and the command
        // text follow. A value is written as the SQL literal from the type mapping for its CLR
        // type. If no mapping is found, ToString() is used. Null and DBNull are written as NULL.
        var builder = new StringBuilder();
        foreach (DbParameter commandParameter in command.Parameters)
        {
            var parameterValue = commandParameter.Value;
            _ = builder.Append(".param set ")
                       .Append(commandParameter.ParameterName)
                       .Append(' ')
                       .AppendLine(parameterValue != null && parameterValue != DBNull.Value
                                       ? _typeMapper.FindMapping(parameterValue.GetType())?.GenerateSqlLiteral(parameterValue) ?? parameterValue.ToString()
                                       : "NULL");
        }

        return builder.AppendLine().Append(command.CommandText).ToString();
    }
}
