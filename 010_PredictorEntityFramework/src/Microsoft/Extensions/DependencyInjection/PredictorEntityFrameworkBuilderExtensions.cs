/*
 * Registers the predictor's Entity Framework Core data layer on the builder's service collection.
 * This covers three DbContext types that share one options callback, scoped stores, a comparer for
 * each hardware key type, singleton hardware caches, context seeders, AutoMapper and two
 * setting-type mappings. Most registrations use TryAdd, so a service registered before this call
 * keeps its earlier implementation, while the two context seeders are always added. The same
 * builder is returned so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using AutoMapper.Extensions.ExpressionMapping;
using Extensions.EntityFramework;
using Core.EntityFramework;
using Core.EntityFramework.Configuration;
using Core.EntityFramework.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Predictor;
using Predictor.Configuration.DependencyInjection;
using Predictor.EntityFramework;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Seeders;
using Predictor.EntityFramework.Stores;
using Predictor.EntityFramework.Stores.Calendar;
using Predictor.EntityFramework.Stores.Hardware;
using Predictor.EntityFramework.Stores.Plan;
using Predictor.Models.Settings;
using Predictor.Stores;
using Predictor.Stores.Calendar;
using Predictor.Stores.Plan;
using Predictor.Stores.Hardware;
using Shared.Configuration.DependencyInjection;
using Shared.EntityFramework.Entities;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Extension methods for setting up EntityFramework related services.
/// </summary>
public static class PredictorEntityFrameworkBuilderExtensions
{
    #region Methods

    /// <summary>
    /// Adds the Entity Framework implementations of the predictor stores.
    /// </summary>
    /// <param name="builder">The <see cref="IPredictorBuilder"/> instance this method extends.</param>
    /// <param name="contextOptionsAction">An action to configure the <see cref="DbContextOptionsBuilder"/> for further configuration.</param>
    /// <returns>The <see cref="IPredictorBuilder"/> instance this method extends.</returns>
    public static IPredictorBuilder AddEntityFrameworkStores(this IPredictorBuilder builder, Action<IServiceProvider, DbContextOptionsBuilder>? contextOptionsAction = null)
    {
        // Fails fast on a missing builder, before any service is registered.
        if (builder == null)
        {
            throw new ArgumentNullException(nameof(builder));
        }
            
        // StoreOptions becomes the IDbContextOptions the contexts read their schema from, as
        // PlanContext does in OnModelCreating; because this is TryAdd, an IDbContextOptions the
        // application registered earlier takes precedence.
        builder.Services.TryAddScoped<IDbContextOptions, StoreOptions>();
        // Hands the PredictorContext type and the same options callback to the generic overload.
        builder.AddEntityFrameworkStores<PredictorContext>(contextOptionsAction);

        // Each context receives the same callback; when it is null nothing configures the provider
        // here, and PlanContext then falls back to a named connection string in OnConfiguring.
        builder.Services.AddDbContext<PredictorContext>(contextOptionsAction);
        builder.Services.AddDbContext<PlanContext>(contextOptionsAction);

        // Stores are scoped, so each scope gets its own instances alongside the scoped contexts,
        // and TryAdd keeps any implementation registered earlier.
        builder.Services.TryAddScoped<ISystemStore, SystemStore>();
        builder.Services.TryAddScoped<IPredictionStore, PredictionStore>();
        builder.Services.TryAddScoped<IPredictionResultStore, PredictionResultStore>();
        builder.Services.TryAddScoped<IWorkloadResultStore, WorkloadResultStore>();
        builder.Services.TryAddScoped<ICpuResultStore, CpuResultStore>();
        builder.Services.TryAddScoped<IIoResultStore, IoResultStore>();
        builder.Services.TryAddScoped<IAdviceStore, AdviceStore>();
        builder.Services.TryAddScoped<IGroupStore, GroupStore>();

        builder.Services.TryAddScoped<IMetricStore, MetricStore>();
        builder.Services.TryAddScoped<IMetricMappingStore, MetricMappingStore>();
        builder.Services.TryAddScoped<ISettingsStore, SettingsStore>();

        builder.Services.TryAddScoped<IControllerDefinitionStore, ControllerDefinitionStore>();
        // Each hardware definition key type gets its own equality comparer, registered next to the
        // store that uses that key.
        builder.Services.TryAddScoped<IEqualityComparer<ControllerDefinitionKey>, DefinitionKeyEqualityComparer<ControllerDefinitionKey>>();
        builder.Services.TryAddScoped<ICpuDefinitionStore, CpuDefinitionStore>();
        builder.Services.TryAddScoped<IEqualityComparer<CpuDefinitionKey>, DefinitionKeyEqualityComparer<CpuDefinitionKey>>();
        builder.Services.TryAddScoped<IDiskDefinitionStore, DiskDefinitionStore>();
        builder.Services.TryAddScoped<IEqualityComparer<DiskDefinitionKey>, DefinitionKeyEqualityComparer<DiskDefinitionKey>>();
        builder.Services.TryAddScoped<IInstanceDefinitionStore, InstanceDefinitionStore>();
        builder.Services.TryAddScoped<IEqualityComparer<InstanceDefinitionKey>, DefinitionKeyEqualityComparer<InstanceDefinitionKey>>();
        // The caches are singletons, so one instance per key and definition pair lives for the
        // container's lifetime and its contents are shared by every scope.
        builder.Services.TryAddSingleton<IHardwareCache<CpuDefinitionKey, CpuDefinition>, HardwareCache<CpuDefinitionKey, CpuDefinition>>();
        builder.Services.TryAddSingleton<IHardwareCache<ControllerDefinitionKey, ControllerDefinition>, HardwareCache<ControllerDefinitionKey, ControllerDefinition>>();
        builder.Services.TryAddSingleton<IHardwareCache<DiskDefinitionKey, DiskDefinition>, HardwareCache<DiskDefinitionKey, DiskDefinition>>();
        builder.Services.TryAddSingleton<IHardwareCache<InstanceDefinitionKey, InstanceDefinition>, HardwareCache<InstanceDefinitionKey, InstanceDefinition>>();

        // AddScoped rather than TryAdd keeps both seeders, so resolving
        // IEnumerable<IContextSeeder> yields MetricMappingSeeder and then SettingsSeeder, in
        // registration order.
        builder.Services.AddScoped<IContextSeeder, MetricMappingSeeder>();
        builder.Services.AddScoped<IContextSeeder, SettingsSeeder>();
            
        // DefaultDatabaseSeeder is used only if no IDatabaseSeeder was registered before this
        // call.
        builder.Services.TryAddScoped<IDatabaseSeeder, DefaultDatabaseSeeder>();

        builder.Services.AddDbContext<MetaContext>(contextOptionsAction);
        builder.Services.TryAddScoped<IPredictionPlanStore, PredictionPlanStore>();
        builder.Services.TryAddScoped<ISystemProfileStore, SystemProfileStore>();
            
        builder.Services.TryAddScoped<IDemandStore, DemandStore>();

        // Null source collections and values map to null instead of empty or default objects,
        // expression trees can be translated between mapped types, and with constructor mapping
        // off, destinations are built through their members. Profiles come only from assemblies
        // already loaded in the AppDomain whose full name starts with the given prefix, so an
        // assembly loaded later is not scanned; IMapper is transient.
        builder.Services.AddAutoMapper(configuration =>
        {
            configuration.AllowNullCollections = true;
            configuration.AllowNullDestinationValues = true;
            configuration.AddExpressionMapping();
            configuration.DisableConstructorMapping();
        }, AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName!.StartsWith("MideNo")), ServiceLifetime.Transient);

        // Add System Types
        SettingTypeFactory.RegisterSettingType(SettingType.Calibration, typeof(CalibrationSettings));
        // These mappings go through the SettingTypeFactory type rather than the service
        // collection, so they are not tied to this container and run again on every call of this
        // method.
        SettingTypeFactory.RegisterSettingType(SettingType.HardwareRevision, typeof(Predictor.Models.Hardware.DefinitionFileVersion));

        return builder;
    }

    #endregion
}
