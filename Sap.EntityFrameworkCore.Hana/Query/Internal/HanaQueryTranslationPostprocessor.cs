using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;

using Sap.EntityFrameworkCore.Hana.Internal;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;


/// <summary>
/// PostProcessor rejects queries that use APPLY
/// </summary>
/// <remarks>
///     Creates an instance of the <see cref="HanaQueryTranslationPostprocessor" /> class.
/// </remarks>
/// <param name="dependencies"> Parameter object containing dependencies for this service. </param>
/// <param name="relationalDependencies"> Parameter object containing dependencies for this service. </param>
/// <param name="queryCompilationContext"> The context for the query being compiled. </param>
public class HanaQueryTranslationPostprocessor(
    QueryTranslationPostprocessorDependencies dependencies,
    RelationalQueryTranslationPostprocessorDependencies relationalDependencies,
    QueryCompilationContext queryCompilationContext)
    : RelationalQueryTranslationPostprocessor(dependencies, relationalDependencies, (RelationalQueryCompilationContext)queryCompilationContext)
{
    /// <summary>
    /// One visitor instance serves every Process call. It keeps no state between calls.
    /// </summary>
    private readonly ApplyValidatingVisitor _applyValidator = new();

    /// <summary>
    /// Process the Expression Query
    /// </summary>
    /// <param name="query">Query Expression to be processed</param>
    /// <returns>Processed Expression</returns>
    public override Expression Process(Expression query)
    {
        // Validation runs on the output of base processing. Only APPLY expressions still present
        // after relational postprocessing cause rejection.
        var modified = base.Process(query);
        _applyValidator.Visit(modified);
        return modified;
    }

    private sealed class ApplyValidatingVisitor : ExpressionVisitor
    {
        protected override Expression VisitExtension(Expression extensionExpression)
        {
            // The query expression and the shaper are visited explicitly, so both parts of a
            // shaped query are checked.
            if (extensionExpression is ShapedQueryExpression shapedQueryExpression)
            {
                Visit(shapedQueryExpression.QueryExpression);
                Visit(shapedQueryExpression.ShaperExpression);

                return extensionExpression;
            }

            // Any CROSS APPLY or OUTER APPLY among a select's tables aborts translation with
            // InvalidOperationException. Other selects fall through to base visiting.
            if (extensionExpression is SelectExpression selectExpression
                && selectExpression.Tables.Any(t => t is CrossApplyExpression || t is OuterApplyExpression))
            {
                throw new InvalidOperationException(HanaStrings.ApplyNotSupported);
            }

            return base.VisitExtension(extensionExpression);
        }
    }
}
