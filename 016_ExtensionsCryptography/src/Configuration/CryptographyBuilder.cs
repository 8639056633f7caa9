/*
 * Carries the service collection that cryptography registrations are added to. The constructor
 * throws ArgumentNullException for a null collection, so Services is never null once the builder
 * exists.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

namespace Extensions.Cryptography.Configuration
{
    public class CryptographyBuilder : ICryptographyBuilder
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection" />.</param>
        public CryptographyBuilder(IServiceCollection services) => Services = services ??
                                                                              throw new ArgumentNullException(
                                                                                  nameof(services));

        /// <inheritdoc />
        public IServiceCollection Services { get; }
    }
}
