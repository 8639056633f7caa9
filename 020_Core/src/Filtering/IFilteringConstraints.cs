/*
 * Declares a filter that gathers predicates through And and Or and compiles them into one
 * expression.
 */
using System;
using System.Linq.Expressions;

namespace Core.Filtering
{
    public interface IFilteringConstraints
    {
        Expression<Func<T, bool>> Compile<T>();

        void And<T>(Expression<Func<T, bool>> expression);

        void Or<T>(Expression<Func<T, bool>> expression);
    }
}
