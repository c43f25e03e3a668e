/*
 * Carries a context's SAP HANA settings and registers the provider's services for it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Sap.EntityFrameworkCore.Hana.Infrastructure.Internal;

/// <summary>
///     The options of a context that uses the SAP HANA provider.
/// </summary>
public class HanaOptionsExtension : RelationalOptionsExtension
{
    /// <summary>
    /// Built on first read of Info.
    /// </summary>
    private DbContextOptionsExtensionInfo? _info;

    public HanaOptionsExtension()
    {
    }

    /// <summary>
    /// Used by Clone; the base copies the relational settings, such as the connection string.
    /// </summary>
    protected HanaOptionsExtension(HanaOptionsExtension copyFrom)
        : base(copyFrom)
    {
    }

    public override DbContextOptionsExtensionInfo Info
        => _info ??= new ExtensionInfo(this);

    /// <summary>
    /// The base's With methods change a clone made here, leaving this instance as it is.
    /// </summary>
    protected override RelationalOptionsExtension Clone()
        => new HanaOptionsExtension(this);

    public override void ApplyServices(IServiceCollection services)
        => services.AddEntityFrameworkHana();

    private sealed class ExtensionInfo(IDbContextOptionsExtension extension) : RelationalExtensionInfo(extension)
    {
        public override bool IsDatabaseProvider => true;

        public override string LogFragment => "using SAP HANA ";

        /// <summary>
        /// Adds no entries to the debug information.
        /// </summary>
        public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
        {
        }
    }
}
