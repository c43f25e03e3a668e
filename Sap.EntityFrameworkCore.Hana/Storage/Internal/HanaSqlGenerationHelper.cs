using Microsoft.EntityFrameworkCore.Storage;

namespace Sap.EntityFrameworkCore.Hana.Storage.Internal;

/// <summary>
///     Parameters are written as :name in the SQL; the HanaParameter carries the bare name, which
///     the driver matches against the names in the statement.
/// </summary>
public class HanaSqlGenerationHelper(RelationalSqlGenerationHelperDependencies dependencies)
    : RelationalSqlGenerationHelper(dependencies)
{
    public override string GenerateParameterName(string name)
        => name;

    public override void GenerateParameterName(System.Text.StringBuilder builder, string name)
        => builder.Append(name);

    public override string GenerateParameterNamePlaceholder(string name)
        => ":" + name;

    public override void GenerateParameterNamePlaceholder(System.Text.StringBuilder builder, string name)
        => builder.Append(':').Append(name);
}
