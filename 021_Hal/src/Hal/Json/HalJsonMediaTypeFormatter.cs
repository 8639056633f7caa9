using Hal.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Buffers;
using System.Linq;

namespace Hal.Json
{
    /// <summary>
    /// Output formatter for application/hal+json. It reuses the Newtonsoft output pipeline and adds
    /// the resource and link converters.
    /// </summary>
    public class HalJsonMediaTypeFormatter : NewtonsoftJsonOutputFormatter
    {
        private readonly ILoggerFactory _loggerFactory;

        /// <summary>
        ///     Represents the HAL+JSON media type.
        /// </summary>
        public const string HalJsonApplicationType = "application/hal+json";

        public HalJsonMediaTypeFormatter(JsonSerializerSettings serializerSettings,
            ArrayPool<char> arrayPool,
            MvcOptions mvcOptions,
            MvcNewtonsoftJsonOptions jsonOptions,
            ILoggerFactory logFactory)
            : base(serializerSettings, arrayPool, mvcOptions, jsonOptions)
        {
            // Clearing removes the JSON media types inherited from the base, so this formatter
            // only answers hal+json negotiation.
            SupportedMediaTypes.Clear();
            SupportedMediaTypes.Add(MediaTypeHeaderValues.HalJson);

            _loggerFactory = logFactory;
        }

        protected override bool CanWriteType(Type type)
        {
            // An array qualifies when its element type is a resource. Other collections of
            // resources, such as List<T>, only qualify if the collection type itself is a
            // resource.
            Type targetType = type.IsArray ? type.GetElementType() : type;

            return typeof(IResource).IsAssignableFrom(targetType);
        }

        protected override JsonSerializer CreateJsonSerializer()
        {
            JsonSerializer serializer = base.CreateJsonSerializer();

            // A converter already in the serializer's converters, including a subclass, is kept.
            // The virtual factories run only when none is present, so no converter is added twice.
            if (!serializer.Converters.OfType<ResourceConverter>().Any())
            {
                serializer.Converters.Add(CreateResourceConverter());
            }

            if (!serializer.Converters.OfType<LinkConverter>().Any())
            {
                serializer.Converters.Add(CreateLinkConverter());
            }

            return serializer;
        }

        /// <summary>
        /// Creates an instance of a <see cref="ResourceConverter"/> to be used in the JsonSerializer converters collection.
        /// </summary>
        /// <returns>Defaults to returning a new instance of ResourceConverter with a concrete <see cref="ILoggerFactory"/> passed into the constructor argument.</returns>
        protected virtual ResourceConverter CreateResourceConverter()
        {
            return new ResourceConverter(_loggerFactory);
        }

        /// <summary>
        /// Creates an instance of a <see cref="LinkConverter"/> to be used in the JsonSerializer converters collection.
        /// </summary>
        /// <returns>Defaults to returning a new instance of LinkConverter.</returns>
        protected virtual LinkConverter CreateLinkConverter()
        {
            return new LinkConverter();
        }
    }
}
