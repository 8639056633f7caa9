/*
 * Decrypts protected values in an options object as a post-configure step for one named options
 * instance. The base post-configure class calls DecryptOptions with the service provider given to
 * the constructor. Types that carry SecuredAttribute and implement ICustomSecured receive a
 * decrypting delegate through Unprotect. Other types are scanned by reflection for secured
 * properties, each paired with a key name. Every value found is decrypted by IEncryptionService
 * with the keys of the CryptographyKeyOptions registered under that key name. Each decrypted
 * string is converted back to the value's original type with Convert.ChangeType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Extensions.Cryptography.Attributes;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Extensions.Cryptography.Configuration
{
    public class SecuredOptions<TOptions> : PostConfigureOptions<TOptions, IServiceProvider>
        where TOptions : class
    {
        /// <summary>
        /// The provider passed here becomes the dependency handed to DecryptOptions, so each
        /// decryption pass creates its own scope from it.
        /// </summary>
        public SecuredOptions(string name, IServiceProvider serviceProvider) : base(name, serviceProvider,
            DecryptOptions)
        { }

        /// <summary>
        /// IOptionsSnapshot is a scoped service, which is why the caller passes a scope and not the
        /// root provider. A named instance with no keys, for example key name "Payments" with Keys
        /// null or empty, falls back to the default instance from Value. That fallback is returned
        /// without checking its keys, and only a null result throws MissingKeyException.
        /// </summary>
        private static CryptographyKeyOptions GetCryptographyOptions(IServiceScope scope, string keyName)
        {
            IOptionsSnapshot<CryptographyKeyOptions>? keyOptions =
                scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<CryptographyKeyOptions>>();
            CryptographyKeyOptions? cryptographyOptions = keyOptions.Get(keyName);

            if (cryptographyOptions == null || cryptographyOptions.Keys?.Any() != true)
            {
                // Falls back to NullLogger, so the warning and error calls still work when no
                // logging is registered.
                ILogger<SecuredOptions<TOptions>>? logger =
                    scope.ServiceProvider.GetService<ILogger<SecuredOptions<TOptions>>>() ??
                    NullLogger<SecuredOptions<TOptions>>.Instance;
                logger.LogWarning("Cryptography options for key name '{keyName}' was not found.  Trying default...",
                    keyName);

                cryptographyOptions = keyOptions.Value;

                if (cryptographyOptions == null)
                {
                    logger.LogError("No cryptography options for key name '{keyName}' or default have been configured.",
                        keyName);

                    throw new MissingKeyException($"Key '{keyName}' has not been configured.");
                }
            }

            return cryptographyOptions;
        }

        /// <summary>
        /// The options instance is changed in place, and nothing is returned.
        /// </summary>
        private static void DecryptOptions(TOptions options, IServiceProvider serviceProvider)
        {
            Type type = options.GetType();

            // Both the attribute and the interface are required here, and a type with only one of
            // them takes the reflection path below.
            if (IsCustomSecured(type) && options is ICustomSecured securedOptions)
            {
                // Without an attribute key name this uses Options.DefaultName, so the default key
                // options instance is looked up.
                string keyName = GetKeyName(type);
                using IServiceScope scope = serviceProvider.CreateScope();
                IEncryptionService? encryptionService =
                    scope.ServiceProvider.GetService<IEncryptionService>();
                CryptographyKeyOptions cryptographyOptions = GetCryptographyOptions(scope, keyName);
                // The delegate decrypts value.ToString() with every configured key value as an
                // array, and the options object decides which members it passes in.
                securedOptions.Unprotect(value => encryptionService.Decrypt(value.ToString(),
                                                                            cryptographyOptions.Keys.Values
                                                                                               .ToArray()));

                // Returning here keeps a custom-secured object from also being decrypted by the
                // reflection path.
                return;
            }

            IList<(PropertyInfo property, string keyName)> properties = GetAllSecuredProperties(type);

            // When no property qualifies, no scope is created and no services are resolved.
            if (!properties.Any())
            {
                return;
            }

            using IServiceScope scope1 = serviceProvider.CreateScope();
            IEncryptionService? encryptionService1 = scope1.ServiceProvider.GetService<IEncryptionService>();

            foreach ((PropertyInfo property, string keyName) in properties)
            {
                // Key options are resolved for each property because properties may name different
                // keys.
                CryptographyKeyOptions cryptographyOptions = GetCryptographyOptions(scope1, keyName);
                ParameterInfo[] parameters = property.GetIndexParameters();

                // A property with one index parameter is an indexer, so the options object is
                // itself a collection and its elements are decrypted, not the property.
                if (parameters.Length == 1)
                {
                    // The parameter name "key" matches the dictionary indexer's parameter.
                    if (typeof(IDictionary).IsAssignableFrom(type) && parameters.First().Name == "key" &&
                        options is IDictionary dictionary)
                    {
                        ICollection keys = dictionary.Keys;
                        // New values are gathered first and written afterwards, because assigning
                        // through the indexer while enumerating Keys would invalidate the
                        // enumeration.
                        Dictionary<object, object?> changedValues = new();

                        foreach (object? key in keys)
                        {
                            object? value = dictionary[key];
                            string? converted = encryptionService1.Decrypt(value.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            // Converts back to the stored value's runtime type, so a stored string
                            // stays a string, and an int stored as 7 would need decrypted text
                            // such as "7".
                            changedValues[key] = Convert.ChangeType(converted, value.GetType());
                        }

                        foreach ((object key, object? value) in changedValues)
                        {
                            dictionary[key] = value;
                        }
                    }
                    else if (IsListType(type) && options is IList list)
                    {
                        // List elements are replaced by index in the same list instance.
                        for (int i = 0; i < list.Count; i++)
                        {
                            object? item = list[i];
                            string? converted = encryptionService1.Decrypt(item.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            list[i] = Convert.ChangeType(converted, item.GetType());
                        }
                    }
                }
                else
                {
                    // The array returned by the getter is changed in place, so the property setter
                    // is not called.
                    if (property.PropertyType.IsArray && property.GetValue(options) is Array array)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            object? item = array.GetValue(i);
                            string? converted = encryptionService1.Decrypt(item.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            array.SetValue(Convert.ChangeType(converted, item.GetType()), i);
                        }
                    }
                    else if (IsListType(property.PropertyType) && property.GetValue(options) is IList list)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            object? item = list[i];
                            string? converted = encryptionService1.Decrypt(item.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            list[i] = Convert.ChangeType(converted, item.GetType());
                        }
                    }
                    else if (IsDictionaryType(property.PropertyType) &&
                             property.GetValue(options) is IDictionary dictionary)
                    {
                        ICollection keys = dictionary.Keys;
                        Dictionary<object, object?> changedValues = new();

                        foreach (object? key in keys)
                        {
                            object? value = dictionary[key];
                            string? converted = encryptionService1.Decrypt(value.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            changedValues[key] = Convert.ChangeType(converted, value.GetType());
                        }

                        foreach ((object key, object? value) in changedValues)
                        {
                            dictionary[key] = value;
                        }
                    }
                    else
                    {
                        // Scalar path for primitives and strings, where null values are left
                        // untouched.
                        object? value = property.GetValue(options);

                        if (value is not null)
                        {
                            string? converted = encryptionService1.Decrypt(value.ToString(),
                                cryptographyOptions.Keys.Values
                                                   .ToArray());
                            // Converts to the declared property type, so for an int property the
                            // decrypted text "42" becomes 42.
                            property.SetValue(options, Convert.ChangeType(converted, property.PropertyType));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks from the given type up to, but not including, object. Once a class in the chain
        /// carries SecuredAttribute, that class and every base above it contribute all their
        /// declared properties under that attribute's key name. Otherwise a class contributes only
        /// the properties that carry SecuredAttribute themselves.
        /// </summary>
        private static IList<(PropertyInfo property, string keyName)> GetAllSecuredProperties(Type type)
        {
            List<(PropertyInfo Property, string KeyName)> values = new();
            Type? baseType = type;
            SecuredAttribute? childSecureAttribute = null;

            while (baseType != null && baseType != typeof(object))
            {
                SecuredAttribute? securedType = baseType.GetCustomAttribute<SecuredAttribute>();

                if (childSecureAttribute != null || securedType != null)
                {
                    // ??= keeps the first attribute found, so the most-derived class's key name
                    // applies to the base classes too.
                    childSecureAttribute ??= securedType;

                    // DeclaredOnly makes each level add only its own properties, and static
                    // properties are included as well.
                    values.AddRange(baseType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                           BindingFlags.NonPublic | BindingFlags.Public |
                                                           BindingFlags.Static)
                                            .Select(x => (x, childSecureAttribute!.KeyName)));
                }
                else
                {
                    // A property qualifies in this branch only if it carries SecuredAttribute
                    // itself.
                    values.AddRange(baseType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                                           BindingFlags.NonPublic | BindingFlags.Public |
                                                           BindingFlags.Static)
                                            .Where(x =>
                                             {
                                                 if (x.GetCustomAttribute<SecuredAttribute>() != null)
                                                 {
                                                     return true;
                                                 }

                                                 MethodInfo? setMethod = x.GetSetMethod(true);

                                                 return setMethod is { IsVirtual: true } &&
                                                        setMethod != setMethod.GetBaseDefinition() &&
                                                        x.GetCustomAttribute<SecuredAttribute>() != null;
                                             })
                                            .Select(x => (x, x.GetCustomAttribute<SecuredAttribute>().KeyName)));
                }

                // Moves up one level, and the loop ends at object or when there is no base type.
                baseType = baseType.BaseType;
            }

            // DistinctBy keeps the first entry for each name, which is the most-derived
            // declaration because the walk starts at the given type. Only primitive, string,
            // array, list and dictionary properties that have both a getter and a setter are kept.
            return values.DistinctBy(x => x.Property.Name)
                         .Where(x => (x.Property.PropertyType.IsPrimitive ||
                                      x.Property.PropertyType == typeof(string) || x.Property.PropertyType.IsArray ||
                                      IsListType(x.Property.PropertyType) || IsDictionaryType(x.Property.PropertyType))
                                     && x.Property.GetMethod != null && x.Property.SetMethod != null)
                         .ToList();
        }

        /// <summary>
        /// Both the attribute and the ICustomSecured interface are needed for the custom path.
        /// </summary>
        private static bool IsCustomSecured(Type type) => type.GetCustomAttribute<SecuredAttribute>() != null &&
                                                          typeof(ICustomSecured).IsAssignableFrom(type);

        private static string GetKeyName(Type type) => type.GetCustomAttribute<SecuredAttribute>()?.KeyName ??
                                                       Options.DefaultName;

        /// <summary>
        /// True for generic List&lt;&gt; and for any type that implements non-generic IList, which
        /// includes arrays, so arrays are tested first above.
        /// </summary>
        private static bool IsListType(Type type) =>
            type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) ||
            typeof(IList<>).IsAssignableFrom(type.GetGenericTypeDefinition())) ||
            typeof(IList).IsAssignableFrom(type);

        /// <summary>
        /// True for generic Dictionary&lt;,&gt; and for any type that implements non-generic
        /// IDictionary.
        /// </summary>
        private static bool IsDictionaryType(Type type) =>
            type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) ||
            typeof(IDictionary<,>).IsAssignableFrom(type.GetGenericTypeDefinition())) ||
            typeof(IDictionary).IsAssignableFrom(type);
    }
}
