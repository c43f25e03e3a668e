using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.Extensions.DependencyInjection;
using Sap.EntityFrameworkCore.Hana.Design.Internal;
using Sap.EntityFrameworkCore.Hana.Scaffolding.Internal;

[assembly: DesignTimeProviderServices("Sap.EntityFrameworkCore.Hana.Design.Internal.HanaDesignTimeServices")]

namespace Sap.EntityFrameworkCore.Hana.Design.Internal;

/// <summary>
///     The services EF Core's design-time tools (dotnet ef) use with the provider: the code
///     generator of the connection call and the reader of an existing database.
/// </summary>
public class HanaDesignTimeServices : IDesignTimeServices
{
    public virtual void ConfigureDesignTimeServices(IServiceCollection serviceCollection)
    {
        serviceCollection.AddEntityFrameworkHana();
        new EntityFrameworkRelationalDesignServicesBuilder(serviceCollection)
            .TryAdd<IProviderConfigurationCodeGenerator, HanaCodeGenerator>()
            .TryAdd<IDatabaseModelFactory, HanaDatabaseModelFactory>()
            .TryAddCoreServices();
    }
}
