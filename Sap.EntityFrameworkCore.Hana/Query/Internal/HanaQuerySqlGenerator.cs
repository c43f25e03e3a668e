using System.Data;
using System.Linq.Expressions;
using System.Text.Json;

using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Utilities;

using Sap.EntityFrameworkCore.Hana.Storage.Internal;

using static Microsoft.EntityFrameworkCore.Infrastructure.ExpressionExtensions;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
/// Handle GetSqlGeneratorFactory and other aspects for SQL generation
/// </summary>
/// <remarks>
///     Creates an instance of <see cref="HanaQuerySqlGenerator" />.
/// </remarks>
/// <param name="dependencies">Service dependencies.</param>
public class HanaQuerySqlGenerator(
    QuerySqlGeneratorDependencies dependencies) : QuerySqlGenerator(dependencies)
{
    /// <summary>
    /// Get operator
    /// </summary>
    /// <param name="binaryExpression">Binary SQL Expression used to look for the operator</param>
    /// <returns>Operator string to use</returns>
    protected override string GetOperator(SqlBinaryExpression binaryExpression)
        => binaryExpression is { OperatorType: ExpressionType.Add, Type: var type }
           && type == typeof(string)
            ? " || "
            : base.GetOperator(binaryExpression);
    /// <summary>
    /// Define LIMIT and OFFSET clauses
    /// </summary>
    /// <param name="selectExpression">Current Expression being added to the query</param>
    protected override void GenerateLimitOffset(SelectExpression selectExpression)
    {
        // The paging clause is written only when a limit or an offset exists. With neither set,
        // nothing is appended.
        if (selectExpression.Limit != null || selectExpression.Offset != null)
        {
            Sql.AppendLine()
               .Append("LIMIT ", false);
            // With only an offset, a -1 limit is written using the offset's type mapping, so
            // OFFSET always follows a LIMIT. For example, Skip(10) alone becomes "LIMIT -1 OFFSET
            // 10".
            Visit(selectExpression.Limit ?? new SqlConstantExpression(-1, selectExpression.Offset!.TypeMapping));

            if (selectExpression.Offset != null)
            {
                Sql.Append(" OFFSET ", false);
                Visit(selectExpression.Offset);
            }
        }
    }

    /// <summary>
    /// Generate set operands without wrapping them in derived tables
    /// </summary>
    /// <param name="setOperation">Current Set Operation relevant to the operand</param>
    /// <param name="operand">Operand being evaluated</param>
    protected override void GenerateSetOperationOperand(
        SetOperationBase setOperation,
        SelectExpression operand)
        => Visit(operand);


    private ExistsExpression? _existsAsResult;

    /// <summary>
    /// Notes the EXISTS that a select without tables gives as its only column
    /// </summary>
    /// <param name="selectExpression">Select Expression being generated</param>
    protected override Expression VisitSelect(SelectExpression selectExpression)
    {
        if (selectExpression.Tables.Count == 0 && selectExpression.Projection.Count == 1)
        {
            _existsAsResult = selectExpression.Projection[0].Expression switch
            {
                ExistsExpression exists => exists,
                SqlUnaryExpression { OperatorType: ExpressionType.Not, Operand: ExistsExpression exists } => exists,
                _ => _existsAsResult,
            };
        }

        return base.VisitSelect(selectExpression);
    }

    /// <summary>
    /// Generate the EXISTS clause in the Sql query
    /// </summary>
    /// <param name="existsExpression">Current Exists Expression in the Sql Query</param>
    /// <param name="negated">Indicates if the Exists condition is negated or not</param>
    protected override void GenerateExists(ExistsExpression existsExpression, bool negated)
    {
        // An EXISTS that is the result of a select without tables (top-level Any and All) is
        // written as a select from DUMMY with the EXISTS as its WHERE clause; anywhere else, in a
        // condition or beside other columns, it stands as it is.
        if (existsExpression == _existsAsResult)
        {
            Sql.AppendLine(" 1 AS X FROM DUMMY WHERE ");
        }
        if (negated)
        {
            Sql.Append("NOT ", false);
        }

        Sql.AppendLine("EXISTS (");
        using(Sql.Indent())
        {
            Visit(existsExpression.Subquery);
        }
        Sql.Append(")", false);
    }

    /// <summary>
    /// SQL Query generator override to add boolean type in HanaDB
    /// </summary>
    /// <param name="sqlUnaryExpression">SQL Unary Expression</param>
    protected override Expression VisitSqlUnary(SqlUnaryExpression sqlUnaryExpression)
    {
        Check.NotNull(sqlUnaryExpression, nameof(sqlUnaryExpression));

        // NOT over a bare boolean column is written as "(col = FALSE)" instead of the base unary
        // form.
        if (sqlUnaryExpression.OperatorType == ExpressionType.Not
            && sqlUnaryExpression.Operand.Type == typeof(bool)
            && sqlUnaryExpression.Operand is ColumnExpression columnOperand)
        {
            Sql.Append("(", false);
            // This calls base.VisitColumn so this class's "= TRUE" wrapping is not applied, which
            // would otherwise give "((col = TRUE) = FALSE)".
            base.VisitColumn(columnOperand);
            Sql.Append(" = FALSE)", false);
            return sqlUnaryExpression;
        }

        return base.VisitSqlUnary(sqlUnaryExpression);
    }

    /// <summary>
    /// SQL Query generator override to handle boolean column expressions
    /// </summary>
    protected override Expression VisitColumn(ColumnExpression columnExpression)
    {
        // A boolean column is wrapped as "(col = TRUE)" only under two conditions. The text so far
        // must not end in ORDER BY, GROUP BY or an aggregate opening, and VisitSelect must be the
        // nearest of the four visit methods checked on the call stack.
        if (columnExpression.Type == typeof(bool))
        {
            var queryUpperCase = Sql.ToString().Trim().ToUpperInvariant();
            if (!queryUpperCase.EndsWith("ORDER BY") && !queryUpperCase.EndsWith("GROUP BY")
                && !queryUpperCase.EndsWith("AVERAGE(") && !queryUpperCase.EndsWith("MAX(") && !queryUpperCase.EndsWith("MIN(") && !queryUpperCase.EndsWith("SUM("))
            {
                var stackFrames = new System.Diagnostics.StackTrace();
                int indexVisitSelect = stackFrames.FrameCount;
                int indexVisitProjection = stackFrames.FrameCount;
                int indexVisitSqlUnary = stackFrames.FrameCount;
                int indexVisitSqlFunction = stackFrames.FrameCount;
                // The scan runs from the innermost frame outward and stops at the first matching
                // name. The unmatched indexes stay at FrameCount, so only the method found can
                // compare lower. For example, VisitSelect at frame 5 gives 5 against FrameCount
                // for the others.
                for (int n = 0; n < stackFrames.FrameCount; n++)
                {
                    var frame = stackFrames.GetFrame(n);
                    var method = frame!.GetMethod();
                    if (method!.Name.Equals("VisitSelect"))
                    {
                        indexVisitSelect = n;
                        break;
                    }
                    if (method!.Name.Equals("VisitProjection"))
                    {
                        indexVisitProjection = n;
                        break;
                    }
                    if (method!.Name.Equals("VisitSqlUnary"))
                    {
                        indexVisitSqlUnary = n;
                        break;
                    }
                    if (method!.Name.Equals("VisitSqlFunction"))
                    {
                        indexVisitSqlFunction = n;
                        break;
                    }
                }
                // This is true only when VisitSelect was the first of the four names found.
                if (indexVisitSelect < indexVisitProjection && indexVisitSelect < indexVisitSqlUnary
                    && indexVisitSelect < indexVisitSqlFunction)
                {
                    Sql.Append("(", false);
                    base.VisitColumn(columnExpression);
                    Sql.Append(" = TRUE)", false);
                    return columnExpression;
                }
            }
        }
        return base.VisitColumn(columnExpression);
    }

    /// <summary>
    /// SQL Query generator override to handle boolean binary expressions
    /// </summary>
    protected override Expression VisitSqlBinary(SqlBinaryExpression sqlBinaryExpression)
    {
        // When both sides are bool, the operands skip the column wrapping, so two columns compare
        // as "(a = b)" rather than "((a = TRUE) = (b = TRUE))".
        if (sqlBinaryExpression.Left.Type == typeof(bool) && sqlBinaryExpression.Right.Type == typeof(bool))
        {
            Sql.Append("(", false);
            VisitSqlBinaryBoolOperand(sqlBinaryExpression.Left);
            Sql.Append(GetOperator(sqlBinaryExpression), false);
            VisitSqlBinaryBoolOperand(sqlBinaryExpression.Right);
            Sql.Append(")", false);
            return sqlBinaryExpression;
        }
        return base.VisitSqlBinary(sqlBinaryExpression);
    }

    private void VisitSqlBinaryBoolOperand(SqlExpression operand)
    {
        if (operand is ColumnExpression)
        {
            base.VisitColumn(operand as ColumnExpression);
        }
        else if (operand is SqlConstantExpression)
        {
            // The constant must hold a non-null bool here. It is written as the TRUE or FALSE
            // keyword.
            if ((bool)((operand as SqlConstantExpression)!.Value!))
            {
                Sql.Append("TRUE", false);
            }
            else
            {
                Sql.Append("FALSE", false);
            }
        }
        else
        {
            Visit(operand);
        }
    }

    /// <summary>
    /// Visit and dynamically generate the parameters on the fly
    /// </summary>
    protected override Expression VisitSqlParameter(SqlParameterExpression sqlParameterExpression)
    {
        var str = sqlParameterExpression.Name;
        var currentName = sqlParameterExpression.Name;
        // The placeholder and the parameter name use the numbered name, while the original name is
        // kept as the invariant name. This lets several placeholders take their value from the
        // same query parameter.
        currentName = RenameDuplicateParameter(currentName);
        Sql.AddParameter(
            str,
            Dependencies.SqlGenerationHelper.GenerateParameterName(currentName),
            sqlParameterExpression.TypeMapping,
            sqlParameterExpression.IsNullable,
            ParameterDirection.Input);
        Sql.Append(Dependencies.SqlGenerationHelper.GenerateParameterNamePlaceholder(currentName));
        return sqlParameterExpression;
    }

    /// <summary>
    /// Counts live for the lifetime of this generator instance and are created on first use. The
    /// first use keeps the name, and later uses get a suffix: "p", then "p_1", then "p_2".
    /// </summary>
    private Dictionary<string, int>? _repeatedParamCounts;
    private string RenameDuplicateParameter(string currentName)
    {
        _repeatedParamCounts ??= new Dictionary<string, int>();

        if (!_repeatedParamCounts.TryGetValue(currentName, out var currentCount))
        {
            _repeatedParamCounts[currentName] = 0;
            return currentName;
        }

        currentCount = ++currentCount;
        _repeatedParamCounts[currentName] = currentCount;
        return currentName + "_" + currentCount;
    }

    /// <summary>
    /// Generates SQL for a <see cref="JsonScalarExpression" />.
    /// </summary>
    /// <param name="jsonScalarExpression"> The expression for which to generate SQL. </param>
    /// <returns> The possibly modified expression. </returns>
    protected override Expression VisitJsonScalar(JsonScalarExpression jsonScalarExpression)
    {
        // A JSON-typed result uses JSON_QUERY. Every other scalar uses JSON_VALUE inside a CAST to
        // the store type.
        if (jsonScalarExpression.TypeMapping is HanaJsonTypeMapping)
        {
            Sql.Append("JSON_QUERY(");
        }
        else
        {
            Sql.Append("CAST(JSON_VALUE(");
        }
        
        Visit(jsonScalarExpression.Json);
        Sql.Append(", ");
        GenerateJsonPath(jsonScalarExpression.Path);
        Sql.Append(")");

        // The " AS type)" suffix is appended for every CLR type except JsonElement.
        if (jsonScalarExpression.Type != typeof(JsonElement))
        {
            Sql.Append(" AS ")
                .Append(jsonScalarExpression.TypeMapping.StoreType)
                .Append(")");
        }

        return jsonScalarExpression;
    }
    /// <summary>
    /// This builds a quoted path from '$'. Property "Items" with constant index 2 gives
    /// '$.Items[2]'.
    /// </summary>
    private void GenerateJsonPath(IReadOnlyList<PathSegment> path)
    {
        Sql.Append("'$");

        foreach (var pathSegment in path)
        {
            switch (pathSegment)
            {
                case { PropertyName: string propertyName }:
                    Sql.Append(".").Append(propertyName);
                    break;
                case { ArrayIndex: SqlExpression arrayIndex }:
                    Sql.Append("[");
                    if(arrayIndex is SqlConstantExpression){
                        Visit(arrayIndex);
                    }else{
                        // A non-constant index closes the literal, adds the index cast to text,
                        // then reopens it: '$.Items[' || CAST(@i AS NVARCHAR) || ']'.
                        Sql.Append("' || CAST(");
                        Visit(arrayIndex);
                        Sql.Append(" AS NVARCHAR) || '");
                    }
                    Sql.Append("]");
                    break;
                default:
                    // Segments with neither a property name nor an array index are rejected.
                    throw new ArgumentOutOfRangeException();
            }
        }

        Sql.Append("'");
    }
}
