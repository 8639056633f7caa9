/*
 * Helpers for authentication setup: they filter the configured token issuers down to absolute
 * URIs, read a flag for showing PII in logs, pick http or https from the configured server
 * endpoints, and normalise redirect URIs. GetBindingSchema calls GetEndpoints from the Kestrel
 * extensions, so both read the same HttpServer:Endpoints section. When no input is usable, the
 * redirect helpers fall back to an https URI built from the machine's DNS host name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Core.Api.Extensions
{
    public static class AuthenticationOptionsExtensions
    {
        /// <summary>
        /// Returns only the issuers that parse as absolute URIs. Each rejected entry is logged as
        /// an error and skipped, so a bad entry shortens the list rather than throwing.
        /// </summary>
        public static IEnumerable<string> ValidIssuers(this AuthenticationOptions options, ILogger logger = null)
        {
            if (logger == null)
                logger = NullLogger.Instance;

            var issuers = new List<string>();
            foreach (string issuer in options.Issuers)
            {
                if (Uri.TryCreate(issuer, UriKind.Absolute, out var _))
                {
                    issuers.Add(issuer);
                }
                else
                {
                    logger.LogError("Unable to parse issuer '" + issuer + "'.");
                }
            }

            return issuers;
        }

        public static bool ShowPii(this IConfiguration source)
        {
            string value = source?["Logging:ShowPII"];

            // A missing or unparsable value, such as "yes", gives false, and so does a null
            // configuration.
            if (value != null && bool.TryParse(value, out bool result))
                return result;

            return false;
        }

        /// <summary>
        /// A null configuration gives https. Otherwise the result is https when any endpoint's
        /// scheme is https, in any case, and http when none is, including when no endpoints are
        /// configured.
        /// </summary>
        public static string GetBindingSchema(this IConfiguration source)
        {
            bool useHttps;

            if (source == null)
                return "https";

            var endpoints = source.GetEndpoints();
            useHttps = endpoints.Values.Any(x => x.IsHttps());

            if (useHttps)
                return "https";

            return "http";
        }

        public static string GetFullRedirectUri(this string source, string path = null)
        {
            UriBuilder builder;

            // Blank or non-absolute input, for example "app/callback", falls back to https plus
            // the local DNS host name.
            if (string.IsNullOrWhiteSpace(source) || !Uri.TryCreate(source, UriKind.Absolute, out var uri))
            {
                builder = new UriBuilder("https://" + System.Net.Dns.GetHostName());
            }
            else
            {
                builder = new UriBuilder(uri);
            }

            if (!string.IsNullOrWhiteSpace(path) && Uri.TryCreate(path, UriKind.Relative, out var relativerRedirect))
                builder.Path = relativerRedirect.ToString();

            return builder.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped).TrimEnd('/');
        }

        /// <summary>
        /// Tries source first and then defaultUri, each as either a rooted relative path or an
        /// absolute URI, and trims trailing slashes; when neither is usable, it returns the https
        /// URI built from the host name.
        /// </summary>
        public static string GetRelativeRedirectUri(this string source, string defaultUri = null)
        {
            if (!string.IsNullOrWhiteSpace(source))
            {
                // Only strings starting with "/" count as relative here. A string like "callback"
                // is not absolute either, so it falls through to defaultUri.
                if (source.StartsWith("/") && Uri.TryCreate(source, UriKind.Relative, out var relativeUri))
                    return relativeUri.ToString().TrimEnd('/');

                if (Uri.TryCreate(source, UriKind.Absolute, out var absoluteUri))
                    return absoluteUri.ToString().TrimEnd('/');
            }

            if (!string.IsNullOrWhiteSpace(defaultUri))
            {
                if (defaultUri.StartsWith("/") && Uri.TryCreate(defaultUri, UriKind.Relative, out var relativeUri))
                    return relativeUri.ToString().TrimEnd('/');

                if (Uri.TryCreate(defaultUri, UriKind.Absolute, out var absoluteUri))
                    return absoluteUri.ToString().TrimEnd('/');
            }

            return new UriBuilder("https://" + System.Net.Dns.GetHostName()).Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped).TrimEnd('/');
        }
    }
}
