/*
 * Registers a job class with dependency injection, both as one of the IJob services and as its own
 * type.
 */
using System;
using Hangfire.Monitoring.Api.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Hangfire.Monitoring.Api.Configuration
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddJob<T>(this IServiceCollection services) where T : class, IJob
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services));
            services.AddScoped<IJob, T>();
            // AddScoped above always appends, so calling this twice for the same T lists T twice
            // among IJob services; TryAdd keeps any earlier T registration.
            services.TryAddScoped<T>();
            return services;
        }
    }
}
