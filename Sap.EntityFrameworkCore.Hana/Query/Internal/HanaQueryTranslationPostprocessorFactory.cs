using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Factory for <see cref="HanaQueryTranslationPostprocessor" /> instances.
/// </summary>
public class HanaQueryTranslationPostprocessorFactory(
    QueryTranslationPostprocessorDependencies dependencies,
    RelationalQueryTranslationPostprocessorDependencies relationalDependencies)
    : IQueryTranslationPostprocessorFactory
{
    /// <summary>
    ///     Dependencies for this service.
    /// </summary>
    protected virtual QueryTranslationPostprocessorDependencies Dependencies { get; } = dependencies;

    /// <summary>
    ///     Dependencies for this service.
    /// </summary>
    protected virtual RelationalQueryTranslationPostprocessorDependencies RelationalDependencies { get; } = relationalDependencies;

    /// <summary>
    ///     Create a new instance of the querypostprocessor based on queryCompilationContext
    /// </summary>
    /// <param name="queryCompilationContext">current query compilation context</param>
    /// <returns>new QueryTranslationPostprocessor instance</returns>
    public virtual QueryTranslationPostprocessor Create(
        QueryCompilationContext queryCompilationContext)
        => new HanaQueryTranslationPostprocessor(Dependencies, RelationalDependencies, queryCompilationContext);
}
