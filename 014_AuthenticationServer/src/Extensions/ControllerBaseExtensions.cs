/*
 * Validates return URLs before redirecting. IsSafeReturnUrl accepts local URLs outright. Otherwise
 * it accepts only absolute, well-formed http or https URLs that have no user info and no fragment,
 * and whose scheme, host and effective port all equal those of the current request.
 * RedirectToLocal uses this check and falls back to a default redirect, then to the site root.
 */
using Microsoft.AspNetCore.Mvc;
using System;

namespace AuthenticationServer.Extensions
{
    public static class ControllerBaseExtensions
    {
        public static bool IsSafeReturnUrl(this ControllerBase controller, string url)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));

            if (string.IsNullOrWhiteSpace(url))
                return false;

            // IsLocalUrl accepts app-relative paths such as "/account" or "~/home" but not
            // protocol-relative ones such as "//host/path".
            if (controller.Url.IsLocalUrl(url))
                return true;

            // Without a request scheme and host there is nothing to compare against, so every
            // non-local URL is rejected.
            if (controller.Request == null || string.IsNullOrWhiteSpace(controller.Request.Scheme) || !controller.Request.Host.HasValue)
                return false;

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.IsWellFormedOriginalString())
                return false;

            if (!string.IsNullOrWhiteSpace(uri.UserInfo) || !string.IsNullOrWhiteSpace(uri.Fragment) || !IsHttpScheme(uri.Scheme))
                return false;

            if (string.Equals(controller.Request.Scheme, uri.Scheme, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(controller.Request.Host.Host, uri.Host, StringComparison.InvariantCultureIgnoreCase) &&
                GetEffectivePort(controller.Request.Scheme, controller.Request.Host.Port) == GetEffectivePort(uri.Scheme, uri.IsDefaultPort ? (int?)null : uri.Port))
            {
                return true;
            }

            return false;
        }

        public static IActionResult RedirectToLocal(this ControllerBase controller, string url, string defaultRedirect = null)
        {
            if (controller == null)
                throw new ArgumentNullException(nameof(controller));

            // A URL that passes the check is used as given. Otherwise a non-blank defaultRedirect
            // is used, and "/" is the last resort.
            if (IsSafeReturnUrl(controller, url))
                return controller.Redirect(url);

            if (!string.IsNullOrWhiteSpace(defaultRedirect))
                return controller.Redirect(defaultRedirect);

            return controller.Redirect("/");
        }

        private static bool IsHttpScheme(string scheme)
        {
            return string.Equals(scheme, Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(scheme, Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// An explicit port wins. A missing port means 80 for http, and 443 for anything else.
        /// </summary>
        private static int GetEffectivePort(string scheme, int? port)
        {
            if (port.HasValue)
                return port.Value;

            if (string.Equals(scheme, Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase))
                return 80;

            return 443;
        }
    }
}
