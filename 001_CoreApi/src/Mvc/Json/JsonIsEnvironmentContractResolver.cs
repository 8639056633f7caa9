/*
 * A Newtonsoft.Json contract resolver that hides properties marked with JsonIsEnvironmentAttribute
 * unless the current hosting environment matches the attribute's EnvironmentName.
 * ExceptionMiddleware uses it with camel casing when it writes error responses.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Core.Api.Mvc.Json
{
    public class JsonIsEnvironmentContractResolver : DefaultContractResolver
    {
        private readonly IWebHostEnvironment _environment;

        public JsonIsEnvironmentContractResolver(IWebHostEnvironment environment)
        {
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public JsonIsEnvironmentContractResolver(
            IWebHostEnvironment environment,
            bool camelCase
        ) {
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            // OverrideSpecifiedNames camel-cases even names set explicitly through JsonProperty,
            // and ProcessDictionaryKeys camel-cases dictionary keys too.
            if (camelCase)
                NamingStrategy = new CamelCaseNamingStrategy
                {
                    ProcessDictionaryKeys = true,
                    OverrideSpecifiedNames = true,
                };
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Inherited attributes count, and only the first matching attribute is used.
            var isEnvionmentAttribute = property.AttributeProvider
                .GetAttributes(typeof(JsonIsEnvironmentAttribute), true).FirstOrDefault();

            // The check runs at serialization time for each instance and replaces any
            // ShouldSerialize predicate the base resolver set; unmarked properties keep default
            // behaviour.
            if (isEnvionmentAttribute is JsonIsEnvironmentAttribute jsonIsEnvironmentAttribute)
                property.ShouldSerialize = instance => _environment.IsEnvironment(jsonIsEnvironmentAttribute.EnvironmentName);
            
            return property;
        }
    }
}
