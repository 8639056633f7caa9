using Newtonsoft.Json.Serialization;
using System;
using System.Linq;

namespace Hal.Extensions
{
    /// <summary>
    /// Lets the converter read attributes such as [Embedded] from a contract property.
    /// </summary>
    public static class JsonPropertyExtensions
    {
        /// <summary>
        /// Attempts to retrieve a custom attribute from the supplied <see cref="JsonProperty"/>.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="Attribute"/> to retrieve.</typeparam>
        /// <param name="source">The <see cref="JsonProperty"/> to retrieve the custom attribute from.</param>
        /// <returns>Returns the first instance of the requested custom attribute found on the <see cref="JsonProperty"/>.</returns>
        public static T? GetCustomAttribute<T>(this JsonProperty source) where T : Attribute
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Inherited attributes are included. When several match, the first one returned is
            // used.
            return (T?)source.AttributeProvider!.GetAttributes(typeof(T), true).FirstOrDefault();
        }
    }
}
