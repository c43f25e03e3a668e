/*
 * Turns on NetTopologySuite spatial mapping for a context already configured with UseHana.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Sap.EntityFrameworkCore.Hana.Infrastructure;
using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     Lets a context map NetTopologySuite geometries to spatial columns.
/// </summary>
public static class HanaNetTopologySuiteDbContextOptionsBuilderExtensions
{
    public static HanaDbContextOptionsBuilder UseNetTopologySuite(this HanaDbContextOptionsBuilder optionsBuilder)
    {
        // The HANA builder wraps the core options builder, which holds the extensions.
        var coreOptionsBuilder = ((IRelationalDbContextOptionsBuilderInfrastructure)optionsBuilder).OptionsBuilder;
        // An existing extension is reused, so calling this twice still leaves one.
        var extension = coreOptionsBuilder.Options.FindExtension<HanaNetTopologySuiteOptionsExtension>()
            ?? new HanaNetTopologySuiteOptionsExtension();
        ((IDbContextOptionsBuilderInfrastructure)coreOptionsBuilder).AddOrUpdateExtension(extension);
        // Returns the same builder so calls can chain.
        return optionsBuilder;
    }
}
