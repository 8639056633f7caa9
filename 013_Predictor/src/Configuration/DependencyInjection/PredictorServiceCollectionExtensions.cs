/*
 * Registers everything the predictor needs in one call and returns a PredictorBuilder for further
 * chained setup. Most services use TryAdd, so a registration the host made earlier wins. The file
 * provider and the constraint modifier use plain Add and are appended even if one already exists.
 * Jobs go through AddJob, and Hangfire server and monitoring services are added here. No job
 * storage is set in this method; AddJobStorage on the returned builder supplies Hangfire's storage
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.Extensions.ExpressionMapping;
using Core.Paging;
using Core.Serialization;
using Extensions.DependencyInjection;
using Hangfire;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Hangfire.Monitoring.Api.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using MqConnector.Configuration.DependencyInjection;
using Predictor.Jobs;
using Predictor.Models.Validation;
using Predictor.Services;
using Predictor.Services.Constraints;
using Predictor.Services.Parsers;
using Shared.Configuration;
using Shared.Configuration.DependencyInjection;
using Shared.Jobs;
using Shared.Models.Metrics;

using Path = System.IO.Path;

namespace Predictor.Configuration.DependencyInjection
{
    public static class PredictorServiceCollectionExtensions
    {
        public static IPredictorBuilder AddPredictor(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            services.AddShared();
            // UsePredictor also resolves this service at application start to initialize recurring
            // and startup jobs.
            services.TryAddScoped<IJobService, JobService>(); // needed for hangfire api
            services.TryAddScoped<ISystemService, SystemService>();
            services.AddMqConnector();
            services.TryAddScoped<IAnalyticService, AnalyticService>();
            services.AddJob<GetSystemsJob>();
            services.AddJob<ImportHardwareDefinitionsJob>();
            services.AddJob<StartupImportHardwareDefinitionsJob>();
            services.AddJob<PopulateIntervalSizeCacheJob>();
            services.AddJob<StartupPopulateIntervalSizeCacheJob>();
            services.AddJob<ClearSystemModelInputCacheJob>();
            // Unlike the jobs above, this one is registered only as its concrete type with
            // TryAddScoped, not through AddJob.
            services.TryAddScoped<SolvePredictionModelJob>();
            services.TryAddScoped<ISerializer, Core.Serialization.JsonSerializer>();
            services.TryAddScoped<IPagingValidator, DefaultPagingValidator>();
            services.TryAddScoped<IPredictionService, PredictionService>();
            services.TryAddScoped<ISolverService, SolverService>();
            services.TryAddScoped<IConfigurationService, ConfigurationService>();
            services.TryAddScoped<IMetricService, MetricService>();
            services.TryAddScoped<IMetricMappingService, MetricMappingService>();
            // As a singleton, the cache is shared by every request and scope for the lifetime of
            // the application.
            services.TryAddSingleton<IMetricMappingCache, MetricMappingCache>();
            // Supplies key equality for (string, string, MetricType) tuples. A new comparer
            // instance is created on each resolution.
            services.TryAddTransient<IEqualityComparer<Tuple<string, string, MetricType>>, MetricMappingKeyComparer>();
            services.TryAddScoped<Shared.Services.Responses.Parsers.ITableResultParser, Shared.Services.Responses.Parsers.TableResultParser>();
            services.TryAddScoped<IJobManagementService, JobManagementService>();
            // Hardware Definition
            services.TryAddScoped<IHardwareDefinitionService, HardwareDefinitionService>();
            // Only one parser implementation is registered. Because TryAdd is used, a parser the
            // host registered first takes precedence.
            services.TryAddScoped<IHardwareDefinitionParser, TqTqmParser>();
            services.TryAddScoped<IAdjustIntervalService, AdjustIntervalService>();
            services.TryAddScoped<IPlanService, PlanService>();
            services.TryAddScoped<IDemandPlanService, DemandPlanService>();
            services.TryAddScoped<ISystemProfileService, SystemProfileService>();
            services.TryAddScoped<IAutoAssignSystemProfileService, AutoAssignSystemProfileService>();
            // IOptionsSnapshot re-reads PredictorOptions per scope. If FileCache is null or empty,
            // files come from a Files folder under the content root; for example, a content root
            // of /app gives /app/Files. Otherwise FileCache is used as the root.
            services.AddScoped<IFileProvider>(provider => {
                var options = provider.GetRequiredService<IOptionsSnapshot<PredictorOptions>>().Value;
                return string.IsNullOrEmpty(options.FileCache) 
                    ? new PhysicalFileProvider(Path.Combine(provider.GetRequiredService<IWebHostEnvironment>().ContentRootPath, @"Files")) 
                    : new PhysicalFileProvider(options.FileCache);
            });
            // Plain AddScoped appends, so resolving an enumerable of modifiers also yields any
            // others registered elsewhere.
            services.AddScoped<Services.Constraints.IHardwareDefinitionConstraintModifier, ExpressionReplaceHardwareDefinitionPlatform>();
            services.AddHangfireServer();
            services.AddHangfireMonitoringServices();
            services.TryAddScoped<ISolveModelService, SolveModelService>();
            services.TryAddScoped<IDataAnnotationsValidator, DataAnnotationsValidator>();
            services.AddAll<IStepValidationRule>(ServiceLifetime.Scoped);
            services.TryAddScoped<IDemandCalendarService, DemandCalendarService>();
            // AutoMapper scans only the assemblies already loaded when this runs whose full name
            // starts with "MideNo". A matching assembly loaded later is not scanned.
            services.AddAutoMapper(configuration =>
            {
                // With these two settings, null source collections and null values map to null
                // instead of empty or default instances.
                configuration.AllowNullCollections = true;
                configuration.AllowNullDestinationValues = true;
                configuration.AddExpressionMapping();
            }, AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("MideNo")));
            // The builder wraps the same collection, so later builder extensions add to these
            // registrations.
            return new PredictorBuilder(services);
        }
    }
}
