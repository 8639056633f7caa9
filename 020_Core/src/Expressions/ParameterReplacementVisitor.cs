/*
 * Rewrites an expression tree, swapping each parameter found in the map for its mapped parameter;
 * a null map is treated as empty.
 */
using System.Linq.Expressions;

namespace Core.Expressions;

public class ParameterReplacementVisitor : ExpressionVisitor
{
    private readonly Dictionary<ParameterExpression, ParameterExpression> _map;

    internal ParameterReplacementVisitor(Dictionary<ParameterExpression, ParameterExpression> map)
    {
        _map = map ?? [];
    }

    protected override Expression VisitParameter(ParameterExpression p) {

        if (_map.TryGetValue(p, out var replacement)) { 
            p = replacement;
        }

        return base.VisitParameter(p);
    }

}
