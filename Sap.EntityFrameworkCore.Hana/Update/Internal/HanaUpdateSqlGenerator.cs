using System.Text;
using Microsoft.EntityFrameworkCore.Update;

namespace Sap.EntityFrameworkCore.Hana.Update.Internal;

/// <summary>
///     The server has no RETURNING: a statement that must read values back is followed by its
///     SELECT between the return markers that HanaCommand.ExecuteReader understands. HanaCommand
///     runs the statement, then the SELECT, or answers SELECT ::ROWCOUNT FROM DUMMY with the rows
///     the statement changed.
/// </summary>
public class HanaUpdateSqlGenerator(UpdateSqlGeneratorDependencies dependencies) : UpdateAndSelectSqlGenerator(dependencies)
{
    private const string ReturnBegin = "<EFCORE_RETURN_SQL_BEGIN>";
    private const string ReturnEnd = "<EFCORE_RETURN_SQL_END>";

    protected override ResultSetMapping AppendSelectAffectedCommand(
        StringBuilder commandStringBuilder,
        string name,
        string? schema,
        IReadOnlyList<IColumnModification> readOperations,
        IReadOnlyList<IColumnModification> conditionOperations,
        int commandPosition)
    {
        var select = new StringBuilder();
        var mapping = base.AppendSelectAffectedCommand(select, name, schema, readOperations, conditionOperations, commandPosition);
        commandStringBuilder.Append(ReturnBegin)
            .Append(select.ToString().Trim().TrimEnd(SqlGenerationHelper.StatementTerminator.ToCharArray()))
            .AppendLine(ReturnEnd);
        return mapping;
    }

    protected override ResultSetMapping AppendSelectAffectedCountCommand(
        StringBuilder commandStringBuilder,
        string name,
        string? schema,
        int commandPosition)
    {
        commandStringBuilder.Append(ReturnBegin).Append("SELECT ::ROWCOUNT FROM DUMMY").AppendLine(ReturnEnd);
        return ResultSetMapping.LastInResultSet | ResultSetMapping.ResultSetWithRowsAffectedOnly;
    }

    protected override void AppendRowsAffectedWhereCondition(StringBuilder commandStringBuilder, int expectedRowsAffected)
        => commandStringBuilder.Append("::ROWCOUNT = ").Append(expectedRowsAffected);

    protected override void AppendIdentityWhereCondition(StringBuilder commandStringBuilder, IColumnModification columnModification)
    {
        SqlGenerationHelper.DelimitIdentifier(commandStringBuilder, columnModification.ColumnName);
        commandStringBuilder.Append(" = CURRENT_IDENTITY_VALUE()");
    }
}
