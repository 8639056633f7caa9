using System;
using Microsoft.Extensions.DependencyInjection;

namespace Extensions.DependencyInjection;

public static class OptionsServiceCollectionExtensions
{
    /// <summary>
    /// Configures the named options with a service taken from the container.
    /// </summary>
    public static IServiceCollection Configure<TOptions, TDep>(this IServiceCollection services, string name,
        Action<TOptions, TDep> configure) where TOptions : class where TDep : class
    {
        services.AddOptions<TOptions>(name).Configure(configure);
        return services;
    }
}
