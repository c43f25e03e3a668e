/*
 * Registers design-time services that let scaffolding map NetTopologySuite spatial types and
 * generate code for them.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NetTopologySuite;
using Sap.EntityFrameworkCore.Hana.Scaffolding.Internal;
using Sap.EntityFrameworkCore.Hana.Storage.Internal;

namespace Sap.EntityFrameworkCore.Hana.Design.Internal;

public class HanaNetTopologySuiteDesignTimeServices : IDesignTimeServices
{
    /// <summary>
    /// AddSingleton appends, so each plugin is added alongside any already registered.
    /// TryAddSingleton keeps an existing NtsGeometryServices registration and adds the shared
    /// instance only when there is none.
    /// </summary>
    public virtual void ConfigureDesignTimeServices(IServiceCollection serviceCollection)
        => serviceCollection
            .AddSingleton<IRelationalTypeMappingSourcePlugin, HanaNetTopologySuiteTypeMappingSourcePlugin>()
            .AddSingleton<IProviderCodeGeneratorPlugin, HanaNetTopologySuiteCodeGeneratorPlugin>()
            .TryAddSingleton(NtsGeometryServices.Instance);
}
