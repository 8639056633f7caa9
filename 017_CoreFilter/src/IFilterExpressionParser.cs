using System;
using System.Linq.Expressions;

namespace Core.Filter
{
    /// <summary>
    /// Turns filter text into a predicate over T.
    /// </summary>
    public interface IFilterExpressionParser
    {
        Expression<Func<T, bool>> ParseFilter<T>(string filter, bool ignoreCase);
    }
}
