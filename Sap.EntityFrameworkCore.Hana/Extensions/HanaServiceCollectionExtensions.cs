/*
 * Registers the provider's implementations of EF Core's relational services, then fills the
 * remaining ones with the relational and core defaults.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Conventions.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Update;
using Sap.EntityFrameworkCore.Hana.Diagnostics.Internal;
using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;
using Sap.EntityFrameworkCore.Hana.Metadata.Conventions;
using Sap.EntityFrameworkCore.Hana.Query.Internal;
using Sap.EntityFrameworkCore.Hana.Storage.Internal;
using Sap.EntityFrameworkCore.Hana.Update.Internal;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
///     Registers the SAP HANA provider's services, the first commit's query classes among them, in
///     EF Core's place.
/// </summary>
public static class HanaServiceCollectionExtensions
{
    /// <summary>
    /// Called by the options extension when a context's internal service provider is built, and by
    /// the design-time services.
    /// </summary>
    public static IServiceCollection AddEntityFrameworkHana(this IServiceCollection serviceCollection)
    {
        // Each TryAdd registers only if no implementation is there yet, so a service the
        // application registered first wins. The provider's entries must come before
        // TryAddCoreServices: that call try-adds the relational and core defaults, and if it ran
        // first every provider TryAdd would have no effect. DatabaseProvider over
        // HanaOptionsExtension marks contexts carrying that extension as using this provider.
        new EntityFrameworkRelationalServicesBuilder(serviceCollection)
            .TryAdd<LoggingDefinitions, HanaLoggingDefinitions>()
            .TryAdd<IDatabaseProvider, DatabaseProvider<HanaOptionsExtension>>()
            .TryAdd<IRelationalTypeMappingSource, HanaTypeMappingSource>()
            .TryAdd<ISqlGenerationHelper, HanaSqlGenerationHelper>()
            .TryAdd<IRelationalConnection, HanaRelationalConnection>()
            .TryAdd<IUpdateSqlGenerator, HanaUpdateSqlGenerator>()
            .TryAdd<IModificationCommandBatchFactory, HanaModificationCommandBatchFactory>()
            .TryAdd<IProviderConventionSetBuilder, HanaConventionSetBuilder>()
            .TryAdd<IQuerySqlGeneratorFactory, HanaQuerySqlGeneratorFactory>()
            .TryAdd<IRelationalQueryStringFactory, HanaQueryStringFactory>()
            .TryAdd<IQueryTranslationPostprocessorFactory, HanaQueryTranslationPostprocessorFactory>()
            .TryAdd<IQueryableMethodTranslatingExpressionVisitorFactory, HanaQueryableMethodTranslatingExpressionVisitorFactory>()
            .TryAdd<IRelationalSqlTranslatingExpressionVisitorFactory, HanaSqlTranslatingExpressionVisitorFactory>()
            .TryAdd<IMemberTranslatorProvider, HanaMemberTranslatorProvider>()
            .TryAddCoreServices();
        // Returns the collection for chaining.
        return serviceCollection;
    }
}
