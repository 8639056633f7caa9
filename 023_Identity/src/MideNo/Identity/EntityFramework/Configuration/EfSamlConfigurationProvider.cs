/*
 * Builds configuration key/value pairs for SAML from the database. Each load, LoadAsync opens a
 * new IdentityContext from the source's options and replaces Data with the result of
 * LoadDataAsync. That result combines the authentication mode, the SamlDefaultAccess setting and
 * the properties of the first SAML options row returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using AuthenticationMode = Identity.Configuration.AuthenticationMode;
using Saml = MideNo.Identity.Configuration.SamlAuthenticationOptions;
using MideNo.Identity.EntityFramework.Entities;
using MideNo.Identity.EntityFramework.Entities.Saml;
using Core.EntityFramework.Configuration;
using Identity.EntityFramework.Extensions;

namespace Identity.EntityFramework.Configuration;

public class EfSamlConfigurationProvider : EfConfigurationProvider<EfSamlConfigurationSource, IdentityContext>
{
    public EfSamlConfigurationProvider(EfSamlConfigurationSource source)
        : base(source)
    {
    }

    protected override async Task LoadAsync(bool reload)
    {
        await using var dbContext = new IdentityContext(Source.Options);
        Data = await LoadDataAsync(dbContext);
    }

    private async Task<IDictionary<string, string>> LoadDataAsync(IdentityContext context)
    {
        var authenticationMode = await context.GetAuthenticationModeAsync();
        // Yields null when no Global SamlDefaultAccess setting exists, so the DefaultAccess key
        // then holds null.
        var defaultAccess = await context.Settings.Where(x => x.Type == SettingType.Global && x.Name == "SamlDefaultAccess").Select(x => x.Value).FirstOrDefaultAsync();

        // Id is left out of the keys, and every other public property becomes Saml:{PropertyName}.
        var properties = typeof(SamlAuthenticationOptions).GetProperties().Where(x => x.Name != "Id").ToList();
        var samlAuthenticationOptions = await context.SamlAuthenticationOptions.FirstOrDefaultAsync();
        
        var result = new Dictionary<string, string>
        {
            [$"{nameof(Saml)}:{nameof(Saml.Enabled)}"] = authenticationMode.HasFlag(AuthenticationMode.Saml).ToString(),
            [$"IdentityProvider:{nameof(AuthenticationMode)}"] = ((short)authenticationMode).ToString(),
            [$"{nameof(Saml)}:DefaultAccess"] = defaultAccess,
        };
        
        // With no SAML options row, only the three base keys are produced.
        if (samlAuthenticationOptions != null)
        {
            // ReSharper disable once GenericEnumeratorNotDisposed
            foreach (var property in properties)
            {
                var val = property.GetValue(samlAuthenticationOptions);
                // Null properties are skipped rather than stored as null, so their keys are
                // absent.
                if (val != null)
                {
                    result[$"{nameof(Saml)}:{property.Name}"] = val.ToString();
                }
            }
        }
        

        return result;
    }
}
