/*
 * Flattens LDAP settings stored in the database into configuration key/value pairs. Each load,
 * LoadAsync opens a fresh LdapContext from the source's options and replaces Data with the
 * dictionary built by LoadDataAsync. Server rows become indexed entries under Ldap:Servers. The
 * authentication mode, the error display flag and the default access are added as single keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Core.EntityFramework.Configuration;
using AuthenticationMode = Identity.Configuration.AuthenticationMode;
using Ldap = Identity.Configuration.LdapAuthenticationOptions;
using Identity.EntityFramework.Extensions;
using Identity.EntityFramework.Entities.Ldap;

namespace Identity.EntityFramework.Configuration;

public class EfLdapConfigurationProvider : EfConfigurationProvider<EfLdapConfigurationSource, LdapContext>
{
    public EfLdapConfigurationProvider(EfLdapConfigurationSource source)
        : base(source)
    {
    }

    protected override async Task LoadAsync(bool reload)
    {
        await using var dbContext = new LdapContext(Source.Options);
        Data = await LoadDataAsync(dbContext);
    }

    private async Task<IDictionary<string, string>> LoadDataAsync(LdapContext context)
    {
        var authenticationMode = await context.GetAuthenticationModeAsync();
        var displayLdapErrors = await context.GetDisplayLdapErrorsAsync();
        var defaultAccess = await context.GetDefaultAccessAsync();
        var servers = await context.LdapAuthenticationOptions.OrderBy(x => x.Order).ToListAsync();
        
        // Order is left out of the keys because it supplies the array index instead.
        var properties = typeof(LdapAuthenticationOptions).GetProperties().Where(x => x.Name != nameof(LdapAuthenticationOptions.Order)).ToList();

        // A server with Order 1 yields keys under Ldap:Servers:0, such as
        // Ldap:Servers:0:Credentials:BindDn. Gaps in Order leave gaps in the indexes. Two servers
        // with the same Order make the outer ToDictionary throw on the duplicate key. Null
        // property values stay as null entries.
        var result = servers.SelectMany(server => properties.ToDictionary(x => $"{nameof(Ldap)}:{nameof(Ldap.Servers)}:{server.Order-1}:{GetPropertyName(x.Name)}", x => x.GetValue(server)?.ToString())).ToDictionary(x => x.Key, x => x.Value);
        result[$"{nameof(Ldap)}:{nameof(Ldap.Enabled)}"] = authenticationMode.HasFlag(AuthenticationMode.Ldap).ToString();
        result[$"IdentityProvider:{nameof(AuthenticationMode)}"] = ((short)authenticationMode).ToString();
        result[$"{nameof(Ldap)}:{nameof(Ldap.DisplayLdapErrors)}"] = displayLdapErrors.ToString();
        result[$"{nameof(Ldap)}:{nameof(Ldap.DefaultAccess)}"] = defaultAccess;

        return result;
    }

    /// <summary>
    /// Moves BindDn and Password under a Credentials section, giving keys like
    /// Ldap:Servers:0:Credentials:Password. Every other property keeps its own name.
    /// </summary>
    private string GetPropertyName(string name) =>
        name switch
        {
            nameof(LdapAuthenticationOptions.BindDn) => $"{nameof(Identity.Models.Ldap.LdapServerOptions.Credentials)}:{name}",
            nameof(LdapAuthenticationOptions.Password) => $"{nameof(Identity.Models.Ldap.LdapServerOptions.Credentials)}:{name}",
            _ => name
        };
}
