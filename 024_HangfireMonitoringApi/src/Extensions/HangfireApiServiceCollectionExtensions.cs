/*
 * Registers the Hangfire client, state-change and performer services plus this API's monitoring
 * and job services. Every call uses TryAdd, so a registration already present for a service type
 * is kept.
 */
using System;
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Monitoring.Api.Services;
using Hangfire.Server;
using Hangfire.States;
using Hangfire.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Hangfire.Monitoring.Api.Extensions
{
    public static class HangfireApiServiceCollectionExtensions
    {
        public static IServiceCollection AddHangfireMonitoringServices(this IServiceCollection services)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            // Each factory resolves IJobFilterProvider (and JobActivator for the performer) when
            // first requested. The host must register those, and JobStorage below, or resolution
            // throws.
            services.TryAddSingleton<IBackgroundJobFactory>(x => new BackgroundJobFactory(x.GetRequiredService<IJobFilterProvider>()));
            services.TryAddSingleton<IBackgroundJobStateChanger>(x => new BackgroundJobStateChanger(x.GetRequiredService<IJobFilterProvider>()));
            services.TryAddSingleton<IBackgroundJobPerformer>(x => new BackgroundJobPerformer(x.GetRequiredService<IJobFilterProvider>(), x.GetRequiredService<JobActivator>()));

            services.TryAddScoped<IBackgroundJobFactory, BackgroundJobFactory>();

            // The monitoring API is taken once from the registered JobStorage and then shared for
            // the application's lifetime.
            services.TryAddSingleton<IMonitoringApi>(provider => provider.GetRequiredService<JobStorage>().GetMonitoringApi());

            services.TryAddScoped<IMonitoringService, MonitoringService>();
            services.TryAddScoped<IJobService, JobService>();
            return services;
        }
    }
}
