using System;
using System.Collections.Generic;
using System.Linq;

namespace Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// The items of <paramref name="first"/> whose key is not the key of any item of
    /// <paramref name="second"/>; each key comes back once.
    /// </summary>
    public static IEnumerable<T> ExceptBy<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector) =>
        Enumerable.ExceptBy(first, second.Select(keySelector), keySelector);
}
