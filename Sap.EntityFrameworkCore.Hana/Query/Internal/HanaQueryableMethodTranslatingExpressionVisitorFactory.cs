using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Factory for <see cref="HanaQueryableMethodTranslatingExpressionVisitor" /> instances.
/// </summary>
public class HanaQueryableMethodTranslatingExpressionVisitorFactory(
    QueryableMethodTranslatingExpressionVisitorDependencies dependencies,
    RelationalQueryableMethodTranslatingExpressionVisitorDependencies relationalDependencies)
    : IQueryableMethodTranslatingExpressionVisitorFactory
{
    /// <summary>
    ///     Dependencies for this service.
    /// </summary>
    protected virtual QueryableMethodTranslatingExpressionVisitorDependencies Dependencies { get; } = dependencies;

    /// <summary>
    ///     Relational Dependencies for this service.
    /// </summary>
    protected virtual RelationalQueryableMethodTranslatingExpressionVisitorDependencies RelationalDependencies { get; } =
        relationalDependencies;

    /// <summary>
    ///     Creates a new Visitor with the given context.
    /// </summary>
    /// <param name="queryCompilationContext">Current query compilation context</param>
    /// <returns>A new QueryableMethodTranslatingExpressionVisitor</returns>
    public virtual QueryableMethodTranslatingExpressionVisitor Create(QueryCompilationContext queryCompilationContext)
        => new HanaQueryableMethodTranslatingExpressionVisitor(
            Dependencies,
            RelationalDependencies,
            queryCompilationContext);
}
