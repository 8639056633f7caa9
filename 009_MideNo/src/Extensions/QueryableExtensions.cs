/*
 * Builds an expression tree x => x.A.B at run time from a property name or dotted path. It then
 * wraps the source's expression in a call to the matching Queryable sort method, so the query
 * provider sees the same tree a typed lambda would produce. All four public methods share Sort and
 * differ only in the method name they pass.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Extensions;

/// <summary>
/// Sorting by a property given by its name, or a dotted path of names.
/// </summary>
public static class QueryableExtensions
{
    public static IOrderedQueryable<T> OrderBy<T>(this IQueryable<T> source, string property) =>
        Sort(source, property, nameof(Queryable.OrderBy));

    public static IOrderedQueryable<T> OrderByDescending<T>(this IQueryable<T> source, string property) =>
        Sort(source, property, nameof(Queryable.OrderByDescending));

    public static IOrderedQueryable<T> ThenBy<T>(this IOrderedQueryable<T> source, string property) =>
        Sort(source, property, nameof(Queryable.ThenBy));

    public static IOrderedQueryable<T> ThenByDescending<T>(this IOrderedQueryable<T> source, string property) =>
        Sort(source, property, nameof(Queryable.ThenByDescending));

    private static IOrderedQueryable<T> Sort<T>(IQueryable<T> source, string property, string method)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (string.IsNullOrWhiteSpace(property)) throw new ArgumentNullException(nameof(property));

        // Each name in the path is read from the previous step's type. For "Address.City", body
        // becomes x.Address, then x.Address.City, and body.Type is City's type.
        var parameter = Expression.Parameter(typeof(T), "x");
        // Property names are matched without regard to case; an unknown name throws ArgumentException.
        var body = property.Split('.').Aggregate((Expression)parameter, Expression.PropertyOrField);
        var selector = Expression.Lambda(body, parameter);
        // The generic arguments are T and the key type taken from the last member. Quote passes
        // the lambda as an expression, not a delegate.
        var call = Expression.Call(typeof(Queryable), method, new[] { typeof(T), body.Type },
            source.Expression, Expression.Quote(selector));

        // The provider builds a new query from the call, and nothing runs until it is enumerated.
        return (IOrderedQueryable<T>)source.Provider.CreateQuery<T>(call);
    }
}
