/*
 * Adds the services that map NetTopologySuite geometry types to store types.
 */
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NetTopologySuite;
using Sap.EntityFrameworkCore.Hana.Storage.Internal;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
///     Registers the NetTopologySuite type mappings.
/// </summary>
public static class HanaNetTopologySuiteServiceCollectionExtensions
{
    public static IServiceCollection AddEntityFrameworkHanaNetTopologySuite(this IServiceCollection serviceCollection)
    {
        // TryAdd keeps any geometry services instance registered before this call.
        serviceCollection.TryAddSingleton(NtsGeometryServices.Instance);
        // TryAddEnumerable adds the plugin beside other type-mapping plugins, but only once
        // however often this runs.
        serviceCollection.TryAddEnumerable(
            ServiceDescriptor.Singleton<IRelationalTypeMappingSourcePlugin, HanaNetTopologySuiteTypeMappingSourcePlugin>());
        return serviceCollection;
    }
}
