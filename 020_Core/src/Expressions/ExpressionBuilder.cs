/*
 * Combines two predicate lambdas into one, such as And or Or filters. Compose rebinds the second
 * lambda's parameters to the first's by position through ParameterReplacementVisitor, then merges
 * both bodies under the first lambda's parameters.
 */
using System.Linq.Expressions;

namespace Core.Expressions;

public static class ExpressionBuilder {

    public static Expression<T> Compose<T>(this Expression<T> source, Expression<T> expression, Func<Expression, Expression, Expression> mergeFunc) {

        if (source == null) { 
            throw new ArgumentNullException(nameof(source));
        }

        if (expression == null) {
            throw new ArgumentNullException(nameof(expression));
        }

        if (mergeFunc == null) {
            throw new ArgumentNullException(nameof(mergeFunc));
        }

        // Two separate lambdas never share ParameterExpression objects, even with equal names, so
        // without this map the merged body would use unbound parameters. The second lambda needs
        // at least as many parameters as the source, or the index lookup throws.
        Dictionary<ParameterExpression, ParameterExpression> map = source.Parameters.Select((parameter, index) => new { sourceParameter = parameter, expressionParameter = expression.Parameters[index] }).ToDictionary(p => p.expressionParameter, p => p.sourceParameter);

        Expression body = expression.Body.ReplaceParameters(map);

        return Expression.Lambda<T>(mergeFunc(source.Body, body), source.Parameters);
    }

    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> source, Expression<Func<T, bool>> expression) {
        
        if (source == null) { 
            throw new ArgumentNullException(nameof(source));
        }

        if (expression == null) { 
            throw new ArgumentNullException(nameof(expression));
        }

        // Expression.And and Expression.Or build non-short-circuiting nodes: x => x.A > 1 combined
        // with y => y.B yields x => (x.A > 1) And x.B.
        return source.Compose(expression, Expression.And);
    }

    public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> source, Expression<Func<T, bool>> expression) {

        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (expression == null) {
            throw new ArgumentNullException(nameof(expression));
        }

        return source.Compose(expression, Expression.Or);
    }

    public static Expression ReplaceParameters(this Expression source, Dictionary<ParameterExpression, ParameterExpression> map) {

        if (source == null) { 
            throw new ArgumentNullException(nameof(source));
        }

        if (map == null) { 
            throw new ArgumentNullException(nameof(map));
        }

        return new ParameterReplacementVisitor(map).Visit(source);
    }

}
