/*
 * Marks a property with the name of a host environment, which is Development unless another name
 * is given.
 */
using Microsoft.Extensions.Hosting;

using System;

namespace Core.Api.Mvc.Json
{
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonIsEnvironmentAttribute : Attribute
    {
        public JsonIsEnvironmentAttribute()
        {
        }

        /// <summary>
        /// A null or empty name is rejected; the parameterless constructor keeps the Development
        /// default.
        /// </summary>
        public JsonIsEnvironmentAttribute(string environmentName)
        {
            if (string.IsNullOrEmpty(environmentName))
            {
                throw new ArgumentNullException(nameof(environmentName));
            }

            EnvironmentName = environmentName;
        }

        public string EnvironmentName { get; set; } = Environments.Development;
    }
}
