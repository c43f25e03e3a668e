/*
 * Registers SAP HANA as the context's provider with a connection string, and hands optional
 * provider settings to a callback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Sap.EntityFrameworkCore.Hana.Infrastructure;
using Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
///     Configures a context to use SAP HANA.
/// </summary>
public static class HanaDbContextOptionsBuilderExtensions
{
    public static DbContextOptionsBuilder UseHana(
        this DbContextOptionsBuilder optionsBuilder,
        string connectionString,
        Action<HanaDbContextOptionsBuilder>? hanaOptionsAction = null)
    {
        // An extension already on the builder is reused, so its earlier settings survive.
        // WithConnectionString returns a changed copy typed as the relational base, hence the
        // cast.
        var extension = (HanaOptionsExtension)(optionsBuilder.Options.FindExtension<HanaOptionsExtension>() ?? new HanaOptionsExtension())
            .WithConnectionString(connectionString);
        ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(extension);
        hanaOptionsAction?.Invoke(new HanaDbContextOptionsBuilder(optionsBuilder));
        return optionsBuilder;
    }
}
