/*
 * Uses reflection to scan the assembly that declares TService, and registers each public concrete
 * class assignable to TService under the service type TService with the given lifetime. AddAll
 * adds every match. TryAddAll leaves out any implementation type already registered for TService.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Extensions.DependencyInjection;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers every public concrete class of the service type's assembly that implements it.
    /// </summary>
    public static IServiceCollection AddAll<TService>(this IServiceCollection services, ServiceLifetime lifetime)
    {
        // Plain Add keeps duplicates, so calling AddAll twice registers each class twice.
        foreach (var descriptor in Implementations<TService>(lifetime))
            services.Add(descriptor);

        return services;
    }

    /// <summary>
    /// As <see cref="AddAll{TService}"/>, skipping implementations already registered.
    /// </summary>
    public static IServiceCollection TryAddAll<TService>(this IServiceCollection services, ServiceLifetime lifetime)
    {
        services.TryAddEnumerable(Implementations<TService>(lifetime));
        return services;
    }

    /// <summary>
    /// Only TService's own assembly is scanned. Nested public classes are left out, because
    /// IsPublic is false for nested types.
    /// </summary>
    private static ServiceDescriptor[] Implementations<TService>(ServiceLifetime lifetime) =>
        typeof(TService).Assembly.GetTypes()
            .Where(type => type.IsClass && !type.IsAbstract && type.IsPublic && typeof(TService).IsAssignableFrom(type))
            .Select(type => new ServiceDescriptor(typeof(TService), type, lifetime))
            .ToArray();
}
