using Microsoft.EntityFrameworkCore.Query;

namespace Sap.EntityFrameworkCore.Hana.Query.Internal;

/// <summary>
///     Translates LINQ operators. Any and All come out as SELECT ... FROM DUMMY WHERE EXISTS (...),
///     which gives no row when the answer is false, so their result may be empty.
/// </summary>
public class HanaQueryableMethodTranslatingExpressionVisitor : RelationalQueryableMethodTranslatingExpressionVisitor
{
    public HanaQueryableMethodTranslatingExpressionVisitor(
        QueryableMethodTranslatingExpressionVisitorDependencies dependencies,
        RelationalQueryableMethodTranslatingExpressionVisitorDependencies relationalDependencies,
        QueryCompilationContext queryCompilationContext)
        : base(dependencies, relationalDependencies, (RelationalQueryCompilationContext)queryCompilationContext)
    {
    }

    protected HanaQueryableMethodTranslatingExpressionVisitor(HanaQueryableMethodTranslatingExpressionVisitor parentVisitor)
        : base(parentVisitor)
    {
    }

    protected override QueryableMethodTranslatingExpressionVisitor CreateSubqueryVisitor()
        => new HanaQueryableMethodTranslatingExpressionVisitor(this);

    protected override ShapedQueryExpression? TranslateAny(ShapedQueryExpression source, System.Linq.Expressions.LambdaExpression? predicate)
        => base.TranslateAny(source, predicate)?.UpdateResultCardinality(ResultCardinality.SingleOrDefault);

    protected override ShapedQueryExpression? TranslateAll(ShapedQueryExpression source, System.Linq.Expressions.LambdaExpression predicate)
        => base.TranslateAll(source, predicate)?.UpdateResultCardinality(ResultCardinality.SingleOrDefault);
}
