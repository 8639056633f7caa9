/*
 * Authenticates a request against LDAP using credentials that an earlier step stored in
 * HttpContext.Items, and sends unauthenticated callers to a login page. HandleAuthenticateAsync
 * reads the AuthenticationProperties stored under "authentication" and passes its "user",
 * "password" and optional "providerKey" items to the injected service. On success it signs the
 * returned principal into the configured sign-in scheme. Challenges go through RedirectToLogin,
 * which chooses between a redirect and a 401 response.
 */
using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Core;
using Core.Extensions;
using Identity.Configuration;
using Identity.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;

namespace AuthenticationServer.Middleware
{
    public class LdapAuthenticationHandler : AuthenticationHandler<LdapAuthenticationOptions>
    {
        private readonly ILdapAuthenticationService _service;

        public LdapAuthenticationHandler(ILdapAuthenticationService service, IOptionsMonitor<LdapAuthenticationOptions> options,
            ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // BuildRedirectUri turns a relative LoginUrl into an absolute URI on the current
            // request's host. LoginUrl is assumed to be set.
            var redirectContext = new RedirectContext<LdapAuthenticationOptions>(Context, Scheme, Options, properties, BuildRedirectUri(Options.LoginUrl!));
            return RedirectToLogin(redirectContext);
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // Missing entries are treated as a setup error and thrown, not returned as a failed
            // result.
            if (!Context.Items.ContainsKey("authentication"))
            {
                Logger.LogError("Context does not contain authentication entry.");
                throw new Exception("Context missing authentication properties.");
            }

            var properties = (AuthenticationProperties)Context.Items["authentication"]!;
            if (!properties.Items.ContainsKey("user") || !properties.Items.ContainsKey("password"))
            {
                Logger.LogError("Properties does not contain User or Password entries.");
                throw new Exception("Authentication properties misconfigured.");
            }

            // providerKey is optional; when it is absent, null is passed as the domain logon name.
            var domainLogonName = properties.Items.TryGetValue("providerKey", out var p) ? p : null;
            var result = await _service.SignInAsync(properties.Items["user"]!, properties.Items["password"]!, domainLogonName, false, Scheme.Name);
            if (result.Succeeded)
            {
                // The principal is signed in to Options.SignInScheme first, and the same
                // properties are then reused in the returned ticket.
                await Context.SignInAsync(Options.SignInScheme!, result.Value!, properties);
                return AuthenticateResult.Success(new AuthenticationTicket(result.Value!, properties, Scheme.Name));
            }

            var e = result.Exception();
            Logger.LogError("Failed to login", e);
            return AuthenticateResult.Fail(e, properties);
        }

        private Task RedirectToLogin(RedirectContext<LdapAuthenticationOptions> context)
        {
            // Script callers get a 401 with the login URL in Location, because a plain redirect
            // would be followed silently by the browser.
            if (IsAjaxRequest(context.Request))
            {
                context.Response.Headers["Location"] = context.RedirectUri;
                context.Response.StatusCode = 401;
            }
            else
            {
                context.Response.Redirect(context.RedirectUri);
            }

            return Task.CompletedTask;
        }

        private static bool IsAjaxRequest(HttpRequest request)
        {
            // Only the exact, case-sensitive value XMLHttpRequest matches. A missing header
            // compares as not equal.
            return string.Equals(request.Headers["X-Requested-With"], "XMLHttpRequest", StringComparison.Ordinal);
        }
    }
}
