using Identity.EntityFramework;
using Identity.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Service collection extensions.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Configures the Ef ldap config builder.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="optionsAction">The options action.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">builder</exception>
    public static IConfigurationBuilder AddEfLdapConfiguration(this IConfigurationBuilder builder, Action<IServiceProvider, DbContextOptionsBuilder>? optionsAction)
    {
        // The builder is checked before any configuration source is set up or added.
        if (builder is null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        // The LDAP source is configured with LdapContext, which is separate from the
        // IdentityContext the SAML source uses.
        var options = builder.ConfigureEfConfigurationSource<LdapContext>(optionsAction);

        return builder.Add(new EfLdapConfigurationSource(options.Options));
    }     

    /// <summary>
    /// Configures the Ef saml config builder.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <param name="optionsAction">The options action.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException">builder</exception>
    public static IConfigurationBuilder AddEfSamlConfiguration(
        this IConfigurationBuilder builder, Action<IServiceProvider, DbContextOptionsBuilder>? optionsAction)
    {
        if (builder is null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        // The SAML source uses IdentityContext, the same context type the SAML options store
        // writes through.
        var options = builder.ConfigureEfConfigurationSource<IdentityContext>(optionsAction);

        return builder.Add(new EfSamlConfigurationSource(options.Options));
    }
}
