/*
 * Signs users in through external identity providers for an IdentityServer login page, covering
 * LDAP, SAML and any other remote scheme. Challenge checks the return URL and builds external
 * authentication properties. LDAP credentials are verified within the same request by ProcessLdap,
 * which writes the principal to IdentityServer's external cookie scheme and redirects to Callback.
 * SAML is challenged with Callback as its redirect target, and other schemes are challenged with
 * the return URL. Callback reads the external login, restores the return URL, and either signs in
 * the linked account or provisions a local user with filtered claims and a default role, then
 * raises audit events. The LDAP path depends on a second login, keyed by the provider name plus
 * "_UN" and the normalized username, which Callback adds when it provisions an LDAP user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AuthenticationServer.Configuration;
using AuthenticationServer.Events;
using AuthenticationServer.Extensions;
using AuthenticationServer.Services;
using AuthenticationServer.ViewModels.Web;
using AuthenticationServer.ViewModels.Web.Account;
using Core.Api.Extensions;
using Identity.Configuration;
using Identity.Models;
using Identity.Services;
using Duende.IdentityServer;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MideNo.Identity.Configuration;
using MideNo.Identity.Stores;
using Claim = System.Security.Claims.Claim;

namespace AuthenticationServer.Controllers.Web
{
    /// <summary>
    /// Open to anonymous callers, since these actions are how a user without a local session signs
    /// in.
    /// </summary>
    [AllowAnonymous]
    public class ExternalController : Controller
    {
        /// <summary>
        /// Standard SAML session-index claim type, used in two places: the Callback audit event and
        /// BuildExternalSignInClaims, which copies it to the Sustainsys session-index type when
        /// that claim is absent.
        /// </summary>
        private const string SamlSessionIndexClaimType = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sessionindex";
        private readonly IIdentityServerInteractionService _interaction;
        private readonly IEventService _eventService;
        /// <summary>
        /// The SAML options hold switches and defaults (Enabled, DefaultAccess, DisplaySamlErrors,
        /// EntityId), while the store supplies the IdP metadata that ProcessSaml loads on each
        /// request.
        /// </summary>
        private readonly LdapAuthenticationOptions _ldapAuthenticationOptions;
        private readonly SamlAuthenticationOptions _samlAuthenticationOptions;
        private readonly ISamlAuthenticationOptionsStore _samlAuthenticationOptionsStore;
        private readonly UserService _userService;
        private readonly SignInManager<User> _signInManager;
        private readonly IConfigurationService _configurationService;
        private readonly IdentityProviderOptions _identityProviderOptions;
        private readonly IdentityOptions _identityOptions;
        private readonly ILogger<ExternalController> _logger;
        private readonly ILoginModelService _loginModelService;

        /// <summary>
        /// Options come from snapshots, so their values are resolved once per request. A null
        /// accessor or service throws ArgumentNullException here instead of failing later inside an
        /// action.
        /// </summary>
        public ExternalController(
            IOptionsSnapshot<IdentityProviderOptions> identityProviderOptionsAccessor,
            IOptionsSnapshot<LdapAuthenticationOptions> ldapAuthenticationOptionsAccessor,
            IOptionsSnapshot<SamlAuthenticationOptions> samlAuthenticationOptionsAccessor,
            ISamlAuthenticationOptionsStore samlAuthenticationOptionsStore,
            IOptionsSnapshot<IdentityOptions> identityOptionsAccessor,
            UserService userService,
            SignInManager<User> signInManager,
            IIdentityServerInteractionService interaction,
            ILoginModelService loginModelService,
            IConfigurationService configurationService,
            IEventService eventService,
            ILogger<ExternalController> logger)
        {
            _identityProviderOptions = identityProviderOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(identityProviderOptionsAccessor));
            _ldapAuthenticationOptions = ldapAuthenticationOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(ldapAuthenticationOptionsAccessor));
            _samlAuthenticationOptions = samlAuthenticationOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(samlAuthenticationOptionsAccessor));
            _samlAuthenticationOptionsStore = samlAuthenticationOptionsStore ?? throw new ArgumentNullException(nameof(samlAuthenticationOptionsStore));
            _identityOptions = identityOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(identityOptionsAccessor));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _signInManager = signInManager ?? throw new ArgumentNullException(nameof(signInManager));
            _interaction = interaction ?? throw new ArgumentNullException(nameof(interaction));
            _loginModelService = loginModelService ?? throw new ArgumentNullException(nameof(loginModelService));
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }
        
        [HttpPost]
        public async Task<IActionResult> Challenge(LoginViewModel model)
        {
            // An empty return URL becomes the site root, so the check below always has a value to
            // test.
            if (string.IsNullOrEmpty(model.ReturnUrl))
            {
                model.ReturnUrl = "/";
            }
            // The URL must pass either the controller's IsSafeReturnUrl check or IdentityServer's
            // IsValidReturnUrl. Otherwise the request ends before any provider is contacted.
            if (!this.IsSafeReturnUrl(model.ReturnUrl) && !_interaction.IsValidReturnUrl(model.ReturnUrl)) throw new Exception("Invalid return Url.");

            // SignInManager puts ReturnUrl in RedirectUri and the provider name in Items. Each
            // branch below starts from this property bag.
            var props = _signInManager.ConfigureExternalAuthenticationProperties(model.Provider, model.ReturnUrl);

            // LDAP credentials ride in the property bag's Items because ProcessLdap authenticates
            // inside this request. RememberMe is stored as "True" or "False" and is parsed back
            // with bool.TryParse.
            if (model.Provider.IsLdap())
            {
                props.Items["user"] = model.UserName;
                props.Items["password"] = model.Password;
                props.Items["rememberMe"] = model.RememberMe.ToString();
                return await ProcessLdap(props, model.Provider);
            }
            else if (model.Provider.IsSaml())
            {
                return await ProcessSaml(props, model.Provider);
            }
            // Any provider that is neither LDAP nor SAML is challenged directly, with the caller's
            // return URL as the redirect target.
            return Challenge(props, model.Provider);
        }

        private async Task<IActionResult> ProcessLdap(AuthenticationProperties properties, string provider)
        {
            // Finds an existing account through its secondary "<provider>_UN" login, keyed by the
            // normalized username. Callback creates that login when it provisions an LDAP user.
            var user = await _userService.FindByLoginAsync(provider + "_UN", _userService.KeyNormalizer.NormalizeName(properties.Items["user"]));
            string loginProviderKey = null;
            if (user != null)
            {
                // For a known account, the provider's primary login key (the directory identifier
                // seen at first sign-in) is kept for the comparison after authentication and
                // passed along as "providerKey".
                var providerKeys = await _userService.GetLoginsAsync(user);
                var loginProviderKeys = providerKeys.FirstOrDefault(x => x.LoginProvider == provider);
                if (loginProviderKeys != null)
                {
                    loginProviderKey = loginProviderKeys.ProviderKey;
                    properties.Items["providerKey"] = loginProviderKeys.ProviderKey;
                }
            }
            
            // The properties, including the credentials, are placed in the request's Items under
            // "authentication" before the "Ldap" scheme is authenticated in this same request.
            HttpContext.Items["authentication"] = properties;
            
            // A missing or unparsable flag counts as non-persistent. For example, "True" gives
            // true and "yes" gives false.
            var isPersistent = bool.TryParse(properties.Items["rememberMe"], out var rememberMe) && rememberMe;
            // Authenticate is called instead of Challenge because the credentials are already in
            // hand. No browser round trip is needed.
            var result = await HttpContext.AuthenticateAsync("Ldap");
            if (!result.Succeeded)
            {
                // The login form is rebuilt with the submitted username, password and remember-me
                // value so the page redisplays what was entered.
                var model = await _loginModelService.BuildLoginViewModelAsync(properties.RedirectUri);
                model.UserName = properties.Items["user"];
                model.Password = properties.Items["password"];
                model.RememberMe = isPersistent;

                // A failure reason is worked out for the audit event. The account found by the
                // "_UN" login, if any, is passed so the reason can tell username failures from
                // password failures.
                var (failureReason, auditUser, roles) = await GetDetailedLoginFailureInfoAsync(model.UserName, user, result.Failure);
                await _eventService.RaiseAsync(new UserLoginFailureEvent(model.Provider, model.UserName, failureReason, true,
                    auditUser?.Id, auditUser?.DisplayName, loginProviderKey, null, HttpContext.GetClientIpAddress(),
                    roles?.ToArray()));

                // DisplayLdapErrors chooses between one line per failing server, such as "dc1 -
                // message", or the base exception's message, and a single generic message.
                if (_ldapAuthenticationOptions.DisplayLdapErrors)
                {
                    if (result.Failure is LdapAuthenticationException ldapAuthenticationException)
                    {
                        foreach (var (key, e) in ldapAuthenticationException.ServerExceptions)
                        {
                            ModelState.AddModelError(string.Empty, key + " - " + e.Message);
                        }
                    }
                    else
                    {
                        ModelState.AddModelError(string.Empty, result.Failure.GetBaseException().Message);
                    }
                }
                else
                {
                    ModelState.AddModelError(string.Empty, "Invalid username or password");
                }

                return View("../Account/Login", model); 
            }
            // When the directory now reports a different NameIdentifier for this username, the
            // stored primary login is removed so the old key no longer stays linked to the
            // account.
            if (loginProviderKey != null && loginProviderKey != result.Principal.GetClaim(ClaimTypes.NameIdentifier))
            {
                await _userService.RemoveLoginAsync(user, provider, loginProviderKey);
            }
            // The redirect goes to Callback, carrying the original return URL as redirectUrl. The
            // third argument records the principal's user id as the XSRF item in the properties.
            var props = _signInManager.ConfigureExternalAuthenticationProperties("Ldap", Url.Action("Callback", new { redirectUrl = properties.RedirectUri }), result.Principal.GetUserId());
            // The return URL is also stored as an item, so RestoreRedirectUrlAsync can recover it
            // if the query value is missing.
            props.Items["returnUrl"] = properties.RedirectUri;
            props.IsPersistent = isPersistent;
            // Persists the directory principal in IdentityServer's external cookie scheme.
            // Callback then continues the sign-in from there.
            await HttpContext.SignInAsync(IdentityServerConstants.ExternalCookieAuthenticationScheme, result.Principal, props);
            return Redirect(props.RedirectUri);
        }

        private async Task<IActionResult> ProcessSaml(AuthenticationProperties properties, string provider)
        {
            try
            {
                // A disabled SAML setup returns the login view with an error. No audit event is
                // raised for this case.
                if (!_samlAuthenticationOptions.Enabled)
                {
                    _logger.LogWarning("SAML authentication is disabled but was requested");
                    ModelState.AddModelError(string.Empty, "SAML authentication is not available");
                    var viewModel = await _loginModelService.BuildLoginViewModelAsync(properties.RedirectUri);
                    return View("../Account/Login", viewModel);
                }

                // A null configuration throws into the catch below, which audits it as a
                // configuration error and shows the login view.
                var config = await _samlAuthenticationOptionsStore.GetAsync();
                if (config == null)
                {
                    throw new InvalidOperationException("SAML configuration not found in database");
                }
                
                // Validate that we have configuration (metadata URL or XML)
                if (string.IsNullOrEmpty(config.IdpMetadataUrl) && 
                    string.IsNullOrEmpty(config.IdpMetadataXml) && 
                    string.IsNullOrEmpty(config.MetadataXml))
                {
                    // Only the URL and the two XML lengths are logged, not the metadata content.
                    _logger.LogError("SAML configuration validation failed - IdpMetadataUrl: '{Url}', IdpMetadataXml: {XmlLength}, MetadataXml: {Xml2Length}", 
                        config.IdpMetadataUrl ?? "null", 
                        config.IdpMetadataXml?.Length ?? 0,
                        config.MetadataXml?.Length ?? 0);
                    throw new InvalidOperationException("SAML is not properly configured - missing IdP metadata URL or XML");
                }

                // Builds an absolute Callback URL with the current request scheme and no
                // redirectUrl query. Callback therefore restores the return URL from the
                // "returnUrl" item.
                var callback = Url.Action("Callback", "External", null, this.Request.Scheme);
                var samlProps = _signInManager.ConfigureExternalAuthenticationProperties("Saml", callback);
                
                samlProps.Items["returnUrl"] = properties.RedirectUri;
                samlProps.RedirectUri = callback;
                // Must run before the challenge so the force-authentication item is part of the
                // properties the SAML handler receives.
                ApplyForceAuthenticationIfRequested(samlProps);

                _logger.LogInformation("Initiating SAML authentication with IdP metadata: {MetadataUrl}", 
                    config.IdpMetadataUrl ?? "XML");

                return Challenge(samlProps, "Saml");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error initiating SAML authentication");
                await _eventService.RaiseAsync(new SamlLoginFailureEvent("unknown", "Failed to initiate SAML authentication", true, null, null, null, null, HttpContext.GetClientIpAddress(), _samlAuthenticationOptions.EntityId, SamlFailureReason.ConfigurationError, null));
                ModelState.AddModelError(string.Empty, _samlAuthenticationOptions.DisplaySamlErrors ? $"SAML configuration error: {ex.Message}" : "Authentication service is currently unavailable. Please try again later.");
                var viewModel = await _loginModelService.BuildLoginViewModelAsync(properties.RedirectUri);
                return View("../Account/Login", viewModel);
            }
        }

        [HttpGet]
        public async Task<IActionResult> Callback(string redirectUrl)
        {
            // Reads the external login left by the provider's handler, or by ProcessLdap. Without
            // it there is nothing to sign in, so the request fails.
            var info = await _signInManager.GetExternalLoginInfoAsync();
            if (info == null)
            {
                throw new Exception("External authentication error");
            }

            // The query value takes priority. When it is absent, the stored "returnUrl" item is
            // used, so SAML callbacks, which carry no query, still find their destination.
            redirectUrl = await RestoreRedirectUrlAsync(redirectUrl, info);

            if (info.LoginProvider.IsSaml())
            {
                _logger.LogInformation("SAML Claims received: {Claims}", 
                    string.Join(", ", info.Principal.Claims.Select(c => $"{c.Type}={c.Value}")));
            }

            // Signs in the account already linked to this provider and key, if there is one.
            // Persistence follows the flag carried in the external properties.
            var result = await _signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, info.AuthenticationProperties?.IsPersistent ?? false);
            var email = info.Principal.GetEmail();
            // The email match is used only when no linked login exists. It decides between
            // provisioning a new user and stopping on an email collision.
            var user = email == null ? null : await _userService.FindByEmailAsync(email);
            
            if (result.Succeeded)
            {
                // The account the login is linked to signs in, not another one that shares its email.
                user = await _userService.FindByLoginAsync(info.LoginProvider, info.ProviderKey);
                if (user != null) 
                {
                    // SignInManager.SignOutAsync clears the session just issued so it can be
                    // reissued with the idp and SAML logout claims that ExternalLoginSignInAsync
                    // does not add.
                    await _signInManager.SignOutAsync();
                    await SignInExternalUserAsync(user, info);
                }
            }
            
            if (!result.Succeeded)
            {
                if (user == null)
                {
                    // Username, email and name claims are dropped because they become User fields
                    // below. For LDAP, NameIdentifier is also dropped. The remaining claims are
                    // stored on the new user.
                    var filtered = new List<Claim>();

                    // Prepare for creating user from external login

                    foreach (var claim in info.Principal.Claims.Where(x => 
                                 x.Type != _identityOptions.ClaimsIdentity.UserNameClaimType &&
                                 x.Type != "email" &&
                                 x.Type != "family_name" &&
                                 x.Type != "given_name" &&
                                 (!info.LoginProvider.IsLdap() || x.Type != ClaimTypes.NameIdentifier)))
                    {
                        // ClaimTypes.Name is stored under the short type "name". For LDAP, role
                        // claims are skipped and the user-id claim is renamed "nameid"; other
                        // claims, such as "phone_number", are kept unchanged.
                        if (claim.Type == ClaimTypes.Name)
                        {
                            filtered.Add(new Claim("name", claim.Value));
                        }
                        else if (!info.LoginProvider.IsLdap() || claim.Type != _identityOptions.ClaimsIdentity.RoleClaimType)
                        {
                            if (info.LoginProvider.IsLdap() && claim.Type == _identityOptions.ClaimsIdentity.UserIdClaimType)
                            {
                                filtered.Add(new Claim("nameid", claim.Value));
                            }
                            else
                            {
                                filtered.Add(claim);
                            }
                        }
                    }

                    // SAML providers differ in which claim carries the username, so several are
                    // tried in order. If only an email is present, its local part is used; an
                    // email beginning "jdoe@" gives "jdoe". Other providers must supply the
                    // user-id claim.
                    string name;
                    if (info.LoginProvider.IsSaml())
                    {
                        name = info.Principal.GetClaim(_identityOptions.ClaimsIdentity.UserIdClaimType) ??
                               info.Principal.GetClaim(ClaimTypes.NameIdentifier) ??
                               info.Principal.GetClaim("uid") ??
                               info.Principal.GetClaim("username") ??
                               info.Principal.GetClaim(ClaimTypes.Name) ??
                               email?.Split('@')[0];
                    }
                    else
                    {
                        name = info.Principal.GetClaim(_identityOptions.ClaimsIdentity.UserIdClaimType);
                    }

                    if (string.IsNullOrWhiteSpace(name))
                    {
                        // No account is created without a username. The claims are logged, the
                        // attempt is audited with the client id if a context exists, and the login
                        // view is shown.
                        _logger.LogError("Cannot create user from external login: no username claim found. Provider: {Provider}, Claims: {Claims}",
                            info.LoginProvider,
                            string.Join(", ", info.Principal.Claims.Select(c => $"{c.Type}={c.Value}")));
                        var missingNameContext = await _interaction.GetAuthorizationContextAsync(redirectUrl);
                        await _eventService.RaiseAsync(new CreateUserFailureEvent("unknown", "unknown", "No username claim provided by identity provider", true, missingNameContext?.Client?.ClientId, info.LoginProvider, info.ProviderKey, null, null, HttpContext.GetClientIpAddress()));
                        ModelState.AddModelError(string.Empty, "Authentication failed: Identity provider did not supply required user information. Please contact your administrator.");

                        var missingNameViewModel = await _loginModelService.BuildLoginViewModelAsync(redirectUrl);
                        return View("../Account/Login", missingNameViewModel);
                    }

                    // Profile fields come from the external principal. PhoneNumber is taken from
                    // the first "phone_number" claim, or left null.
                    user = new User()
                    {
                        UserName = name,
                        Email = info.Principal.GetEmail(),
                        FirstName = info.Principal.GetFirstName(),
                        LastName = info.Principal.GetLastName(),
                        PhoneNumber = info.Principal.Claims.FirstOrDefault(x => x.Type == "phone_number")?.Value
                    };

                    // Create the user
                    
                    var identityResult = await _userService.CreateAsync(user);
                    // Creation errors are audited as a bracketed list of "Code:Description" pairs,
                    // for example "[DuplicateUserName:...]", and are also copied into ModelState
                    // for the redisplayed form.
                    if (!identityResult.Succeeded)
                    {
                        var authorizationContext = await _interaction.GetAuthorizationContextAsync(redirectUrl);
                        await _eventService.RaiseAsync(new CreateUserFailureEvent(user.UserName, user.UserName, "[" + string.Join(",", identityResult.Errors.Select(x => $"{x.Code}:{x.Description}"))+"]", true, authorizationContext?.Client?.ClientId, info.LoginProvider, info.ProviderKey, null, user.DisplayName, HttpContext.GetClientIpAddress()));
                        ModelState.AddModelErrors(identityResult);

                        var viewModel = await _loginModelService.BuildLoginViewModelAsync(redirectUrl);
                        viewModel.UserName = user.UserName;
                        viewModel.RememberMe = info.AuthenticationProperties?.IsPersistent ?? false;

                        return View("../Account/Login", viewModel);
                    }

                    // DistinctBy keeps only the first claim of each type, so a provider sending
                    // two "group" claims stores just the first one.
                    await _userService.AddClaimsAsync(user, filtered.DistinctBy(x => x.Type));

                    // Assign default roles for new users based on provider
                    if (info.LoginProvider.IsLdap() && !string.IsNullOrEmpty(_ldapAuthenticationOptions.DefaultAccess))
                    {
                        var roleResult = await _userService.AddToRoleAsync(user, _ldapAuthenticationOptions.DefaultAccess);
                        if (!roleResult.Succeeded)
                        {
                            _logger.LogError($"Failed to assign role '{_ldapAuthenticationOptions.DefaultAccess}' to user '{user.UserName}'. {roleResult.Errors.ToLogString()}");
                        }
                        else
                        {
                            _logger.LogInformation($"Successfully added user '{user.UserName}' to role '{_ldapAuthenticationOptions.DefaultAccess}'.");
                        }
                    }
                    else if (info.LoginProvider.IsSaml() && !string.IsNullOrEmpty(_samlAuthenticationOptions.DefaultAccess))
                    {
                        var roleResult = await _userService.AddToRoleAsync(user, _samlAuthenticationOptions.DefaultAccess);
                        if (!roleResult.Succeeded)
                        {
                            _logger.LogError($"Failed to assign role '{_samlAuthenticationOptions.DefaultAccess}' to SAML user '{user.UserName}'. {roleResult.Errors.ToLogString()}");
                        }
                        else
                        {
                            _logger.LogInformation($"Successfully added SAML user '{user.UserName}' to role '{_samlAuthenticationOptions.DefaultAccess}'.");
                        }
                    }
                }
                else
                {
                    // An account that already holds this email is not linked to the login without its owner.
                    ModelState.AddModelError(string.Empty, "An account with this email already exists. Please contact your administrator.");
                    return View("../Account/Login", await _loginModelService.BuildLoginViewModelAsync(redirectUrl));
                }

                // Links the primary provider key so later callbacks match through
                // ExternalLoginSignInAsync.
                await _userService.AddLoginAsync(user, info);
                if (info.LoginProvider.IsLdap())
                {
                    // For LDAP users, use the LDAP UserIdClaimType (configurable) for login provider so the logins can be found by it's username.
                    var infoForUsername = new ExternalLoginInfo(info.Principal, info.LoginProvider + "_UN", _userService.KeyNormalizer.NormalizeName(info.Principal.GetClaim(_identityOptions.ClaimsIdentity.UserIdClaimType)), info.ProviderDisplayName);
                    await _userService.AddLoginAsync(user, infoForUsername);
                }
                // These properties leave IsPersistent unset, so this first sign-in of a new user
                // is non-persistent whatever the external flag says.
                var props = new AuthenticationProperties();
                props.StoreTokens(info.AuthenticationTokens);
                props.Items["scheme"] = info.LoginProvider;
                await SignInExternalUserAsync(user, info, props);
            }

            // The authorization context supplies the client id for auditing and the PKCE check
            // that decides how to redirect.
            var context = await _interaction.GetAuthorizationContextAsync(redirectUrl);

            // Covers the case where a successful external sign-in found no account through
            // FindByLoginAsync.
            if (user == null)
                user = await _userService.FindByLoginAsync(info.LoginProvider, info.ProviderKey);
            var roles = await _userService.GetRolesAsync(user);
            
            if (info.LoginProvider.IsSaml())
            {
                // Extract detailed SAML information for audit trail
                var samlNameId = info.Principal.FindFirstValue("http://schemas.xmlsoap.org/claims/issuer") ?? 
                               info.Principal.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
                var sessionIndex = info.Principal.FindFirstValue(SamlSessionIndexClaimType);
                var assertionCredentialId = info.Principal.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/assertionid");
                var nameIdFormat = info.Principal.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidformat");
                
                // Collect all SAML attributes for audit
                var samlAttributes = info.Principal.Claims
                    .GroupBy(c => c.Type)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.Select(c => c.Value)));
                
                await _eventService.RaiseAsync(new SamlLoginSuccessEvent(
                    info.ProviderKey,
                    user.Id,
                    user.UserName,
                    user.DisplayName,
                    true,
                    context?.Client.ClientId,
                    HttpContext.GetClientIpAddress(),
                    samlNameId,
                    nameIdFormat,
                    assertionCredentialId,
                    sessionIndex,
                    samlAttributes,
                    roles.ToArray()
                ));
            }
            else
            {
                await _eventService.RaiseAsync(new UserLoginSuccessEvent(
                    info.LoginProvider,
                    info.ProviderKey,
                    user.Id,
                    user.UserName,
                    user.DisplayName,
                    true,
                    context?.Client.ClientId,
                    HttpContext.GetClientIpAddress(),
                    roles.ToArray()
                ));
            }

            // If the request URL available for redirect after login is part of a OIDC or SAML request, and Pkce is required (implicit flow / SAML) redirect back
            if (context != null)
            {
                // Clients that require PKCE are sent through the Redirect view instead of an HTTP
                // redirect.
                if (context.Client.RequirePkce)
                {
                    return View("Redirect", new RedirectViewModel { RedirectUrl = redirectUrl });
                }
            }

            // DefaultRedirect is passed as the fallback destination to RedirectToLocal.
            return this.RedirectToLocal(redirectUrl, _identityProviderOptions.DefaultRedirect);
        }

        /// <summary>
        /// Sign-in helper shared by the linked-account and new-user paths. When no properties are
        /// passed, persistence is copied from the external properties. Provider tokens and the
        /// scheme name are stored in both cases.
        /// </summary>
        private async Task SignInExternalUserAsync(User user, ExternalLoginInfo info, AuthenticationProperties props = null)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            if (info == null) throw new ArgumentNullException(nameof(info));
            if (props == null) props = new AuthenticationProperties { IsPersistent = info.AuthenticationProperties?.IsPersistent ?? false };

            props.StoreTokens(info.AuthenticationTokens);
            props.Items["scheme"] = info.LoginProvider;

            // BuildExternalSignInClaims returns nothing only when LoginProvider is blank. In every
            // other case the extra claims are added to the principal through
            // SignInWithClaimsAsync.
            var signInClaims = BuildExternalSignInClaims(info);
            if (signInClaims.Any())
            {
                await _signInManager.SignInWithClaimsAsync(user, props, signInClaims);
                return;
            }

            // Fallback for a blank provider name: a plain sign-in with the provider as the
            // authentication method.
            await _signInManager.SignInAsync(user, props, info.LoginProvider);
        }

        /// <summary>
        /// Builds the claims added to the local session. Every provider gets an "idp" claim naming
        /// it. SAML also gets the session and logout claims that Sustainsys needs for single
        /// logout.
        /// </summary>
        private IEnumerable<Claim> BuildExternalSignInClaims(ExternalLoginInfo info)
        {
            if (info == null || string.IsNullOrWhiteSpace(info.LoginProvider))
            {
                return Enumerable.Empty<Claim>();
            }

            if (!info.LoginProvider.IsSaml())
            {
                return new[] { new Claim("idp", info.LoginProvider) };
            }

            var claims = new List<Claim>
            {
                new Claim("idp", info.LoginProvider)
            };

            var principalClaims = info.Principal?.Claims?.ToList() ?? new List<Claim>();

            // Copy SAML logout/session claims from the callback principal into the persisted external cookie principal.
            foreach (var claim in principalClaims.Where(x =>
                         string.Equals(x.Type, "http://Sustainsys.se/Saml2/LogoutNameIdentifier", StringComparison.InvariantCultureIgnoreCase)
                         || string.Equals(x.Type, "http://Sustainsys.se/Saml2/SessionIndex", StringComparison.InvariantCultureIgnoreCase)
                         || string.Equals(x.Type, SamlSessionIndexClaimType, StringComparison.InvariantCultureIgnoreCase)))
            {
                claims.Add(CloneClaim(claim));
            }

            // Sustainsys requires a logout name identifier claim to persist SAML logout via SignInManager.
            var sustainsysLogoutNameClaim = principalClaims.FirstOrDefault(x => string.Equals(x.Type, "http://Sustainsys.se/Saml2/LogoutNameIdentifier", StringComparison.InvariantCultureIgnoreCase));
            var nameIdClaim = principalClaims.FirstOrDefault(x => string.Equals(x.Type, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", StringComparison.InvariantCultureIgnoreCase));
            // A standard name identifier stands in for the Sustainsys logout claim when none is
            // present. Example: nameidentifier "N1" adds LogoutNameIdentifier "N1".
            if (sustainsysLogoutNameClaim == null && nameIdClaim != null)
            {
                claims.Add(CloneClaim(nameIdClaim, "http://Sustainsys.se/Saml2/LogoutNameIdentifier"));
            }

            var sustainsysSessionIndexClaim = principalClaims.FirstOrDefault(x => string.Equals(x.Type, "http://Sustainsys.se/Saml2/SessionIndex", StringComparison.InvariantCultureIgnoreCase));
            var samlSessionIndexClaim = principalClaims.FirstOrDefault(x => string.Equals(x.Type, SamlSessionIndexClaimType, StringComparison.InvariantCultureIgnoreCase));
            // Likewise, a standard session index "S1" adds a Sustainsys SessionIndex "S1" when
            // that claim is absent. The original "S1" has already been copied above, so both types
            // are present.
            if (sustainsysSessionIndexClaim == null && samlSessionIndexClaim != null)
            {
                claims.Add(CloneClaim(samlSessionIndexClaim, "http://Sustainsys.se/Saml2/SessionIndex"));
            }

            // Removes claims that match on type, value, value type, issuer and original issuer,
            // keeping the first of each group.
            return claims
                .GroupBy(x => new { x.Type, x.Value, x.ValueType, x.Issuer, x.OriginalIssuer })
                .Select(x => x.First())
                .ToList();
        }

        /// <summary>
        /// Copies a claim, optionally under a new type, keeping value, value type, issuers, subject
        /// and every property entry. Renamed copies rely on this to keep the source's metadata.
        /// </summary>
        private static Claim CloneClaim(Claim source, string type = null)
        {
            var clone = new Claim(type ?? source.Type, source.Value, source.ValueType, source.Issuer, source.OriginalIssuer, source.Subject);
            foreach (var property in source.Properties)
            {
                clone.Properties[property.Key] = property.Value;
            }

            return clone;
        }

        /// <summary>
        /// Resolution order: the query value as given, then the "returnUrl" item from the external
        /// login properties, then the same item from a fresh authentication of the Identity
        /// external scheme. It returns null if none is found.
        /// </summary>
        private async Task<string> RestoreRedirectUrlAsync(string redirectUrl, ExternalLoginInfo info)
        {
            if (!string.IsNullOrWhiteSpace(redirectUrl))
            {
                return redirectUrl;
            }

            var callbackReturnUrl = GetStoredReturnUrl(info?.AuthenticationProperties);
            if (!string.IsNullOrWhiteSpace(callbackReturnUrl))
            {
                return callbackReturnUrl;
            }

            var externalResult = await HttpContext.AuthenticateAsync(IdentityConstants.ExternalScheme);
            return GetStoredReturnUrl(externalResult?.Properties);
        }

        private string GetStoredReturnUrl(AuthenticationProperties properties)
        {
            // A missing property bag, missing key or blank value yields null, so the caller moves
            // on to its next source.
            if (properties?.Items == null || !properties.Items.TryGetValue("returnUrl", out var storedReturnUrl) || string.IsNullOrWhiteSpace(storedReturnUrl))
            {
                return null;
            }

            // A stored URL that fails both the IsSafeReturnUrl and IsValidReturnUrl checks is
            // discarded, in the same way Challenge handles its return URL.
            if (!this.IsSafeReturnUrl(storedReturnUrl) && !_interaction.IsValidReturnUrl(storedReturnUrl))
            {
                return null;
            }

            return storedReturnUrl;
        }

        private void ApplyForceAuthenticationIfRequested(AuthenticationProperties properties)
        {
            if (properties == null)
            {
                return;
            }

            // The cookie must parse as true. "True" and "true" qualify, while "1" or "yes" leave
            // authentication unforced.
            if (!Request.Cookies.TryGetValue("vityl.saml.force-authn", out var forceAuthenticationValue) ||
                !bool.TryParse(forceAuthenticationValue, out var forceAuthentication) ||
                !forceAuthentication)
            {
                return;
            }

            // The item value is "True". The cookie is deleted with matching options so it applies
            // to only one challenge.
            properties.Items["vityl.saml.force-authn"] = true.ToString();
            Response.Cookies.Delete("vityl.saml.force-authn", CreateSamlForceAuthenticationCookieOptions());
            _logger.LogInformation("Forcing SAML authentication after logout.");
        }

        private CookieOptions CreateSamlForceAuthenticationCookieOptions()
        {
            // Deletion must use the same Path as the cookie was set with, or the browser keeps it.
            // Secure follows whether the current request is HTTPS.
            return new CookieOptions
            {
                HttpOnly = true,
                IsEssential = true,
                Path = "/",
                SameSite = SameSiteMode.Lax,
                Secure = Request?.IsHttps ?? false
            };
        }

        /// <summary>
        /// Produces the audit reason, the account to report and its roles. A locked-out account
        /// short-circuits before any message inspection. When no account is passed, a lookup by
        /// username is tried.
        /// </summary>
        private async Task<(string reason, User auditUser, IList<string> roles)> GetDetailedLoginFailureInfoAsync(string username, User existingUser, Exception authFailure)
        {
            var auditUser = existingUser;
            IList<string> roles = null;

            // If we don't have a user, try to find one by username for some info
            if (auditUser == null && !string.IsNullOrWhiteSpace(username))
            {
                auditUser = await _userService.FindByNameAsync(username);
            }

            if (auditUser != null)
            {
                roles = await _userService.GetRolesAsync(auditUser);
                
                // Check if user is locked out
                var isLockedOut = await _userService.IsLockedOutAsync(auditUser);
                if (isLockedOut)
                {
                    return ("user locked out", auditUser, roles);
                }
            }

            // Try to extract specific failure information from the authentication failure
            var specificReason = GetSpecificFailureReason(authFailure, auditUser);
            
            // "invalid credentials" comes back only for a null failure, or for a non-LDAP failure
            // when an account exists. A null failure therefore ends as "invalid username" without
            // an account, or "external authentication failed" with one.
            if (specificReason == "invalid credentials")
            {
                // Give more context for LDAP authentication specifically
                if (authFailure is LdapAuthenticationException)
                {
                    specificReason = auditUser == null ? "invalid username" : "invalid password";
                }
                else
                {
                    specificReason = auditUser == null ? "invalid username" : "external authentication failed";
                }
            }

            return (specificReason, auditUser, roles);
        }

        /// <summary>
        /// Classifies a failure from its exception. LDAP server messages are lowercased and scanned
        /// in order, and the first server with a matching phrase decides the reason. Username
        /// phrases are checked before lockout, and lockout before password.
        /// </summary>
        private string GetSpecificFailureReason(Exception authFailure, User auditUser)
        {
            if (authFailure == null)
            {
                return "invalid credentials";
            }

            // Handle LDAP authentication exceptions with detailed specificity
            if (authFailure is LdapAuthenticationException ldapEx)
            {
                // Check each server exception for specific failure reasons
                foreach (var (serverName, exception) in ldapEx.ServerExceptions)
                {
                    var ldapErrorMessage = exception.Message?.ToLowerInvariant() ?? "";
                    
                    // Check for different types of LDAP failures
                    if (ldapErrorMessage.Contains("user not found") || 
                        ldapErrorMessage.Contains("no such user") ||
                        ldapErrorMessage.Contains("unknown user") ||
                        ldapErrorMessage.Contains("invalid dn") ||
                        ldapErrorMessage.Contains("no such object"))
                    {
                        return "invalid username";
                    }
                    
                    if (ldapErrorMessage.Contains("account locked") || 
                        ldapErrorMessage.Contains("account disabled") ||
                        ldapErrorMessage.Contains("account restriction") ||
                        ldapErrorMessage.Contains("user account control") ||
                        ldapErrorMessage.Contains("account is disabled"))
                    {
                        return "user locked out";
                    }
                    
                    // DISTINGUISH BETWEEN USERNAME AND PASSWORD FAILURES
                    // If user exists in our database but LDAP auth failed, it's more likely a password issue
                    if (auditUser != null)
                    {
                        // User exists, but auth failed - likely password issue
                        if (ldapErrorMessage.Contains("invalid credentials") || 
                            ldapErrorMessage.Contains("authentication failed") ||
                            ldapErrorMessage.Contains("invalid password") ||
                            ldapErrorMessage.Contains("bad password") ||
                            ldapErrorMessage.Contains("logon failure"))
                        {
                            return "invalid password";
                        }
                    }
                }
                
                // If we can't determine specifically, but user exists, assume password failure
                // If user doesn't exist, assume username failure
                if (auditUser != null)
                {
                    return "invalid password";
                }
                else
                {
                    return "invalid username";
                }
            }
            
            // Handle other authentication failures
            if (auditUser == null)
            {
                return "invalid username";
            }
            
            return "invalid credentials";
        }
    }
}
