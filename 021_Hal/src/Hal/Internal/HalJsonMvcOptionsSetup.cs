using Hal.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Buffers;
using System.Linq;

namespace Hal.Internal
{
    public class HalJsonMvcOptionsSetup : IConfigureOptions<MvcOptions>
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly MvcNewtonsoftJsonOptions _jsonOptions;
        private readonly ArrayPool<char> _charPool;

        public HalJsonMvcOptionsSetup(
            ILoggerFactory loggerFactory,
            IOptions<MvcNewtonsoftJsonOptions> jsonOptions,
            ArrayPool<char> charPool)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _jsonOptions = jsonOptions?.Value ?? throw new ArgumentNullException(nameof(jsonOptions));
            _charPool = charPool ?? throw new ArgumentNullException(nameof(charPool));
        }

        public void Configure(MvcOptions options)
        {
            foreach (NewtonsoftJsonOutputFormatter? formatter in options.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>())
            {
                // Without this removal a plain Newtonsoft formatter, which sits earlier in the
                // list than the one added below, would also match application/hal+json through the
                // wildcard and could answer HAL requests.
                formatter.SupportedMediaTypes.Remove(MediaTypeHeaderValues.ApplicationAnyJsonSyntax);
            }

            options.OutputFormatters.Add(new HalJsonMediaTypeFormatter(
                _jsonOptions.SerializerSettings,
                _charPool,
                options,
                _jsonOptions,
                _loggerFactory));
        }
    }
}
