using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     The member translators of the provider, ahead of the relational ones.
/// </summary>
public class HanaMemberTranslatorProvider : RelationalMemberTranslatorProvider
{
    public HanaMemberTranslatorProvider(RelationalMemberTranslatorProviderDependencies dependencies)
        : base(dependencies)
        => AddTranslators([new HanaStringMemberTranslator(dependencies.SqlExpressionFactory)]);
}
