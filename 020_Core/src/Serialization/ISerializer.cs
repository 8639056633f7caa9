/*
 * Declares JSON serialization built on Newtonsoft.Json types, with synchronous and Task-returning
 * forms of each call and overloads that take formatting and serializer settings.
 */
using Newtonsoft.Json;

namespace Core.Serialization
{
    public interface ISerializer
    {
        T? Deserialize<T>(string value);

        T? Deserialize<T>(string value, JsonSerializerSettings settings);

        Task<T?> DeserializeAsync<T>(string value);

        Task<T?> DeserializeAsync<T>(string value, JsonSerializerSettings settings);

        string Serialize(object? obj);

        string Serialize(object? obj, Formatting formatting);

        string Serialize(object? obj, Formatting formatting, JsonSerializerSettings settings);

        Task<string> SerializeAsync(object? obj);

        Task<string> SerializeAsync(object? obj, Formatting formatting);

        Task<string> SerializeAsync(object? obj, Formatting formatting, JsonSerializerSettings settings);

        /// <summary>
        /// The Type overloads serve when the target type is known only at runtime.
        /// </summary>
        object? Deserialize(string value, Type type);

        Task<object?> DeserializeAsync(string value, Type type);
    }
}
