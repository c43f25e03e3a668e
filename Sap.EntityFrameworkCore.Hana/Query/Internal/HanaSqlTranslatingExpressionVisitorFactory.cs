using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Factory for <see cref="HanaSqlTranslatingExpressionVisitor" /> instances.
/// </summary>
public class HanaSqlTranslatingExpressionVisitorFactory(
    RelationalSqlTranslatingExpressionVisitorDependencies dependencies)
    : IRelationalSqlTranslatingExpressionVisitorFactory
{
    /// <summary>
    ///     Dependencies for this service.
    /// </summary>
    protected virtual RelationalSqlTranslatingExpressionVisitorDependencies Dependencies { get; } = dependencies;

    /// <summary>
    ///     Create a new SQL translating expression visitor based on queryCompilationContext
    /// </summary>
    /// <param name="queryCompilationContext">current query compilation context</param>
    /// <param name="queryableMethodTranslatingExpressionVisitor">The queryable method translating expression visitor in use</param>
    /// <returns>A HanaSqlTranslatingExpressionVisitor instance</returns>
    public virtual RelationalSqlTranslatingExpressionVisitor Create(
        QueryCompilationContext queryCompilationContext,
        QueryableMethodTranslatingExpressionVisitor queryableMethodTranslatingExpressionVisitor)
        => new HanaSqlTranslatingExpressionVisitor(
            Dependencies,
            queryCompilationContext,
            queryableMethodTranslatingExpressionVisitor);
}
