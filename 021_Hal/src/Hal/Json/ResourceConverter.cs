/*
 * Writes objects that implement IResource as HAL-shaped JSON through Newtonsoft.Json; reading is
 * not supported. WriteJson writes ordinary properties inline and sets embedded-resource values
 * aside in a dictionary. It then writes a links object grouped by relation, and finally an
 * embedded object built from that dictionary. There are two paths: one walks the serializer's
 * object contract when its resolver is a DefaultContractResolver, and the other reflects over the
 * instance properties directly. In both paths, a ResourceCollection<T>-derived type has its
 * Resources property renamed to the value of its Name property. IsEmbeddedResource,
 * IsResourceCollection and GetLinks are virtual, so subclasses can change what is embedded and
 * which links are written.
 */
using Hal.Attributes;
using Hal.Extensions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Hal.Json
{
    public class ResourceConverter : JsonConverter
    {
        /// <summary>
        /// Used only to record the type mismatch just before WriteJson throws.
        /// </summary>
        private readonly ILogger<ResourceConverter> _logger;

        public ResourceConverter(ILoggerFactory logFactory)
        {
            _logger = logFactory.CreateLogger<ResourceConverter>();
        }

        /// <summary>
        /// With CanRead false, Newtonsoft.Json does not route deserialization here, and ReadJson
        /// below only throws.
        /// </summary>
        public override bool CanRead => false;

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer,
            object? value,
            JsonSerializer serializer)
        {
            // Any value that is not an IResource is logged and rejected with a
            // JsonWriterException, so nothing is written for it.
            if (value is not IResource resource)
            {
                _logger.LogError($"Invalid object type.  Object type '{value.GetType().Name}' does not implement {nameof(IResource)}.");
                throw new JsonWriterException("Invalid object type.");
            }

            // Computed once per call, because both write paths below need it for the Resources
            // rename.
            bool isResourceCollection = IsResourceCollection(value.GetType());

            // The as-cast yields null for any other resolver type, which sends control to the
            // reflection path further down.
            var contractResolver = serializer.ContractResolver as DefaultContractResolver;
            // This dictionary is used to store any that are to be serialized in the _embedded property in the HAL spec.
            var embeddedResources = new Dictionary<string, object>();

            // This branch writes the whole object and returns. The reflection path below runs only
            // when there is no DefaultContractResolver or the resolved contract is not an object
            // contract.
            if (contractResolver?.ResolveContract(value.GetType()) is JsonObjectContract contract)
            {
                writer.WriteStartObject();

                // Regular properties appear in contract order, and the links and embedded objects
                // are always written after all of them.
                for (int i = 0; i < contract.Properties.Count; i++)
                {
                    JsonProperty? property = contract.Properties[i];

                    // Links are skipped by their CLR name because GetLinks writes them separately.
                    // ShouldWriteProperty applies the Ignored flag and any ShouldSerialize method.
                    if (!ShouldWriteProperty(property, value) || nameof(IResource.Links).Equals(property.UnderlyingName))
                    {
                        continue;
                    }

                    string? propertyName;
                    // For a collection whose Name is "orders", the Resources property is written
                    // as "orders". If Name is null or not a string, the contract's name is kept.
                    if (isResourceCollection
                        && nameof(ResourceCollection<object>.Resources).Equals(property.PropertyName))
                    {
                        // The null-conditional yields null when the runtime type has no Name
                        // property, which falls back to the contract name.
                        object? resourceCollectionName = value.GetType()
                            .GetProperty(nameof(ResourceCollection<object>.Name))
                            ?.GetValue(value);
                        propertyName = resourceCollectionName as string ?? property.PropertyName;
                    }
                    else
                    {
                        propertyName = property.PropertyName;
                    }

                    // Embedded properties are not written here. They are deferred into
                    // embeddedResources and written after the links.
                    if (IsEmbeddedResource(property))
                    {
                        object? propertyValue = property.ValueProvider.GetValue(value);

                        // check for embedded attribute
                        Attributes.EmbeddedAttribute? embeddedAttribute = property.GetCustomAttribute<EmbeddedAttribute>();
                        // A null value is still embedded, as a JSON null, unless the property
                        // carries EmbeddedAttribute with IgnoreIfNull set. For example,
                        // IgnoreIfNull true with a null value skips the property, while no
                        // attribute with a null value adds a null entry.
                        if (embeddedAttribute is null || !embeddedAttribute.IgnoreIfNull || propertyValue is not null)
                        {
                            Type? pvType = propertyValue?.GetType();
                            // Only a type constructed from Dictionary<,> with a string key is
                            // flattened. A class derived from a dictionary is embedded as one
                            // value under the property name.
                            if (pvType is not null && pvType.GetTypeInfo().IsGenericType &&
                                pvType.GetGenericTypeDefinition() == typeof(Dictionary<,>) &&
                                pvType.GetGenericArguments()[0] == typeof(string))
                            {
                                // It's a Dictionary<string, T>, which we are going to write out as multiple resources with the key as their name.
                                // these aren't serialized at this point but collected up for output later.
                                foreach (
                                    object kvp
                                    in (IDictionary)propertyValue)
                                {
                                    // Each entry's Key and Value are read by reflection, and the
                                    // key becomes its ToString text. Dictionary.Add throws
                                    // ArgumentException on a duplicate key, for example two
                                    // dictionaries both holding "a", or an entry named like
                                    // another embedded property.
                                    Type kvpType = kvp.GetType();
                                    embeddedResources.Add(kvpType.GetProperty("Key")!.GetValue(kvp)
                                        .ToString(), kvpType.GetProperty("Value")!.GetValue(kvp));
                                }
                            }
                            else
                            {
                                // check for embedded attribute
                                embeddedResources.Add(propertyName, propertyValue);
                            }
                        }
                    }
                    else
                    {
                        // A contract name is already resolved, so only a substituted collection
                        // Name passes through the resolver. For example, Name "Orders" with a
                        // camel-casing resolver becomes "orders".
                        string? resolvedPropertyName = propertyName == property.PropertyName
                            ? propertyName
                            : contractResolver.GetResolvedPropertyName(propertyName) ?? propertyName;
                        writer.WritePropertyName(resolvedPropertyName);

                        // The converter is looked up again by the written name with a
                        // culture-sensitive comparison. A renamed collection finds one only if the
                        // contract has a property with that name.
                        JsonConverter? converter = contract?.Properties.GetProperty(resolvedPropertyName, StringComparison.CurrentCulture)?.Converter;

                        if (converter != null)
                        {
                            // A property-level converter takes precedence over the serializer's
                            // own handling of the value.
                            converter.WriteJson(writer, property.ValueProvider.GetValue(value), serializer);
                        }
                        else
                        {
                            serializer.Serialize(writer, property.ValueProvider.GetValue(value));
                        }
                    }
                }

                // Links come from the virtual GetLinks, so an override can add or filter them
                // without touching this method.
                ICollection<Link> links = GetLinks(resource);
                // With no links, no links property is written at all.
                if (links.Any())
                {
                    writer.WritePropertyName(Constants.HalLinksName);
                    writer.WriteStartObject();
                    // ToLookup groups links by Relation, and each relation becomes one property
                    // whose name is passed through the resolver.
                    foreach (
                        IGrouping<string, Link> link in links.ToLookup(x => x.Relation))
                    {
                        var resolvedName = contractResolver.GetResolvedPropertyName(link.Key) ?? link.Key;

                        writer.WritePropertyName(resolvedName);

                        //if there's only one link use the object syntax rather than the array syntax; it's a new feature!
                        if (link.Count() == 1)
                        {
                            // A single "self" link is written as a plain object. Two "item" links
                            // become an array of two.
                            serializer.Serialize(writer, link.FirstOrDefault());
                        }
                        else
                        {
                            serializer.Serialize(writer, link.ToArray());
                        }
                    }

                    writer.WriteEndObject();
                }

                // Write out the internal resources.
                if (embeddedResources.Any())
                {
                    // The embedded object always comes after the links object when both are
                    // present.
                    writer.WritePropertyName(Constants.HalEmbeddedResourcesName);
                    writer.WriteStartObject();

                    foreach (
                        KeyValuePair<string, object> pair in embeddedResources)
                    {
                        // Keys collected in this path are raw names, so they are resolved only
                        // here, when they are written.
                        var propertyName = contractResolver.GetResolvedPropertyName(pair.Key) ?? pair.Key;

                        writer.WritePropertyName(propertyName);

                        // Keys that came from dictionary entries find a converter only if the
                        // contract has a property with the same name.
                        JsonConverter? converter = contract?.Properties.GetProperty(propertyName, StringComparison.CurrentCulture)?.Converter;

                        if (converter != null)
                        {
                            converter.WriteJson(writer, pair.Value, serializer);
                        }
                        else
                        {
                            serializer.Serialize(writer, pair.Value);
                        }
                    }

                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
                // The return keeps the reflection path below from writing a second object.
                return;
            }

            // Fallback path: no usable object contract, so the properties are found by reflection,
            // and contractResolver may be null from here on.
            writer.WriteStartObject();

            // Non-public instance properties are included too. Only JsonIgnore or IgnoreDataMember
            // excludes a property, and GetProperties gives no guaranteed order.
            System.Reflection.PropertyInfo[] pis = resource.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(x => x.GetCustomAttribute<IgnoreDataMemberAttribute>() == null && x.GetCustomAttribute<JsonIgnoreAttribute>() == null).ToArray();

            foreach (System.Reflection.PropertyInfo prop in pis)
            {
                // Links are a special case and are handled differently.
                if (prop.Name == nameof(IResource.Links))
                {
                    continue;
                }

                // A JsonProperty attribute name wins over the CLR name, but no naming strategy is
                // applied until the resolver step below.
                string propertyName = GetPropertyName(prop);

                // The same Resources rename as above, but matched on the CLR property name.
                if (isResourceCollection
                    && nameof(ResourceCollection<object>.Resources).Equals(prop.Name))
                {
                    object? resourceCollectionName = value.GetType()
                        .GetProperty(nameof(ResourceCollection<object>.Name))
                        ?.GetValue(value);
                    propertyName = resourceCollectionName as string ?? propertyName;
                }

                // The PropertyInfo overload applies the same embedding rules as the JsonProperty
                // one.
                if (IsEmbeddedResource(prop))
                {
                    object? propertyValue = prop.GetValue(value);

                    // check for embedded attribute
                    EmbeddedAttribute? embeddedAttribute = prop.GetCustomAttribute<EmbeddedAttribute>();
                    if (embeddedAttribute is null || !embeddedAttribute.IgnoreIfNull || propertyValue is not null)
                    {
                        Type? pvType = propertyValue?.GetType();
                        if (pvType is not null && pvType.GetTypeInfo().IsGenericType &&
                            pvType.GetGenericTypeDefinition() == typeof(Dictionary<,>) &&
                            pvType.GetGenericArguments()[0] == typeof(string))
                        {
                            // It's a Dictionary<string, T>, which we are going to write out as multiple resources with the key as their name.
                            // these aren't serialized at this point but collected up for output later.
                            foreach (
                                object kvp
                                in (IDictionary)propertyValue)
                            {
                                Type kvpType = kvp.GetType();
                                string key = kvpType.GetProperty("Key")!.GetValue(kvp).ToString();
                                // Unlike the contract path, keys are resolved as they are
                                // collected, so two keys that resolve to the same name make Add
                                // throw.
                                string? resolvedKey = contractResolver?.GetResolvedPropertyName(key) ?? key;
                                embeddedResources.Add(resolvedKey, kvpType.GetProperty("Value")!.GetValue(kvp));
                            }
                        }
                        else
                        {
                            // check for embedded attribute
                            string? resolvedName = contractResolver?.GetResolvedPropertyName(propertyName) ?? propertyName;
                            embeddedResources.Add(resolvedName, propertyValue);
                        }
                    }
                }
                else
                {
                    // Values are written straight through the serializer, with no per-property
                    // converter lookup, unlike the contract path.
                    string? resolvedName = contractResolver?.GetResolvedPropertyName(propertyName) ?? propertyName;
                    writer.WritePropertyName(resolvedName);
                    serializer.Serialize(writer, prop.GetValue(value));
                }
            }

            {
                ICollection<Link> links = GetLinks(resource);
                if (links.Any())
                {
                    writer.WritePropertyName(Constants.HalLinksName);
                    writer.WriteStartObject();
                    foreach (
                        IGrouping<string, Link> link in links.ToLookup(x => x.Relation))
                    {
                        // With no resolver, the relation key is used as written.
                        writer.WritePropertyName(contractResolver?.GetResolvedPropertyName(link.Key) ?? link.Key);
                        //if there's only one link use the object syntax rather than the array syntax; it's a new feature!
                        if (link.Count() == 1)
                        {
                            serializer.Serialize(writer, link.FirstOrDefault());
                        }
                        else
                        {
                            serializer.Serialize(writer, link.ToArray());
                        }
                    }

                    writer.WriteEndObject();
                }

                // Write out the internal resources.
                if (embeddedResources.Any())
                {
                    writer.WritePropertyName(Constants.HalEmbeddedResourcesName);
                    writer.WriteStartObject();

                    foreach (
                        KeyValuePair<string, object> pair in embeddedResources)
                    {
                        // Keys were resolved on the way in, so they are written unchanged and
                        // without a converter lookup.
                        writer.WritePropertyName(pair.Key);
                        serializer.Serialize(writer, pair.Value);
                    }

                    writer.WriteEndObject();
                }

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Returns the name from a JsonProperty attribute when it has one, otherwise the CLR
        /// property name. The caller then resolves it.
        /// </summary>
        private string GetPropertyName(System.Reflection.PropertyInfo property)
        {
            var attr = (JsonPropertyAttribute?)property.GetCustomAttribute(typeof(JsonPropertyAttribute));
            if (attr?.PropertyName != null)
            {
                return attr.PropertyName;
            }

            return property.Name;
        }

        private bool ShouldWriteProperty(JsonProperty property,
            object? value)
        {
            if (property.Ignored)
            {
                return false;
            }

            // The search is case-insensitive on the JSON name. For example, "Total" resolved to
            // "total" looks for "ShouldSerializetotal", which still matches ShouldSerializeTotal.
            MethodInfo? shouldSerializeMethod = property.DeclaringType!.GetMethod("ShouldSerialize" + property.PropertyName,
                BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            // Only a bool-returning method counts, and it is invoked on the object being written,
            // with no arguments.
            if (shouldSerializeMethod is not null && shouldSerializeMethod.ReturnType == typeof(bool))
            {
                return (bool)shouldSerializeMethod.Invoke(value, null)!;
            }

            return true;
        }

        public override object ReadJson(JsonReader reader,
            Type objectType,
            object? existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A property is embedded if its type is an IResource, or is a non-string generic
        /// IEnumerable whose first type argument is an IResource, or it carries EmbeddedAttribute.
        /// &amp;&amp; binds tighter than ||, so List&lt;Order&gt; with Order an IResource
        /// qualifies. Dictionary&lt;string, Order&gt; does not, because its first argument is
        /// string, unless the attribute is present.
        /// </summary>
        protected virtual bool IsEmbeddedResource(System.Reflection.PropertyInfo property)
        {
            // I don't really love this use of reflection, and it seems hokey.
            return typeof(IResource).IsAssignableFrom(property.PropertyType) ||
                   typeof(IEnumerable).IsAssignableFrom(property.PropertyType) &&
                   property.PropertyType != typeof(string) &&
                   property.PropertyType.IsGenericType &&
                   typeof(IResource).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0]) ||
                   property.GetCustomAttribute<EmbeddedAttribute>() != null;
        }

        /// <summary>
        /// Used to determine whether or not the supplied <see cref="JsonProperty"/> should be treated as an "embedded resource."
        /// </summary>
        /// <param name="property">The <see cref="JsonProperty"/> to evaluate.</param>
        /// <remarks>This method is designed to handle conditions where we are using <see cref="JsonProperty"/> instances instead of <see cref="PropertyInfo"/> instances.</remarks>
        /// <returns>Returns a value indicating that the supplied JsonProperty is an "embedded resource." </returns>
        protected virtual bool IsEmbeddedResource(JsonProperty property)
        {
            // I don't really love this use of reflection, and it seems hokey.
            return typeof(IResource).IsAssignableFrom(property.PropertyType) ||
                   typeof(IEnumerable).IsAssignableFrom(property.PropertyType) &&
                   property.PropertyType != typeof(string) &&
                   property.PropertyType!.IsGenericType &&
                   typeof(IResource).IsAssignableFrom(property.PropertyType.GetGenericArguments()[0]) ||
                   property.GetCustomAttribute<EmbeddedAttribute>() != null;
        }

        public override bool CanConvert(Type objectType)
        {
            // Every IResource type is claimed, including ResourceCollection types.
            return typeof(IResource).IsAssignableFrom(objectType);
        }

        protected virtual bool IsResourceCollection(Type objectType)
        {
            // Virtual so that subclasses can treat other types as named collections and get the
            // Resources rename.
            return IsAssignableToResourceCollection(objectType);
        }

        private static bool IsAssignableToResourceCollection(Type givenType)
        {
            // Walks up the base-type chain. For example, OrderList : ResourceCollection<Order>
            // matches at its base. A closed ResourceCollection<T> itself matches immediately.
            TypeInfo givenTypeInfo = givenType.GetTypeInfo();

            // If it's a collection, recheck the type definition to make sure it's the right ResourceCollection<T>
            // (not Dictionary<TKey, TValue>, etc.)
            if (givenTypeInfo.IsGenericType
                && (givenType.GetGenericTypeDefinition() == typeof(ResourceCollection<>)))
            {
                return true;
            }

            // BaseType is null for object and for interfaces, which ends the recursion with false.
            Type baseType = givenTypeInfo.BaseType!;
            return baseType != null && IsAssignableToResourceCollection(baseType);
        }

        /// <summary>
        /// By default simply returns <see cref="IResource.Links"/> on the supplied <param name="resource"></param>.
        /// </summary>
        /// <param name="resource">The <see cref="IResource"/> to extract links from.</param>
        /// <returns>Defaults to returning the value of <see cref="IResource.Links"/>.</returns>
        protected virtual ICollection<Link> GetLinks(IResource resource)
        {
            return resource.Links;
        }
    }
}
