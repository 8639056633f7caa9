/*
 * Obtains the closed generic Enumerable.Any(source, predicate) MethodInfo for an element type. It
 * reads the call target out of a lambda that invokes Any, so no overload search by name over
 * Enumerable is needed.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Core.Filter
{
    public static class MethodInfoExtensions
    {
        [NotNull]
        public static MethodInfo GetAnyMethod<TElement>()
        {
            // The predicate's result is never used; it only makes the lambda pick the Any overload
            // that takes a predicate.
            Func<TElement, bool> fakeKeySelector = element => false;
            Expression<Func<IEnumerable<TElement>, bool>> expression = list => list.Any(fakeKeySelector);
            var body = expression.Body as MethodCallExpression;
            return body.Method;
        }

        [NotNull]
        public static MethodInfo GetAnyMethod([NotNull] Type elementType)
        {
            // The empty type array selects the parameterless generic overload above, not this one,
            // which takes a Type. That overload is then closed over elementType and invoked by
            // reflection.
            return typeof (MethodInfoExtensions).GetMethod("GetAnyMethod", new Type[] {})
                .MakeGenericMethod(elementType)
                .Invoke(null, new object[] {}) as MethodInfo;
        }
    }
}
