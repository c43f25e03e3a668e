using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Factory for <see cref="HanaQuerySqlGenerator" /> instances.
/// </summary>
public class HanaQuerySqlGeneratorFactory(
    QuerySqlGeneratorDependencies dependencies) : IQuerySqlGeneratorFactory
{
    /// <summary>
    ///     Dependencies for this service.
    /// </summary>
    protected virtual QuerySqlGeneratorDependencies Dependencies { get; } = dependencies;

    /// <summary>
    ///     Creates a new Query SQL Generator with embedded parameters.
    /// </summary>
    /// <returns>A new HanaQuerySqlGenerator to be used</returns>
    public virtual QuerySqlGenerator Create()
        => new HanaQuerySqlGenerator(Dependencies);
}
