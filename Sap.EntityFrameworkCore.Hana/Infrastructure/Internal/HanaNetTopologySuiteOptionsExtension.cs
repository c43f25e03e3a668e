/*
 * Option extension that enables NetTopologySuite spatial support for a DbContext. Applying it
 * registers the Hana NTS services. Validation checks that an explicitly supplied internal service
 * provider contains the spatial type-mapping plugin. Its info object marks it as a non-provider
 * extension that never requires a separate service provider.
 */
#nullable disable

using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Sap.EntityFrameworkCore.Hana.Storage.Internal;

namespace Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

public class HanaNetTopologySuiteOptionsExtension : IDbContextOptionsExtension
{
    public virtual void ApplyServices(IServiceCollection services)
        => services.AddEntityFrameworkHanaNetTopologySuite();

    /// <summary>
    /// Built on the first read of Info and cached for later reads.
    /// </summary>
    private DbContextOptionsExtensionInfo _info;

    public virtual DbContextOptionsExtensionInfo Info
        => _info ??= new ExtensionInfo(this);

    public virtual void Validate(IDbContextOptions options)
    {
        // The check runs only when an internal service provider was set explicitly; otherwise
        // Validate does nothing.
        var internalServiceProvider = options.FindExtension<CoreOptionsExtension>()?.InternalServiceProvider;
        if (internalServiceProvider != null)
        {
            using var scope = internalServiceProvider.CreateScope();
            var typeMappingSourcePlugins = scope.ServiceProvider.GetService<IEnumerable<IRelationalTypeMappingSourcePlugin>>();
            // Comparing with != true treats a null plugin list the same as a list without the Hana
            // NTS plugin, so both cases throw.
            if (typeMappingSourcePlugins?.Any(s => s is HanaNetTopologySuiteTypeMappingSourcePlugin) != true)
            {
                throw new InvalidOperationException("NTSServices missing");
            }
        }
    }

    private sealed class ExtensionInfo : DbContextOptionsExtensionInfo
    {
        public ExtensionInfo(IDbContextOptionsExtension extension)
            : base(extension)
        {
        }

        private new HanaNetTopologySuiteOptionsExtension Extension
            => (HanaNetTopologySuiteOptionsExtension)base.Extension;

        public override bool IsDatabaseProvider => false;

        /// <summary>
        /// A constant hash, together with ShouldUseSameServiceProvider accepting any ExtensionInfo,
        /// means two option sets never get different service providers because of this extension.
        /// </summary>
        public override int GetServiceProviderHashCode() => 0;

        public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other)
            => other is ExtensionInfo;

        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            => debugInfo["Hana:UseNetTopologySuite"] = "1";

        public override string LogFragment
            => "using NetTopologySuite ";
    }
}
