namespace Sap.EntityFrameworkCore.Hana.Internal;

/// <summary>
///     Messages of the provider.
/// </summary>
public static class HanaStrings
{
    /// <summary>
    ///     The query needs a CROSS APPLY or OUTER APPLY, which the provider does not translate.
    /// </summary>
    public static string ApplyNotSupported
        => "The query cannot be translated: it needs an APPLY operation (a correlated subquery in the FROM clause), which SAP HANA does not support.";
}
