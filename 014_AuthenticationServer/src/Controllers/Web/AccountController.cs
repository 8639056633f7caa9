/*
 * Serves the interactive account pages of an IdentityServer host: password login, logout with
 * optional upstream sign-out, self-registration, password and username recovery by e-mail, and
 * two-factor code delivery and checking. Login runs its own credential pre-check through
 * UserManager before handing over to SignInManager, so each failure reason can be raised as its
 * own audit event while the page shows a generic message. Logout builds its view model from the
 * IdentityServer logout context, removes the local cookie, and may send the browser to an external
 * scheme's sign-out, which returns to GET Logout with the same logout id. Post-logout redirects
 * for the client id automatedanalytics are rewritten onto a fixed close path, and a raw requested
 * URI is accepted only when its scheme, host and port match a URI configured for that client.
 */
using AuthenticationServer.Configuration;
using AuthenticationServer.Extensions;
using AuthenticationServer.Filters;
using AuthenticationServer.Services;
using AuthenticationServer.ViewModels.Web;
using AuthenticationServer.ViewModels.Web.Account;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Extensions;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Identity.Configuration;
using Identity.Models;
using Identity.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AuthenticationServer.Events;
using Core.Api.Extensions;

using UserLoginSuccessEvent = AuthenticationServer.Events.UserLoginSuccessEvent;
using UserLoginFailureEvent = AuthenticationServer.Events.UserLoginFailureEvent;
using UserLogoutSuccessEvent = AuthenticationServer.Events.UserLogoutSuccessEvent;
namespace AuthenticationServer.Controllers.Web
{
    /// <summary>
    /// This class is responsible for presenting view, Login.cshtml, that takes the user name and password.
    /// It validates the user using an instance of the UserService class and processes additional requests, 
    /// such as ForgotPassword, ResetPassword, Register, SendCode, and VerifyCode.
    /// </summary>
    [Authorize]
    [ServiceFilter(typeof(SecurityHeadersAttribute))]
    public class AccountController : Controller
    {
        /// <summary>
        /// Path that replaces the path of an accepted post-logout redirect for the
        /// automatedanalytics client; scheme, host, port and query of the source URI are kept, see
        /// BuildAbsoluteRedirectUri.
        /// </summary>
        private const string SurveyorLogoutClosePath = "/surveyor/oauth_logout_close.jsp";
        /// <summary>
        /// Logout parameter name; when its value equals "True" in any letter case,
        /// BuildLoggedOutViewModelAsync drops every post-logout redirect so the signed-out page
        /// stays on screen.
        /// </summary>
        private const string StopAtSignedOutQueryParam = "stop_at_signed_out";
        /// <summary>
        /// localStorage key written by the page that AaLogoutSignal returns; it is interpolated
        /// into the inline script, so any script watching for the signal must use this same string.
        /// </summary>
        private const string AaLogoutSignalStorageKey = "vcmAaLogoutSignal";

        private readonly UserAccountOptions _userAccountOptions;
        /// <summary>
        /// Read once from the options snapshot in the constructor, so its values stay fixed for the
        /// life of this controller instance.
        /// </summary>
        private readonly IdentityProviderOptions _identityProviderOptions;
        /// <summary>
        /// Lookups for events, roles, tokens and e-mail data go through this service; the
        /// credential pre-check uses _userManager directly instead.
        /// </summary>
        private readonly UserService _userService;
        /// <summary>
        /// Does the actual cookie sign-in and sign-out and holds the pending two-factor state that
        /// SendCode and VerifyCode read back.
        /// </summary>
        private readonly SignInManager<User> _signInManager;
        private readonly UserManager<User> _userManager;
        private readonly ILogger _logger;
        private readonly IEmailSender _emailSender;
        private readonly ISmsSender _smsSender;
        /// <summary>
        /// Source of IdentityServer authorization and logout contexts; Login uses it to tell a
        /// protocol return URL from a plain local one, Logout to read client and redirect data.
        /// </summary>
        private readonly IIdentityServerInteractionService _interactionService;
        private readonly IEventService _eventService;
        private readonly ILoginModelService _loginModelService;
        /// <summary>
        /// Read once from the options snapshot; only the automatedanalytics client entry is
        /// consulted, when rewriting its post-logout redirect.
        /// </summary>
        private readonly ClientsOptions _clientsOptions;

        /// <summary>
        /// Every dependency is required; a null argument, or an options accessor whose Value is
        /// null, throws ArgumentNullException naming that parameter.
        /// </summary>
        public AccountController(
            UserAccountOptions userAccountOptions,
            IOptionsSnapshot<IdentityProviderOptions> identityProviderOptionsAccessor,
            UserService userService,
            SignInManager<User> signInManager,
            UserManager<User> userManager,
            IEmailSender emailSender,
            ISmsSender smsSender,
            IIdentityServerInteractionService interactionService,
            IOptionsSnapshot<ClientsOptions> clientsOptionsAccessor,
            IEventService eventService,
            ILoginModelService loginModelService,
            ILoggerFactory loggerFactory)
        {
            _userAccountOptions = userAccountOptions ?? throw new ArgumentNullException(nameof(userAccountOptions));
            _identityProviderOptions = identityProviderOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(identityProviderOptionsAccessor));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _signInManager = signInManager ?? throw new ArgumentNullException(nameof(signInManager));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _emailSender = emailSender ?? throw new ArgumentNullException(nameof(emailSender));
            _smsSender = smsSender ?? throw new ArgumentNullException(nameof(smsSender));
            _interactionService = interactionService ?? throw new ArgumentNullException(nameof(interactionService));
            _clientsOptions = clientsOptionsAccessor?.Value ?? throw new ArgumentNullException(nameof(clientsOptionsAccessor));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            _loginModelService = loginModelService ?? throw new ArgumentNullException(nameof(loginModelService));
            // The logger is created from the factory here, so a null factory and a factory that
            // returns null both surface as the same ArgumentNullException.
            _logger = loggerFactory?.CreateLogger<AccountController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public IActionResult ForgotPassword()
        {
            return View();
        }

