/*
 * Builds the login page view model from the authorization request behind a return URL. When that
 * request names an identity provider that is a registered authentication scheme, the model is
 * narrowed to that provider alone. Otherwise it lists every scheme with a display name and drops
 * the LDAP and SAML schemes when their options are disabled. It then applies the requesting
 * client's local-login flag and provider restrictions. The overload taking a posted model rebuilds
 * from its return URL and then copies the user's entries back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AuthenticationServer.Configuration;
using AuthenticationServer.ViewModels.Web.Account;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Identity.Configuration;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using MideNo.Identity.Configuration;

namespace AuthenticationServer.Services
{
    public class LoginModelService : ILoginModelService
    {
        /// <summary>
        /// Options are read once, at construction, from IOptionsSnapshot, so their values stay
        /// fixed for the life of this service instance.
        /// </summary>
        private readonly IdentityProviderOptions _identityProviderOptions;
        private readonly LdapAuthenticationOptions _ldapOptions;
        private readonly SamlAuthenticationOptions _samlOptions;

        private readonly IIdentityServerInteractionService _interactionService;
        private readonly IClientStore _clientStore;
        private readonly IAuthenticationSchemeProvider _schemeProvider;

        public LoginModelService(IIdentityServerInteractionService interactionService,
                                IAuthenticationSchemeProvider schemeProvider,
                                IClientStore clientStore,
                                IOptionsSnapshot<LdapAuthenticationOptions> ldapOptionsAccessor,
                                IOptionsSnapshot<SamlAuthenticationOptions> samlOptionsAccessor,
                                IOptionsSnapshot<IdentityProviderOptions> identityProviderOptionsAccessor)
        {
            _identityProviderOptions = identityProviderOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(identityProviderOptionsAccessor));
            _ldapOptions = ldapOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(ldapOptionsAccessor));
            _samlOptions = samlOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(samlOptionsAccessor));

            _interactionService = interactionService ?? throw new ArgumentNullException(nameof(interactionService));
            _clientStore = clientStore ?? throw new ArgumentNullException(nameof(clientStore));
            _schemeProvider = schemeProvider ?? throw new ArgumentNullException(nameof(schemeProvider));
        }

        public async Task<LoginViewModel> BuildLoginViewModelAsync(LoginViewModel model)
        {
            // Rebuilding from the return URL recomputes the providers and flags. The posted fields
            // are copied afterwards so that a redisplayed form keeps what the user typed.
            var vm = await BuildLoginViewModelAsync(model.ReturnUrl);
            vm.UserName = model.UserName;
            vm.Password = model.Password;
            vm.RememberMe = model.RememberMe;
            vm.Provider = model.Provider;
            return vm;
        }

        public async Task<LoginViewModel> BuildLoginViewModelAsync(string returnUrl)
        {
            var context = await _interactionService.GetAuthorizationContextAsync(returnUrl);
            // The IdP hint is honoured only if it matches a registered scheme. An unknown name
            // falls through to the full provider list below.
            if (context?.IdP != null && await _schemeProvider.GetSchemeAsync(context.IdP) != null)
            {
                var local = context.IdP == "local";
                var idpModel = new LoginViewModel
                {
                    ReturnUrl = returnUrl,
                    UserName = context.LoginHint
                };

                // A "local" hint yields a model with no external providers. Only ReturnUrl,
                // UserName and, for other schemes, ExternalProviders are set here, so every other
                // setting keeps the view model's defaults.
                if (!local)
                {
                    idpModel.ExternalProviders = new[] { new ExternalProviderViewModel { AuthenticationScheme = context.IdP } };
                }

                return idpModel;
            }

            var schemes = await _schemeProvider.GetAllSchemesAsync();

            // Example: schemes Ldap, Saml and Google, all with display names, with LDAP disabled
            // and SAML enabled, leave Saml and Google. Schemes without a display name are never
            // listed.
            var providers = schemes.Where(x => x.DisplayName != null && (_ldapOptions.Enabled || x.Name != "Ldap") && (_samlOptions.Enabled || x.Name != "Saml")).Select(x => new ExternalProviderViewModel
            {
                DisplayName = x.DisplayName,
                AuthenticationScheme = x.Name
            }).ToList();

            var allowLocal = true;
            // With no context, or a client that is unknown or disabled, local login stays allowed
            // and the provider list is kept as filtered above.
            if (context?.Client.ClientId != null)
            {
                var client = await _clientStore.FindEnabledClientByIdAsync(context.Client.ClientId);
                if (client != null)
                {
                    allowLocal = client.EnableLocalLogin;

                    // A null or empty restriction list means no restriction. With restrictions
                    // ["Google"], the list above shrinks to Google alone.
                    if (client.IdentityProviderRestrictions != null && client.IdentityProviderRestrictions.Any())
                    {
                        providers = providers.Where(provider => client.IdentityProviderRestrictions.Contains(provider.AuthenticationScheme)).ToList();
                    }
                }
            }

            // Local login needs both the client's flag and the Local flag in AuthenticationMode.
            // Provider defaults to the first listed scheme, or to "local" when the list is empty.
            return new LoginViewModel
            {
                AllowRememberLogin = _identityProviderOptions.AllowRememberMe,
                EnableLocalLogin = allowLocal && _identityProviderOptions.AuthenticationMode.HasFlag(AuthenticationMode.Local),
                ReturnUrl = returnUrl,
                UserName = context?.LoginHint,
                ExternalProviders = providers.ToArray(),
                Provider = providers.FirstOrDefault()?.AuthenticationScheme ?? "local"
            };
        }
    }
}
