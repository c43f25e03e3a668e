using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;
/// <summary>
/// Handle LENGTH(column) in the query to convert to long as column length and return the length property
/// </summary>
/// <param name="sqlExpressionFactory"></param>
public class HanaStringMemberTranslator(ISqlExpressionFactory sqlExpressionFactory) : IMemberTranslator
{
    private readonly ISqlExpressionFactory _sqlExpressionFactory = sqlExpressionFactory;

    /// <summary>
    /// The implementation method for Translate
    /// </summary>
    /// <param name="instance">Instance of SQL Expression to use</param>
    /// <param name="member">Member Information pointing to LENGTH</param>
    /// <param name="returnType">Like long</param>
    /// <param name="logger">Logger to use for logging any operations carried out</param>
    /// <returns>SQL Expression with the LENGTH replaced by column length</returns>
    public virtual SqlExpression? Translate(
        SqlExpression? instance,
        MemberInfo member,
        Type returnType,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        // Only string.Length on a string instance is translated. Any other member, or a null
        // instance, returns null so other translators can try.
        if (member.Name == nameof(string.Length) && instance?.Type == typeof(string))
        {
            // LENGTH is typed as long and then converted to the requested return type. Its
            // nullability propagates from the argument, so a NULL string gives NULL rather than 0.
            return _sqlExpressionFactory.Convert(
                _sqlExpressionFactory.Function(
                    "LENGTH",
                    [instance],
                    nullable: true,
                    argumentsPropagateNullability: new[] { true },
                    typeof(long)),
                returnType);
        }

        return null;
    }
}
