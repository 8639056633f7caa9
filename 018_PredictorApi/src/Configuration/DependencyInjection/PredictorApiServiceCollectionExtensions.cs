/*
 * Registers the Predictor API's services. These are the shared API and file abstraction services,
 * scoped view-model factories, audit logging services and an audited plan service, followed by the
 * core Predictor services from AddPredictor, whose builder goes to an optional callback. The plan
 * service is a decorator: IPlanService resolves to an AuditPlanService that wraps the concrete
 * PlanService together with the audit logger, the audit context service and a logger from the same
 * scope. The services registered directly here are scoped, so each request scope gets its own
 * instances.
 */
using System;
using AutoMapper.Extensions.ExpressionMapping;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Api.ViewModels.Profile;
using Predictor.Api.ViewModels.Plan;
using Predictor.Api.ViewModels.Jobs;
using Predictor.Api.ViewModels.Systems;
using Predictor.Api.ViewModels.Validation;
using Predictor.Api.ViewModels.Calendar;
using Predictor.Api.Services;
using Predictor.Configuration.DependencyInjection;
using Shared.Api.Configuration.DependencyInjection;
using Core.Api.Mvc;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Predictor.Api.Configuration.DependencyInjection
{
    public static class PredictorApiServiceCollectionExtensions
    {
        /// <summary>
        /// predictorAction is optional; when it is null the Predictor builder is still created but
        /// left unchanged. The same collection is returned so calls can be chained.
        /// </summary>
        public static IServiceCollection AddPredictorApi(this IServiceCollection services, Action<IPredictorBuilder> predictorAction = null)
        {
            if (services == null) throw new ArgumentNullException(nameof(services));

            services.AddSharedApi();

            services.AddFileAbstractions();

            services.AddScoped<IHardwareModelFactory, HardwareModelFactory>();
            services.AddScoped<IProfileModelFactory, ProfileModelFactory>();
            services.AddScoped<IModelFactory, ModelFactory>();
            services.AddScoped<IPlanModelFactory, PlanModelFactory>();
            services.AddScoped<IJobModelFactory, JobModelFactory>();
            services.AddScoped<ISystemModelFactory, SystemModelFactory>();
            services.AddScoped<IValidationModelFactory, ValidationModelFactory>();
            services.AddScoped<IDemandModelFactory, DemandModelFactory>();
            
            // Register audit logging services - always enabled
            services.AddHttpContextAccessor();
            services.AddScoped<IPlanManagementAuditLogger, PlanManagementAuditLogger>();
            services.AddScoped<IAuditContextService, AuditContextService>();
            services.AddScoped<IStartupAuditLogger, StartupAuditLogger>();
            
            // Register audited plan service (wraps the core PlanService)
            services.AddScoped<Predictor.Services.PlanService>(); // Base service
            // The factory resolves the concrete PlanService by its class type, not through
            // IPlanService, because asking for the interface here would call this same factory
            // again. Consumers of IPlanService therefore receive an AuditPlanService wrapping a
            // PlanService from the same scope.
            services.AddScoped<Predictor.Services.IPlanService>(provider =>
            {
                var coreService = provider.GetRequiredService<Predictor.Services.PlanService>();
                var auditLogger = provider.GetRequiredService<IPlanManagementAuditLogger>();
                var auditContextService = provider.GetRequiredService<IAuditContextService>();
                var logger = provider.GetRequiredService<ILogger<AuditPlanService>>();
                return new AuditPlanService(coreService, auditLogger, auditContextService, logger);
            });

            var builder = services.AddPredictor();

            // Runs after AddPredictor so the callback gets the builder that call returned; a null
            // callback is skipped.
            predictorAction?.Invoke(builder);

            return services;
        }
    }
}
