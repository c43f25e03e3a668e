using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Translates expressions inside queries to SQL expressions.
/// </summary>
public class HanaSqlTranslatingExpressionVisitor(
    RelationalSqlTranslatingExpressionVisitorDependencies dependencies,
    QueryCompilationContext queryCompilationContext,
    QueryableMethodTranslatingExpressionVisitor queryableMethodTranslatingExpressionVisitor)
    : RelationalSqlTranslatingExpressionVisitor(dependencies, queryCompilationContext, queryableMethodTranslatingExpressionVisitor);
