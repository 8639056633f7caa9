using Microsoft.Extensions.DependencyInjection;

namespace Extensions.Cryptography.Configuration
{
    /// <summary>
    /// Exposes the service collection so extension methods can add registrations to it.
    /// </summary>
    public interface ICryptographyBuilder
    {
        /// <summary>
        /// The <see cref="IServiceCollection"/> instance.
        /// </summary>
        IServiceCollection Services { get; }
    }
}
