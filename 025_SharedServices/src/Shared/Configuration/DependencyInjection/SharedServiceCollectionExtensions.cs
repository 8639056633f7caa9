using Core.Paging;
using Core.Serialization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shared.Services;
using Shared.Services.Cache;
using Shared.Services.Responses;
using Shared.Services.Responses.Parsers;
using Shared.Services.Validation;

namespace Shared.Configuration.DependencyInjection;

/// <summary>
/// Carries the service collection to the shared extensions, such as the EF stores.
/// </summary>
public interface ISharedBuilder
{
    IServiceCollection Services { get; }
}

public class SharedBuilder(IServiceCollection services) : ISharedBuilder
{
    public IServiceCollection Services { get; } = services ?? throw new ArgumentNullException(nameof(services));
}

public static class SharedServiceCollectionExtensions
{
    /// <summary>
    /// Registers the shared services; a service registered before is kept. The engine connection
    /// (AddMqConnector) and the stores are added by the host.
    /// </summary>
    public static ISharedBuilder AddShared(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddScoped<IAnalyticService, AnalyticService>();
        services.TryAddScoped<IConfigurationService, ConfigurationService>();
        services.TryAddScoped<ISystemService, SystemService>();
        services.TryAddScoped<ITableResultParser, TableResultParser>();
        services.TryAddScoped<IAnalyticServicePagedResultParser, AnalyticServicePagedResultParser>();
        services.TryAddScoped<IIntervalValidator, IntervalValidator>();
        services.TryAddScoped<ISerializer, JsonSerializer>();
        services.TryAddScoped<IPagingValidator, DefaultPagingValidator>();
        services.TryAddSingleton<IIntervalSizeCache, IntervalSizeCache>();
        services.TryAddSingleton<ISystemCache, SystemCache>();

        return new SharedBuilder(services);
    }
}
