using Extensions.FileSystem.Abstractions;
using Microsoft.Extensions.DependencyInjection.Extensions;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

public static class FileAbstractionsServiceCollectionExtensions
{
    /// <summary>
    /// Registers the local file system behind <see cref="IFile"/>.
    /// </summary>
    public static IServiceCollection AddFileAbstractions(this IServiceCollection services)
    {
        services.TryAddSingleton<IFile, PhysicalFile>();
        return services;
    }
}