        // POST: /Account/ForgotPassword
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public async Task<IActionResult> ForgotPassword(ForgotPasswordViewModel model)
        {
            // Invalid input redisplays the form with its validation errors; no user lookup
            // happens.
            if (ModelState.IsValid)
            {
                var user = await _userService.FindByNameAsync(model.Username);
                // Unknown users and, when confirmed e-mail is required, users with an unconfirmed
                // address get the same confirmation view as a real request, so the response does
                // not tell which accounts exist.
                if (user == null || (_userAccountOptions.SignIn.RequireConfirmedEmail && !(await _userService.IsEmailConfirmedAsync(user))))
                {
                    // Don't reveal that the user does not exist or is not confirmed
                    return View("ForgotPasswordConfirmation");
                }

                // For more information on how to enable account confirmation and password reset please 
                // visit http://go.microsoft.com/fwlink/?LinkID=532713
                var code = await _userService.GeneratePasswordResetTokenAsync(user);
                // Passing the request scheme makes Url.Action return an absolute URL, which an
                // e-mail link needs; userId and the reset token travel as query values to the
                // ResetPassword action.
                var callbackUrl = Url.Action("ResetPassword", "Account", new { userId = user.Id, code }, protocol: HttpContext.Request.Scheme);
                await _emailSender.SendEmailAsync(user.Email, "Reset Password",
                   $"Please reset your password by clicking here: <a href='{callbackUrl}'>link</a>");
                // Reached only after the send call returns; an exception from the e-mail sender
                // propagates instead of showing this view.
                return View("ForgotPasswordConfirmation");
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotUsername" })]
        public IActionResult ForgotUsername()
        {
            return View();
        }

        // POST: /Account/ForgotUsername
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotUsername" })]
        public async Task<IActionResult> ForgotUsername(ForgotUsernameViewModel model)
        {
            if (ModelState.IsValid)
            {
                var user = await _userService.FindByEmailAsync(model.Email);
                // Same non-disclosure rule as ForgotPassword, except that the reason is written to
                // the debug log before the neutral confirmation view is returned.
                if (user == null || (_userAccountOptions.SignIn.RequireConfirmedEmail && !(await _userService.IsEmailConfirmedAsync(user))))
                {
                    if (user == null)
                    {
                        _logger.LogDebug($"Unable to send username information.  Could not find user with email '{model.Email}'.");
                    }
                    else
                    {
                        _logger.LogDebug($"Unable to send username information for user '{user.UserName}' because email address is not confirmed.");
                    }

                    // Don't reveal that the user does not exist or is not confirmed
                    return View("ForgotUsernameConfirmation");
                }

                // Both links are absolute; the login link carries no return URL.
                var loginUrl = Url.Action("Login", "Account", null, protocol: HttpContext.Request.Scheme);
                // A fresh password reset token is issued with each username request, so the same
                // e-mail also lets the user reset the password.
                var code = await _userService.GeneratePasswordResetTokenAsync(user);
                var resetPasswordUrl = Url.Action("ResetPassword", "Account", new { userId = user.Id, code }, protocol: HttpContext.Request.Scheme);

                // Sent to the e-mail stored on the account that was found, together with its
                // username and the two links.
                await _emailSender.SendEmailAsync(user.Email, "User Account Information",
                   $"Username information was requested for your account. <br/><br/><b>Username:</b> {user.UserName}<br/><br/>Click to login: <a href='{loginUrl}'>link</a><br/>Click to reset password:  <a href='{resetPasswordUrl}'>link</a>");
                return View("ForgotUsernameConfirmation");
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        // GET: /Account/ForgotPasswordConfirmation
        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public IActionResult ForgotPasswordConfirmation()
        {
            return View();
        }

        /// <summary>
        /// Shows the login page
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> Index()
        {
            // Renders the Login view with a null return URL, so the page is built as for a direct
            // visit outside any authorization request.
            var vm = await _loginModelService.BuildLoginViewModelAsync((string)null);
            return View("Login", vm);
        }

        /// <summary>
        /// Shows the login page
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> Login(string returnUrl)
        {
            // The service builds the model from the return URL; when it reports a single external
            // provider, the form is skipped entirely.
            var vm = await _loginModelService.BuildLoginViewModelAsync(returnUrl);

            // The return URL is forwarded so the external challenge can come back into the same
            // authorization request.
            if (vm.IsExternalLoginOnly)
            {
                // we only have one option for logging in and it's an external provider
                return RedirectToAction("Challenge", "External", new { scheme = vm.ExternalLoginScheme, returnUrl });
            }

            return View(vm);
        }

        //
        // POST: /Account/Login
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginViewModel model)
        {
            // check if we are in the context of an authorization request
            var context = await _interactionService.GetAuthorizationContextAsync(model.ReturnUrl);

            // Early validation: check for empty username or password and redirect back to model with view state preserved
            if (string.IsNullOrWhiteSpace(model.UserName))
            {
                // Log failed login attempt due to missing username
                await _eventService.RaiseAsync(new UserLoginFailureEvent(
                    model.Provider,
                    model.UserName,
                    "missing username",
                    true,
                    null,
                    null,
                    null,
                    context?.Client.ClientId,
                    HttpContext.GetClientIpAddress()));

                // Add model error for username if not already present
                if (!ModelState.TryGetValue("UserName", out var userNameEntry) ||
                    !userNameEntry.Errors.Any(e => e.ErrorMessage == "Username is required"))
                {
                    // Adding the error only when an identical message is absent keeps the form
                    // from listing "Username is required" twice when model validation already
                    // flagged the field.
                    ModelState.AddModelError("UserName", "Username is required");
                }

                // Rebuild view model to preserve ReturnUrl and other state
                var viewModel = await _loginModelService.BuildLoginViewModelAsync(model);
                // Returning here skips the credential pre-check, so a blank username never reaches
                // UserManager or counts against any account.
                return View(viewModel);
            }

            // Reached only with a username present; a blank username returns first, so these two
            // checks never report both errors at once.
            if (string.IsNullOrWhiteSpace(model.Password))
            {
                // Log failed login attempt due to missing password
                await _eventService.RaiseAsync(new UserLoginFailureEvent(
                    model.Provider,
                    model.UserName,
                    "missing password",
                    true,
                    null,
                    null,
                    null,
                    context?.Client.ClientId,
                    HttpContext.GetClientIpAddress()));

                // Add model error for password if not already present
                if (!ModelState.TryGetValue("Password", out var passwordEntry) ||
                    !passwordEntry.Errors.Any(e => e.ErrorMessage == "Password is required"))
                {
                    // Same duplicate guard as for the username error.
                    ModelState.AddModelError("Password", "Password is required");
                }

                // Rebuild view model to preserve ReturnUrl and other state
                var viewModel = await _loginModelService.BuildLoginViewModelAsync(model);
                // A blank password returns before the pre-check, so it is not recorded as a failed
                // access for the named account.
                return View(viewModel);
            }

            // Errors from other fields skip this block and fall through to the redisplay at the
            // end. Inside it, failures are tested in a fixed order: lockout, unknown user, wrong
            // password, then the SignInManager result. Each branch raises its own reason in the
            // event, but unknown user, wrong password and the catch-all failure show the user the
            // same text.
            if (ModelState.IsValid)
            {
                // Pre-validate credentials to capture specific failure reasons
                var (userExists, isPasswordValid, isLockedOut) = await ValidateUserCredentialsAsync(model.UserName, model.Password);

                // Handle locked out account specifically
                if (isLockedOut)
                {
                    // The pre-check returns only flags, so the user is read again to fill Id,
                    // DisplayName and roles in the event; a null user yields an empty role list.
                    var userForLockedOut = await _userService.FindByNameAsync(model.UserName);
                    var rolesForLockedOut = userForLockedOut != null
                        ? await _userService.GetRolesAsync(userForLockedOut)
                        : new List<string>();

                    await _eventService.RaiseAsync(new UserLoginFailureEvent(
                        model.Provider,
                        model.UserName,
                        "user locked out",
                        true,
                        userForLockedOut?.Id,
                        userForLockedOut?.DisplayName,
                        null,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress(),
                        rolesForLockedOut?.ToArray()));

                    // Keyed on the empty string, so the message belongs to the whole form rather
                    // than to a field.
                    ModelState.AddModelError(string.Empty, "Your account has been temporarily locked. Please try again later.");
                    var vm = await _loginModelService.BuildLoginViewModelAsync(model);
                    return View(vm);
                }

                // Handle invalid username specifically
                if (!userExists)
                {
                    // No user record exists, so the event carries no id, display name or roles.
                    await _eventService.RaiseAsync(new UserLoginFailureEvent(
                        model.Provider,
                        model.UserName,
                        "invalid username",
                        true,
                        null,
                        null,
                        null,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress()));

                    // The same text as the wrong-password branch, so the page does not reveal
                    // whether the username exists.
                    ModelState.AddModelError(string.Empty, "Invalid username or password");
                    var vm = await _loginModelService.BuildLoginViewModelAsync(model);
                    return View(vm);
                }

                // Handle invalid password specifically - this is a definitive failure
                if (!isPasswordValid)
                {
                    // ValidateUserCredentialsAsync has already counted this failure with
                    // AccessFailedAsync; this branch only reports it and returns before
                    // PasswordSignInAsync, so the wrong password is counted once.
                    var userForInvalidPassword = await _userService.FindByNameAsync(model.UserName);
                    var rolesForInvalidPassword = userForInvalidPassword != null
                        ? await _userService.GetRolesAsync(userForInvalidPassword)
                        : new List<string>();

                    await _eventService.RaiseAsync(new UserLoginFailureEvent(
                        model.Provider,
                        model.UserName,
                        "invalid password",
                        true,
                        userForInvalidPassword?.Id,
                        userForInvalidPassword?.DisplayName,
                        null,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress(),
                        rolesForInvalidPassword?.ToArray()));

                    ModelState.AddModelError(string.Empty, "Invalid username or password");
                    var vm = await _loginModelService.BuildLoginViewModelAsync(model);
                    return View(vm);
                }

                // Password is valid but some other SignInResult failure - proceed with normal sign-in flow
                var result = await _signInManager.PasswordSignInAsync(model.UserName, model.Password, model.RememberMe, lockoutOnFailure: true);

                // Reached only with a correct password on an account that was not locked at the
                // pre-check. A two-factor result is not Succeeded, so it is tested first;
                // SignInManager keeps the pending user for SendCode and VerifyCode.
                if (result.RequiresTwoFactor)
                {
                    // rememberMe is carried through SendCode and VerifyCode so the final
                    // two-factor sign-in can still create a persistent cookie.
                    return RedirectToAction(nameof(SendCode), new { returnUrl = model.ReturnUrl, rememberMe = model.RememberMe });
                }

                // Loaded after the sign-in attempt so the success and failure events below can
                // carry id, names and roles.
                var user = await _userService.FindByNameAsync(model.UserName);
                var roles = user != null ? await _userService.GetRolesAsync(user) : new List<string>();

                // A successful password sign-in also clears the failure count that earlier wrong
                // attempts built up.
                if (result.Succeeded)
                {
                    await _eventService.RaiseAsync(new UserLoginSuccessEvent(
                        model.Provider,
                        null,
                        user?.Id,
                        user?.UserName,
                        user?.DisplayName,
                        true,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress(),
                        roles?.ToArray()));

                    // make sure the returnUrl is still valid, and if yes - redirect back to authorize endpoint or a local page
                    // the IsLocalUrl check is only necessary if you want to support additional local pages, otherwise IsValidReturnUrl is more strict
                    if (context != null)
                    {
                        // For OIDC/OAuth flows: if PKCE is required or returnUrl doesn't validate,
                        // show a redirect page so the browser stores the interaction/PKCE cookies
                        // before following the authorize URL. A bare redirect would include the
                        // new session cookie on the next request, causing IdentityServer to skip
                        // the consent screen.
                        if (context.Client.RequirePkce)
                        {
                            return View("Redirect", new RedirectViewModel { RedirectUrl = model.ReturnUrl });
                        }

                        // Reached when IdentityServer recognised ReturnUrl as part of an
                        // authorization request for a client that does not require PKCE; the
                        // browser goes straight back to that URL.
                        return Redirect(model.ReturnUrl);
                    }
                    else
                    {
                        // Without an authorization context the return URL is handed to
                        // RedirectToLocal together with the configured default redirect.
                        return this.RedirectToLocal(model.ReturnUrl, _identityProviderOptions.DefaultRedirect);
                    }
                }

                // PasswordSignInAsync checks lockout again, so this can still fire, for example
                // when the account became locked between the pre-check and this call.
                if (result.IsLockedOut)
                {
                    _logger.LogWarning("User account for " + model.UserName + " locked out.");

                    await _eventService.RaiseAsync(new UserLoginFailureEvent(
                        model.Provider,
                        model.UserName,
                        "user locked out",
                        true,
                        user?.Id,
                        user?.DisplayName,
                        null,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress(),
                        roles?.ToArray()));

                    // Unlike the generic failure text, this message states the lockout directly.
                    ModelState.AddModelError(string.Empty, "User account locked out");
                    var viewModel = await _loginModelService.BuildLoginViewModelAsync(model);
                    return View(viewModel);
                }
                else
                {
                    // This handles any remaining SignInResult failure cases
                    // (e.g., RequiresConfirmedEmail, NotAllowed, Failed, etc.)
                    await _eventService.RaiseAsync(new UserLoginFailureEvent(
                        model.Provider,
                        model.UserName,
                        "authentication failed after validation",
                        true,
                        user?.Id,
                        user?.DisplayName,
                        null,
                        context?.Client.ClientId,
                        HttpContext.GetClientIpAddress(),
                        roles?.ToArray()));

                    // Falls out of the if block to the shared redisplay below; the success and
                    // lockout paths have already returned.
                    ModelState.AddModelError(string.Empty, "Invalid username or password");
                }
            }

            // If we got this far, something failed, redisplay form
            {
                // Shared exit for invalid model state and the catch-all sign-in failure;
                // rebuilding from the posted model keeps ReturnUrl and the login options.
                var vm = await _loginModelService.BuildLoginViewModelAsync(model);
                return View(vm);
            }
        }


        //
        // GET: /Account/Logout
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> Logout(string logoutId)
        {
            // build a model so the logout page knows what to display
            var vm = await BuildLogoutViewModelAsync(logoutId);

            // When no prompt is needed, the POST handler runs inline in this same request with the
            // built view model; otherwise the confirmation page is shown and its form posts back.
            if (vm.ShowLogoutPrompt == false)
            {
                // if the request for logout was properly authenticated from IdentityServer, then
                // we don't need to show the prompt and can just log the user out directly.
                return await Logout(vm);
            }

            return View(vm);
        }

        //
        // POST: /Account/Logout
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Logout(LogoutInputModel model)
        {
            // build a model so the logged out page knows what to display
            var (vm, clientId) = await BuildLoggedOutViewModelAsync(model.LogoutId);

            // The logged-out view model was built above while User still carried its claims; this
            // block needs the same authenticated principal for provider detection and the event.
            if (User?.Identity.IsAuthenticated ?? false)
            {
                // The subject id claim is the key used to load the stored user.
                string userId = User.GetSubjectId();

                // Look up the user and the provider used for login
                var user = await _userService.FindByIdAsync(userId);

                // First try to get provider from the user's stored login
                string? provider = null;
                // Only the first stored external login is used; a user linked to several providers
                // gets whichever the store returns first, and a local-only user gets none.
                if (user is not null)
                {
                    var userLogins = await _userService.GetLoginsAsync(user);
                    var firstLogin = userLogins.FirstOrDefault();
                    if (firstLogin is not null)
                    {
                        provider = firstLogin.LoginProvider;
                    }
                }

                // Fall back to claim-based detection if no stored login found
                if (string.IsNullOrEmpty(provider))
                {
                    // Claim-based fallback covers principals whose provider is not stored as a
                    // user login.
                    provider = User.GetProvider();
                }

                // Remember the SAML provider so re-authentication is forced
                if (!string.IsNullOrWhiteSpace(provider) && provider.IsSaml())
                {
                    // Appended before SignOutAsync, so the cookie goes out in the same response as
                    // the sign-out.
                    RememberSamlLogoutForNextLogin();
                }

                // delete local authentication cookie
                await _signInManager.SignOutAsync();

                // raise the logout success event
                await _eventService.RaiseAsync(new UserLogoutSuccessEvent(
                    provider: provider ?? "local",
                    subjectId: User.GetSubjectId(),
                    username: User.GetUserName(),
                    name: User.GetDisplayName(),
                    clientId: clientId,
                    remoteIpAddress: HttpContext.GetClientIpAddress(),
                    roles: User.GetRoles()));
            }

            // check if we need to trigger sign-out at an upstream identity provider
            if (vm.TriggerExternalSignOut)
            { 
                // build a return URL so the upstream provider will redirect back
                // to us after the user has logged out. this allows us to then
                // complete our single sign-out processing.
                string url = Url.Action("Logout", new { logoutId = vm.LogoutId });

                // this triggers a redirect to the external provider for sign-out
                return SignOut(new AuthenticationProperties { RedirectUri = url }, vm.ExternalAuthenticationScheme);
            }

            // Reached when no upstream sign-out is needed; the LoggedOut view takes its redirect
            // URI, iframe URL and auto-redirect flag from vm.
            return View("LoggedOut", vm);
        }

        /// <summary>
        /// Anonymous page that, on each load, writes a fresh value into localStorage under
        /// AaLogoutSignalStorageKey. The value pairs the current time in milliseconds with a random
        /// base-36 fragment, so it differs on every load; browsers fire storage events in other
        /// same-origin windows only when a stored value changes.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public IActionResult AaLogoutSignal()
        {
            Response.Headers["Cache-Control"] = "no-store, no-cache, must-revalidate";
            Response.Headers["Pragma"] = "no-cache";
            Response.Headers["Referrer-Policy"] = "no-referrer";
            Response.Headers["X-Content-Type-Options"] = "nosniff";

            // default-src 'none' blocks every load, while script-src 'unsafe-inline' lets the
            // single inline script run. frame-ancestors * lets any site frame the page, and the
            // sandbox keeps allow-same-origin so the script can still reach this origin's
            // localStorage.
            Response.Headers["Content-Security-Policy"] =
                "default-src 'none'; " +
                "script-src 'unsafe-inline'; " +
                "base-uri 'none'; " +
                "form-action 'none'; " +
                "frame-ancestors *; " +
                "sandbox allow-same-origin allow-scripts;";

            // A $$ raw string: only {{...}} is interpolation, so the single braces of the script
            // stay literal. The try/catch keeps a storage error, such as storage being disabled,
            // from stopping the body text update.
            var html = $$"""
            <!DOCTYPE html>
            <html>
            <head><meta charset="utf-8"><title>Logout Signal</title></head>
            <body>
            <script>
            (function () {
                try {
                    window.localStorage.setItem('{{AaLogoutSignalStorageKey}}',
                        String(Date.now()) + '-' + Math.random().toString(36).substring(2, 12));
                } catch (ignore) {}
                document.body.textContent = 'Logout signal sent.';
            })();
            </script>
            </body>
            </html>
            """;

            // Returned as raw HTML content rather than a Razor view.
            return Content(html, "text/html");
        }

        /// <summary>
        /// Starts from the configured ShowLogoutPrompt and only ever lowers it to false. Trace:
        /// option true, signed-in user, context asking for a prompt, the prompt stays. Option true,
        /// context with ShowSignoutPrompt false, no prompt. Anonymous user, no prompt whatever the
        /// option says.
        /// </summary>
        private async Task<LogoutViewModel> BuildLogoutViewModelAsync(string logoutId)
        {
            var vm = new LogoutViewModel { LogoutId = logoutId, ShowLogoutPrompt = _identityProviderOptions.ShowLogoutPrompt };

            if (User?.Identity.IsAuthenticated != true)
            {
                // if the user is not authenticated, then just show logged out page
                vm.ShowLogoutPrompt = false;
                return vm;
            }

            var context = await _interactionService.GetLogoutContextAsync(logoutId);
            // A null context does not equal false, so without a logout context the configured
            // value decides.
            if (context?.ShowSignoutPrompt == false)
            {
                // it's safe to automatically sign-out
                vm.ShowLogoutPrompt = false;
                return vm;
            }

            return vm;
        }

        /// <summary>
        /// Builds the signed-out page model and returns the client id from the logout context for
        /// the logout event. Redirect choice: stop_at_signed_out gives no redirect; the
        /// automatedanalytics client gets a rewritten URI or none; any other client falls back to
        /// the Login action when it supplied none.
        /// </summary>
        private async Task<(LoggedOutViewModel? vm, string? clientId)> BuildLoggedOutViewModelAsync(string logoutId)
        {
            // logoutId may be null or unknown; logout is then null and every value read from it
            // below becomes null.
            var logout = await _interactionService.GetLogoutContextAsync(logoutId);
            var stopAtSignedOut = IsStopAtSignedOutRequested(logout?.Parameters);
            string? postLogoutRedirectUri = logout?.PostLogoutRedirectUri;

            // The stop parameter outranks both the context URI and the automatedanalytics rewrite.
            if (stopAtSignedOut)
            {
                postLogoutRedirectUri = null;
            }
            else if (string.Equals(logout?.ClientId, "automatedanalytics", StringComparison.InvariantCultureIgnoreCase))
            {
                // For this client the context URI is replaced by a close-path URI, or by null when
                // none can be built or accepted.
                postLogoutRedirectUri = ResolveAutomatedAnalyticsPostLogoutRedirectUri(logout);
            }

            // For automatedanalytics a null result is left empty rather than pointed at Login, so
            // such sign-outs end on the signed-out page.
            if (!stopAtSignedOut && string.IsNullOrWhiteSpace(postLogoutRedirectUri))
            {
                if (!string.Equals(logout?.ClientId, "automatedanalytics", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A relative URL to this controller's Login action, so other clients and
                    // direct logouts still have a target.
                    postLogoutRedirectUri = Url.Action("Login");
                }
            }

            // Automatic redirect needs both the option and a target; with no URI the page stays
            // even when the option is on.
            var automaticRedirectAfterSignOut = _identityProviderOptions.AutomaticRedirectAfterSignOut && !string.IsNullOrWhiteSpace(postLogoutRedirectUri);

            // ClientName prefers the display name and falls back to the client id when the name is
            // empty.
            var vm = new LoggedOutViewModel
            {
                AutomaticRedirectAfterSignOut = automaticRedirectAfterSignOut,
                PostLogoutRedirectUri = postLogoutRedirectUri,
                ClientName = string.IsNullOrEmpty(logout?.ClientName) ? logout?.ClientId : logout.ClientName,
                SignOutIframeUrl = logout?.SignOutIFrameUrl,
                LogoutId = logoutId
            };

            // External sign-out is considered only for a signed-in user; an anonymous call leaves
            // ExternalAuthenticationScheme unset.
            if (User?.Identity.IsAuthenticated ?? false)
            {
                var idp = await ResolveExternalIdentityProviderAsync();
                // Null and "local" both mean there is no upstream provider to sign out of.
                if (idp != null && idp != "local")
                {
                    // The idp value is used as an authentication scheme name; only a handler that
                    // implements IAuthenticationSignOutHandler can be signed out of, so other
                    // schemes are passed over without error.
                    var handlerProvider = HttpContext.RequestServices.GetRequiredService<IAuthenticationHandlerProvider>();
                    var handler = await handlerProvider.GetHandlerAsync(HttpContext, idp);
                    if (handler is IAuthenticationSignOutHandler)
                    {
                        if (vm.LogoutId == null)
                        {
                            // The upstream provider returns to GET Logout with this id, so a
                            // logout context is created when none came in; the return trip then
                            // has IdentityServer logout state to finish with.
                            vm.LogoutId = await _interactionService.CreateLogoutContextAsync();
                        }
                        vm.ExternalAuthenticationScheme = idp;
                    }
                }
            }

            // The client id is returned separately because the view model carries only the display
            // name.
            return (vm, logout?.ClientId);
        }

        /// <summary>
        /// Prefers the idp claim issued at sign-in; failing that, the provider of the user's first
        /// stored login; null when there is no subject id or no stored user.
        /// </summary>
        private async Task<string?> ResolveExternalIdentityProviderAsync()
        {
            // The null-forgiving User is reached only from the authenticated branch of
            // BuildLoggedOutViewModelAsync.
            var idpClaim = User!.FindFirst("idp")?.Value;
            if (!string.IsNullOrWhiteSpace(idpClaim))
            {
                return idpClaim;
            }

            var userId = User.GetSubjectId();
            if (string.IsNullOrWhiteSpace(userId))
            {
                return null;
            }

            var user = await _userService.FindByIdAsync(userId);
            if (user == null)
            {
                return null;
            }

            var logins = await _userService.GetLoginsAsync(user);
            var firstLogin = logins.FirstOrDefault();
            // A user without stored logins yields null, which the caller treats as no upstream
            // provider.
            return firstLogin?.LoginProvider;
        }

        /// <summary>
        /// Two chances, in order: the post-logout URI from the logout context, rebuilt on the close
        /// path; then the raw post_logout_redirect_uri parameter, accepted only when its scheme,
        /// host and port match a configured URI. The caller gets the close path on that origin, or
        /// null.
        /// </summary>
        private string? ResolveAutomatedAnalyticsPostLogoutRedirectUri(LogoutRequest? logout)
        {
            // Listed up front from the configured client and passed to the authority match below.
            var configuredUris = GetConfiguredAutomatedAnalyticsUris().ToList();

            var surveyorCloseRedirectUri = BuildAbsoluteRedirectUri(
                logout?.PostLogoutRedirectUri,
                SurveyorLogoutClosePath);
            if (!string.IsNullOrWhiteSpace(surveyorCloseRedirectUri))
            {
                return surveyorCloseRedirectUri;
            }

            // Reached only when the context held no absolute, well-formed post-logout URI.
            var requestedPostLogoutRedirectUri = GetRequestedPostLogoutRedirectUri(logout?.Parameters);
            var resolvedFromParameters = ResolveConfiguredAutomatedAnalyticsUri(
                requestedPostLogoutRedirectUri,
                configuredUris);
            if (!string.IsNullOrWhiteSpace(resolvedFromParameters))
            {
                return resolvedFromParameters;
            }

            return null;
        }

        /// <summary>
        /// Keeps scheme, host, port and query of source and replaces only the path. Blank input, a
        /// relative source or one not well formed as written yields null. Example: an https source
        /// on port 8443 with path /app and query a=1 becomes the same scheme and port with the
        /// close path and a=1 attached.
        /// </summary>
        private static string? BuildAbsoluteRedirectUri(string? source, string path)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(path) ||
                    !Uri.TryCreate(source, UriKind.Absolute, out var absoluteUri) ||
                    !absoluteUri.IsWellFormedOriginalString())
            {
                return null;
            }

            // UriBuilder copies every component of the parsed URI, so setting Path alone leaves
            // scheme, host, port, query and fragment as they were.
            var normalizedUri = new UriBuilder(absoluteUri) { Path = path };
            // GetComponents with AbsoluteUri omits a default port, so an https source on 443 comes
            // out without a port number; a trailing slash is then trimmed.
            return normalizedUri.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped)
                .TrimEnd('/');
        }

        /// <summary>
        /// Collects both post-logout and redirect URIs of the configured client, drops blank
        /// entries and removes duplicates ignoring letter case; the sequence stays lazy until the
        /// caller lists it.
        /// </summary>
        private IEnumerable<string> GetConfiguredAutomatedAnalyticsUris()
        {
            var configuredClient = _clientsOptions.GetClient("automatedanalytics");
            return configuredClient.GetConfiguredPostLogoutRedirectUris()
                .Concat(configuredClient.GetConfiguredRedirectUris())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Distinct(StringComparer.InvariantCultureIgnoreCase);
        }

        private string? BuildCurrentRequestAuthorityUri()
        {
            if (Request == null || string.IsNullOrWhiteSpace(Request.Scheme) || Request.Host.HasValue == false)
            {
                return null;
            }

            return Request.Scheme + "://" + Request.Host.Value;
        }

        private static string? GetRequestedPostLogoutRedirectUri(System.Collections.Specialized.NameValueCollection? parameters)
        {
            // Null when the collection is null or lacks the key.
            return parameters?["post_logout_redirect_uri"];
        }

        private static bool IsStopAtSignedOutRequested(System.Collections.Specialized.NameValueCollection? parameters)
        {
            // bool.TrueString is "True"; with the case-insensitive comparison "true" and "TRUE"
            // match, while "1" or "yes" do not.
            return string.Equals(parameters?[StopAtSignedOutQueryParam], bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Accepts an absolute, well-formed candidate when a configured URI shares its scheme, host
        /// and port, then returns the candidate rebuilt on the close path. The configured URI only
        /// gates acceptance; path and query come from the candidate.
        /// </summary>
        private static string? ResolveConfiguredAutomatedAnalyticsUri(
            string? candidateUri,
            IEnumerable<string> configuredUris)
        {
            if (string.IsNullOrWhiteSpace(candidateUri) ||
                configuredUris == null ||
                !Uri.TryCreate(candidateUri, UriKind.Absolute, out var candidate))
            {
                return null;
            }

            if (!candidate.IsWellFormedOriginalString())
            {
                return null;
            }

            // The first configured entry with the same authority wins; entries that do not parse
            // as absolute URIs are skipped before the comparison.
            var matchingConfiguredUri = configuredUris
                .Where(x => Uri.TryCreate(x, UriKind.Absolute, out _))
                .FirstOrDefault(configuredUri => HasMatchingAuthority(candidate, configuredUri));

            if (matchingConfiguredUri == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(matchingConfiguredUri))
            {
                return BuildAbsoluteRedirectUri(candidateUri, SurveyorLogoutClosePath);
            }

            return null;
        }

        /// <summary>
        /// Scheme and host compare ignoring case, port compares as a number, and an unparsable or
        /// ill-formed configured URI never matches. Uri fills in default ports, so http on host h
        /// without a port matches an explicit :80 but not :8080.
        /// </summary>
        private static bool HasMatchingAuthority(Uri candidate, string configuredUri)
        {
            if (candidate == null ||
                string.IsNullOrWhiteSpace(configuredUri) ||
                !Uri.TryCreate(configuredUri, UriKind.Absolute, out var configured)  ||
                !configured.IsWellFormedOriginalString())
            {
                return false;
            }

            return string.Equals(candidate.Scheme, configured.Scheme, StringComparison.InvariantCultureIgnoreCase) &&
                   string.Equals(candidate.Host, configured.Host, StringComparison.InvariantCultureIgnoreCase) &&
                   candidate.Port == configured.Port;
        }

        /// <summary>
        /// Remembers that the user's last logout used a SAML identity provider,
        /// so that force authn can be enforced on the next login.
        /// </summary>
        private void RememberSamlLogoutForNextLogin()
        {
            // The cookie lives ten minutes from now and only holds the string "True".
            Response.Cookies.Append(
                "vityl.saml.force-authn",
                bool.TrueString,
                CreateSamlForceAuthenticationCookieOptions(DateTimeOffset.UtcNow.AddMinutes(10)));
        }

        /// <summary>
        /// Creates cookie options for the SAML force-authentication cookie.
        /// </summary>
        private CookieOptions CreateSamlForceAuthenticationCookieOptions(DateTimeOffset? expires = null)
        {
            // HttpOnly keeps scripts from reading it, Lax still sends it on top-level navigations
            // back to this site, and Path "/" covers every route. IsEssential lets it be written
            // even when a cookie consent policy is active; Secure is set only when the current
            // request came over HTTPS.
            return new CookieOptions
            {
                Expires = expires,
                HttpOnly = true,
                IsEssential = true,
                Path = "/",
                SameSite = SameSiteMode.Lax,
                Secure = Request?.IsHttps == true
            };
        }

        // GET: /Account/Register
        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountCreation:AllowRegistration" })]
        public IActionResult Register(string returnUrl = null)
        {
            // Only the return URL is prefilled; it posts back with the form so the user can be
            // sent there after registering.
            var vm = new RegisterViewModel
            {
                ReturnUrl = returnUrl
            };

            return View(vm);
        }

        // POST: /Account/Register
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountCreation:AllowRegistration" })]
        public async Task<IActionResult> Register(RegisterViewModel model)
        {
            if (ModelState.IsValid)
            {
                // The acting user's name, from the stored record or else from the principal, is
                // logged as the creator in the events below.
                var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
                var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

                // Only user name and e-mail are set on the new user; the password goes to
                // CreateAsync separately.
                var user = new User { UserName = model.UserName, Email = model.Email };
                var result = await _userService.CreateAsync(user, model.Password);

                if (result.Succeeded)
                {
                    // The new user's id is passed in both id positions of the event, and the
                    // display name falls back to the user name.
                    await _eventService.RaiseAsync(new CreateUserSuccessEvent(sessionUsername, user.UserName, "System", true, null, user.Id, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                    // Non-persistent sign-in: the cookie does not outlive the browser session.
                    await _signInManager.SignInAsync(user, isPersistent: false);
                    _logger.LogInformation("User '" + user.UserName + "' created a new account with password.");
                    return this.RedirectToLocal(model.ReturnUrl, _identityProviderOptions.DefaultRedirect);
                }

                // Error descriptions are joined with "; " and stripped of apostrophes; for
                // example, an error reading Passwords must have at least one digit ('0'-'9') keeps
                // its text with the quote marks removed.
                var failureReason = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));

                await _eventService.RaiseAsync(new CreateUserFailureEvent(sessionUsername, model.UserName, failureReason, true, null, "System", null, null, model.UserName, HttpContext.GetClientIpAddress()));

                // Copies each identity error into ModelState so the redisplayed form lists them.
                ModelState.AddModelErrors(result);
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public IActionResult ResetPassword(string code = null)
        {
            // A link without a code cannot reset anything, so the Error view replaces the form.
            if (code == null)
            {
                return View("Error");
            }

            return View();
        }

        // POST: /Account/ResetPassword
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public async Task<IActionResult> ResetPassword(ViewModels.Web.Consent.ResetPasswordViewModel model)
        {
            if (ModelState.IsValid)
            {
                // The user is found by the typed username, not by the userId carried in the e-mail
                // link.
                var user = await _userService.FindByNameAsync(model.Username);
                if (user == null)
                {
                    // Don't reveal that the user does not exist
                    _logger.LogDebug($"Reset password was attempted for unknown user '{model.Username}'.");
                    // Unknown users get the same redirect as a success, so the outcome does not
                    // show whether the account exists.
                    return RedirectToAction(nameof(AccountController.ResetPasswordConfirmation), "Account");
                }

                // The token from the link is checked against this user; a token issued for another
                // account or one that has expired comes back as errors in result.
                var result = await _userService.ResetPasswordAsync(user, model.Code, model.Password);
                if (result.Succeeded)
                {
                    _logger.LogDebug($"Password successfully reset for user '{model.Username}'.");
                    return RedirectToAction(nameof(AccountController.ResetPasswordConfirmation), "Account");
                }

                // The identity errors are listed on the redisplayed form.
                ModelState.AddModelErrors(result);
                return View();
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        // GET: /Account/ResetPasswordConfirmation
        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:AccountRecovery:EnableForgotPassword" })]
        public IActionResult ResetPasswordConfirmation()
        {
            return View();
        }

        // GET: /Account/SendCode
        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:TwoFactorAuthentication:Enabled" })]
        public async Task<IActionResult> SendCode(string returnUrl = null, bool rememberMe = false)
        {
            // Reads the user that SignInManager kept when password sign-in reported
            // RequiresTwoFactor; without that state, for example on a direct visit, the Error view
            // is returned.
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            if (user == null)
            {
                _logger.LogError($"Unable to find user for two factor authentication.");
                return View("Error");
            }
            var userFactors = await _userService.GetValidTwoFactorProvidersAsync(user);
            // Each provider name serves as both label and value of the drop-down.
            var factorOptions = userFactors.Select(x => new SelectListItem { Text = x, Value = x }).ToList();
            return View(new SendCodeViewModel { Providers = factorOptions, ReturnUrl = returnUrl, RememberMe = rememberMe });
        }

        // POST: /Account/SendCode
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:TwoFactorAuthentication:Enabled" })]
        public async Task<IActionResult> SendCode(SendCodeViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View();
            }

            // The pending two-factor user is read again on POST; the form itself carries no user
            // identity.
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            if (user == null)
            {
                _logger.LogError($"Unable to find user for two factor authentication.");
                return View("Error");
            }

            // Generate the token and send it
            var code = await _userService.GenerateTwoFactorTokenAsync(user, model.SelectedProvider.ToString());
            // Token generation uses the enum name of SelectedProvider as the provider name; an
            // empty token is logged and ends on the Error view.
            if (string.IsNullOrWhiteSpace(code))
            {
                _logger.LogError($"Unable to generate token for two factor authentication.");
                return View("Error");
            }
            var message = "Your security code is: " + code;
            // Only Email and Phone trigger delivery; any other value skips sending but still
            // redirects to VerifyCode.
            if (model.SelectedProvider == CodeProvider.Email)
            {
                await _emailSender.SendEmailAsync(await _userService.GetEmailAsync(user), "Security Code", message);
            }
            else if (model.SelectedProvider == CodeProvider.Phone)
            {
                await _smsSender.SendSmsAsync(await _userService.GetPhoneNumberAsync(user), message);
            }

            // provider, returnUrl and rememberMe go into the VerifyCode query so its form can post
            // them back.
            return RedirectToAction(nameof(VerifyCode), new { provider = model.SelectedProvider, returnUrl = model.ReturnUrl, rememberMe = model.RememberMe });
        }

        // GET: /Account/VerifyCode
        [HttpGet]
        [AllowAnonymous]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:TwoFactorAuthentication:Enabled" })]
        public async Task<IActionResult> VerifyCode(string provider, bool rememberMe, string returnUrl = null)
        {
            // Same pending-user check as SendCode; the user itself is not put into the view model.
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            if (user == null)
            {
                _logger.LogError($"Unable to find two factor user to verify code.");
                return View("Error");
            }

            return View(new VerifyCodeViewModel { Provider = provider, ReturnUrl = returnUrl, RememberMe = rememberMe });
        }

        // POST: /Account/VerifyCode
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        [TypeFilter(typeof(FeatureActionFilter), Arguments = new object[] { "UserAccount:TwoFactorAuthentication:Enabled" })]
        public async Task<IActionResult> VerifyCode(VerifyCodeViewModel model)
        {
            if (!ModelState.IsValid)
            {
                return View(model);
            }

            // RememberBrowser lets SignInManager skip later two-factor prompts in this browser;
            // RememberMe decides whether the final cookie persists.
            var result = await _signInManager.TwoFactorSignInAsync(model.Provider, model.Code, model.RememberMe, model.RememberBrowser);
            var user = await _signInManager.GetTwoFactorAuthenticationUserAsync();
            // roles stays null when no user is found; the ?. in the events below then passes null
            // instead of throwing.
            var roles = user != null ? await _userService.GetRolesAsync(user) : null;

            if (result.Succeeded)
            {
                // No authorization context is read here, so the client id in the event is null,
                // unlike password login.
                await _eventService.RaiseAsync(new UserLoginSuccessEvent(model.Provider, null, user?.Id, user?.UserName, user?.DisplayName, true, null, HttpContext.GetClientIpAddress(), roles?.ToArray()));

                return this.RedirectToLocal(model.ReturnUrl, _identityProviderOptions.DefaultRedirect);
            }else if (result.IsLockedOut)
            {
                // A lockout on the code step shows a dedicated Lockout view instead of
                // redisplaying the form.
                await _eventService.RaiseAsync(new UserLoginFailureEvent(model.Provider, user?.UserName, "user locked out", true, user?.Id, user?.DisplayName, null, null, HttpContext.GetClientIpAddress(), roles?.ToArray()));

                _logger.LogWarning($"Unable to verify code due to user account being locked out.");
                return View("Lockout");
            }
            else
            {
                // If we got this far, something failed, redisplay form
                await _eventService.RaiseAsync(new UserLoginFailureEvent(model.Provider, user?.UserName, "invalid two factor code", true, user?.Id, user?.DisplayName, null, null, HttpContext.GetClientIpAddress(), roles?.ToArray()));

                // Keyed on the empty string, so the message applies to the whole form.
                ModelState.AddModelError(string.Empty, "Invalid code.");
                return View(model);
            }
        }

        private async Task<bool> IsValidUsernameAsync(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return false;
            }

            var validUser = await _userManager.FindByNameAsync(username);
            return validUser != null;
        }

        private async Task<bool> IsValidPasswordAsync(string username, string password)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                return false;
            }

            var user = await _userManager.FindByNameAsync(username);
            if (user == null)
            {
                return false;
            }

            var result = await _userManager.CheckPasswordAsync(user, password);
            return result;
        }

        /// <summary>
        /// Validates user credentials and returns detailed validation results.
        /// A wrong password is recorded against the user's failed access count.
        /// </summary>
        /// <returns>
        /// UserExists - true if user with given username exists;
        /// IsPasswordValid - true if password is correct (independent of result sign-in status);
        /// IsLockedOut - true if user account is locked out (only checks when user exists)
        /// </returns>
        private async Task<(bool UserExists, bool IsPasswordValid, bool IsLockedOut)> ValidateUserCredentialsAsync(string username, string password)
        {
            // A blank username and an unknown one give the same all-false tuple, so Login treats
            // both as no such user.
            if (string.IsNullOrWhiteSpace(username))
            {
                return (false, false, false);
            }

            var user = await _userManager.FindByNameAsync(username);
            if (user == null)
            {
                return (false, false, false);
            }

            var userExists = user != null;
            // Lockout is tested before the password, so a locked account reports locked with no
            // password check and no new failure counted.
            var isLockedOut = userExists ? await _userManager.IsLockedOutAsync(user) : false;

            if (isLockedOut)
            {
                return (true, false, true);
            }

            // A blank password counts as wrong without calling CheckPasswordAsync, and is still
            // recorded as a failure below.
            var isPasswordValid = !string.IsNullOrWhiteSpace(password) && await _userManager.CheckPasswordAsync(user, password);

            // Record this failure against the user's AccessFailedCount so UserManager can track failures.
            if (!isPasswordValid)
            {
                // AccessFailedAsync adds one to the failure count; with lockout enabled and a
                // limit of 5, the fifth wrong password locks the account and the sixth attempt
                // stops at the lockout test above.
                var incrementResult = await _userManager.AccessFailedAsync(user);
                var failureReason = "invalid password";

                // A failed increment only reaches the debug log; the wrong-password result is
                // returned either way.
                if (!incrementResult.Succeeded)
                {
                    _logger.LogDebug("Failed to record access failed for user {User} due to {Reason}. Errors: {Errors}", user.UserName, failureReason, string.Join(',', incrementResult.Errors.Select(e => e.Description)));
                }
                else
                {
                    // Read back after the increment for the log; when this failure has just
                    // triggered a lockout, Identity resets the count, so zero can appear here.
                    var failedCount = await _userManager.GetAccessFailedCountAsync(user);
                    _logger.LogDebug("AccessFailedCount for user {User} incremented to {Count} due to {Reason}", user.UserName, failedCount, failureReason);
                }
            }

            // userExists is always true and isLockedOut always false at this point, since both
            // other cases returned earlier.
            return (userExists, isPasswordValid, isLockedOut);
        }
    }
}
