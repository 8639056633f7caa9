/*
 * Hooks the predictor into the ASP.NET Core pipeline. It registers job initialization to run once
 * after the host has started. It enables the MQ connector middleware. It mounts the Hangfire
 * dashboard at /api/hangfire only when the job options enable the server and the environment is
 * Development.
 */
using System;
using Extensions.Hangfire.Filters;
using Hangfire;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Hangfire.Monitoring.Api.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using MqConnector.Configuration;

namespace Predictor.Configuration
{
    public static class ApplicationBuilderExtensions
    {
        public static IApplicationBuilder UsePredictor(this IApplicationBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            var lifetime = builder.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();

            // The callback runs at ApplicationStarted, after the pipeline this method returns has
            // been built. IJobService is registered as scoped, so it is resolved from a scope
            // created here and disposed with that scope.
            lifetime.ApplicationStarted.Register(() => {
                using (var scope = builder.ApplicationServices.CreateScope())
                {
                    var jobService = scope.ServiceProvider.GetRequiredService<IJobService>();
                    jobService.InitializeRecurringJobs();
                    // Recurring jobs are initialized first, then startup jobs, and both happen
                    // within the same scope.
                    jobService.InitializeStartupJobs();
                }
            });

            builder.UseMqConnector();

            var jobOptions = builder.ApplicationServices.GetRequiredService<IOptions<JobServiceOptions>>();

            // If RunServer is false, no dashboard is mounted in any environment.
            if (jobOptions.Value.RunServer)
            {
                var env = builder.ApplicationServices.GetRequiredService<IWebHostEnvironment>();

                if (env.IsDevelopment())
                {
                    // The dashboard's only authorization filter is built from the hosting
                    // environment.
                    builder.UseHangfireDashboard("/api/hangfire", new DashboardOptions
                    {
                        Authorization = new[]
                        {
                            new AuthorizationFilter(env)
                        }
                    });
                }
            }

            return builder;
        }
    }
}
