using System;
using System.Reflection;

namespace Predictor.Extensions
{
    /// <summary>
    /// Reference types other than string count as complex. Value types, including nullable ones, do
    /// not.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// A null type throws instead of returning false.
        /// </summary>
        public static bool IsComplexType(this Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // string is a class but is treated like a simple value
            if (type == typeof(string))
            {
                return false;
            }

            return !type.GetTypeInfo().IsValueType;
        }
    }
}
