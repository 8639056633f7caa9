using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Core.Extensions.Certificates;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddCertificateExtension(this IServiceCollection services)
    {
        if(services == null)
        {
            throw new ArgumentNullException(nameof(services));
        }

        // Allow a unique instance of the validation logic to be shared with consumers via dependency injection.
        services.TryAddSingleton<ICertificateValidation, CertificateValidation>();

        return services;
    }
}
