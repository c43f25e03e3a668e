using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;

namespace Sap.EntityFrameworkCore.Hana.Metadata.Conventions;

/// <summary>
///     The model conventions of the provider: the relational ones.
/// </summary>
public class HanaConventionSetBuilder(
    ProviderConventionSetBuilderDependencies dependencies,
    RelationalConventionSetBuilderDependencies relationalDependencies)
    : RelationalConventionSetBuilder(dependencies, relationalDependencies);
