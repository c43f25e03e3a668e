using System.Diagnostics.CodeAnalysis;

namespace Microsoft.EntityFrameworkCore.Utilities;

/// <summary>
///     Argument checks; EF Core's own copy is internal to its assemblies.
/// </summary>
internal static class Check
{
    public static T NotNull<T>([NotNull] T? value, string parameterName)
        => value ?? throw new ArgumentNullException(parameterName);
}
