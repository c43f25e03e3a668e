/*
 * Scaffolding asks this plugin for provider options and gets back a call to UseNetTopologySuite on
 * the HANA options builder. The method behind that call is found once, by reflection, when the
 * type loads.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Sap.EntityFrameworkCore.Hana.Infrastructure;

namespace Sap.EntityFrameworkCore.Hana.Scaffolding.Internal;

/// <summary>
///     Adds UseNetTopologySuite() to the provider options of a scaffolded context.
/// </summary>
public class HanaNetTopologySuiteCodeGeneratorPlugin : ProviderCodeGeneratorPlugin
{
    /// <summary>
    /// The lookup matches by name and by a single HanaDbContextOptionsBuilder parameter, so
    /// renaming the extension or changing its parameters breaks it.
    /// </summary>
    private static readonly MethodInfo s_useNetTopologySuite
        = typeof(HanaNetTopologySuiteDbContextOptionsBuilderExtensions).GetRuntimeMethod(
            nameof(HanaNetTopologySuiteDbContextOptionsBuilderExtensions.UseNetTopologySuite),
            [typeof(HanaDbContextOptionsBuilder)])!;

    public override MethodCallCodeFragment GenerateProviderOptions()
        => new(s_useNetTopologySuite);
}
