/*
 * Converts a filter, given as a parameter object, a string or a lambda, into FilteringConstraints.
 * The overloads that take TIn and TOut return constraints typed on TOut.
 */
using System;
using System.Linq.Expressions;
using Core.Filtering;

namespace Core.Api.Controllers.Query
{
    public interface IFilterParser
    {
        FilteringConstraints<T> Parse<T>(IFilterParameters filter);
        FilteringConstraints<TOut> Parse<TIn, TOut>(IFilterParameters filter);
        FilteringConstraints<T> Parse<T>(string filter);
        FilteringConstraints<TOut> Parse<TIn, TOut>(string filter);
        FilteringConstraints<T> Parse<T>(Expression<Func<T, bool>> filter);
    }
}
