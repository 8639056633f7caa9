/*
 * Registers logging with the Microsoft.Extensions.Logging builder and, separately, the audit
 * service. AddLogging hands off to AddDefaultConfiguration. AddAuditLogging binds AuditOptions and
 * registers what SerilogAuditService needs to read the current request.
 */
using Extensions.Logging;
using Extensions.Logging.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using MideNo.Extensions.Logging.Models;
using MideNo.Extensions.Logging.Services;

namespace Extensions.Logging.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// This is a wrapper over the framework's AddLogging, so callers get the default setup from a
    /// single IConfiguration argument.
    /// </summary>
    public static IServiceCollection AddLogging(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        return services.AddLogging(builder =>
        {
            builder.AddDefaultConfiguration(configuration);
        });
    }

    public static ILoggingBuilder AddDefaultConfiguration(this ILoggingBuilder builder, IConfiguration configuration)
    {
        if (builder is null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        if (configuration is null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // This reads levels and filters from the "Logging" section before adding the console and
        // debug providers.
        builder.AddConfiguration(configuration.GetSection("Logging"));
        builder.AddConsole();
        builder.AddDebug();

        return builder;
    }

    public static IServiceCollection AddAuditLogging(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<AuditOptions>(configuration.GetSection("Audit"));
        // SerilogAuditService depends on this accessor to fill missing fields from the request in
        // progress.
        services.AddHttpContextAccessor();
        // This is a single shared instance, which reads per-request data only through the
        // accessor.
        services.AddSingleton<IAuditService, SerilogAuditService>();

        return services;
    }
}
