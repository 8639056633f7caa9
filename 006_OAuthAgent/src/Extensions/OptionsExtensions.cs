/*
 * Derives cookie names and redirect URLs from the agent options. When NamePrefix is set, each base
 * name gets the prefix and a hyphen: prefix "app" gives "app-AUTH", and a blank prefix gives plain
 * "AUTH". The antiforgery name behaves differently and falls back to the configured antiforgery
 * cookie name. Redirect URLs are resolved against an optional base URL.
 */
using System;
using OAuthAgent.Configuration;

namespace OAuthAgent.Extensions
{
    public static class OptionsExtensions
    {
        private const string LoginCookie = "LOGIN";
        private const string AuthCookie = "AUTH";
        private const string CsrfCookie = "CSRF";
        private const string AccessTokenCookie = "AT";
        private const string IdentityTokenCookie = "ID";

        public static string LoginCookieName(this OAuthAgentOptions options) => !string.IsNullOrWhiteSpace(options?.NamePrefix) ? $"{options.NamePrefix}-{LoginCookie}" : LoginCookie;

        public static string AuthCookieName(this OAuthAgentOptions options) => !string.IsNullOrWhiteSpace(options?.NamePrefix) ? $"{options.NamePrefix}-{AuthCookie}" : AuthCookie;

        public static string? AccessCookieName(this OAuthAgentOptions options) => !string.IsNullOrWhiteSpace(options?.NamePrefix) ? $"{options.NamePrefix}-{AccessTokenCookie}" : AccessTokenCookie;

        public static string? IdentityCookieName(this OAuthAgentOptions options) => !string.IsNullOrWhiteSpace(options?.NamePrefix) ? $"{options.NamePrefix}-{IdentityTokenCookie}" : IdentityTokenCookie;

        /// <summary>
        /// With no prefix this returns the antiforgery options' cookie name, which is null when
        /// options or Antiforgery is null.
        /// </summary>
        public static string? AntiforgeryCookieName(this OAuthAgentOptions options) => !string.IsNullOrWhiteSpace(options?.NamePrefix) ? $"{options.NamePrefix}-{CsrfCookie}" : options?.Antiforgery?.Cookie.Name;

        public static string? RedirectUrl(this AuthenticationOptions options, string? baseUrl = null) => RedirectUrl(options?.RedirectUri, baseUrl);
        
        public static string? PostLogoutRedirectUrl(this AuthenticationOptions options, string? baseUrl = null) => RedirectUrl(options?.PostLogoutRedirectUri, baseUrl);

        private static string? RedirectUrl(string? redirectUri, string? baseUrl = null)
        {
            if (string.IsNullOrWhiteSpace(redirectUri))
            {
                return baseUrl;
            }

            if (Uri.TryCreate(redirectUri, UriKind.Absolute, out var result) && result.IsWellFormedOriginalString())
            {
                return redirectUri;
            }

            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out var baseResult) &&
                baseResult.IsWellFormedOriginalString() &&
                Uri.TryCreate(baseResult, redirectUri, out var redirectResult))
            {
                return redirectResult.ToString();
            }

            return baseUrl;
        }
    }
}
