/*
 * Relaxes redirect URI checks per client. Clients whose configured entry has ValidateRedirects set
 * to false accept any redirect and post-logout redirect URI, while all others go through the
 * inherited strict validation.
 */
using System;
using System.Threading.Tasks;
using AuthenticationServer.Configuration;
using AuthenticationServer.Extensions;
using Duende.IdentityServer.Validation;
using Microsoft.Extensions.Options;

namespace AuthenticationServer.Services.Validation
{
    public class RedirectUriValidator : StrictRedirectUriValidator
    {
        private readonly ClientsOptions _options;

        public RedirectUriValidator(IOptionsSnapshot<ClientsOptions> options)
        {
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        }

        public override Task<bool> IsRedirectUriValidAsync(string requestedUri, Duende.IdentityServer.Models.Client client)
        {
            // The entry is found by the client's ID in the bound ClientsOptions. Validation is
            // skipped only when ValidateRedirects is false.
            var clientData = _options.GetClient(client.ClientId);
            if (clientData.ValidateRedirects == false)
            {
                return Task.FromResult(true);
            }
            return base.IsRedirectUriValidAsync(requestedUri, client);
        }

        public override Task<bool> IsPostLogoutRedirectUriValidAsync(string requestedUri, Duende.IdentityServer.Models.Client client)
        {
            // The same rule as for sign-in redirects, applied here to post-logout URIs.
            var clientData = _options.GetClient(client.ClientId);
            if (clientData.ValidateRedirects == false)
            {
                return Task.FromResult(true);
            }
            return base.IsPostLogoutRedirectUriValidAsync(requestedUri, client);
        }
    }
}
