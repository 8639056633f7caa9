using System.Collections.Generic;

namespace Extensions;

public static class IDictionaryExtensions
{
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
        TValue defaultValue = default) =>
        key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;

    /// <summary>
    /// The value under the key; a missing one is stored as <paramref name="defaultValue"/> first.
    /// </summary>
    public static TValue GetValueOrLoadDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
        TValue defaultValue)
    {
        if (dictionary.TryGetValue(key, out var value))
            return value;

        dictionary[key] = defaultValue;
        return defaultValue;
    }
}
