/*
 * Parses an absolute URL once into a host, port and path string and a dictionary of query
 * parameters, then answers lookups by parameter name. Every lookup method throws
 * ArgumentNullException for a blank parameter name, while State and Code return null when their
 * parameter is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace OAuthAgent.Extensions
{
    public class UrlData
    {
        private readonly Dictionary<string, StringValues> _data;
        private readonly string _url;

        public UrlData(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            // Relative or malformed input throws UriFormatException here.
            var uri = new Uri(url);

            // The scheme, query and fragment are dropped.
            _url = uri.GetComponents(UriComponents.Host | UriComponents.Path | UriComponents.StrongPort, UriFormat.SafeUnescaped);

            // The empty-dictionary fallback keeps lookups working when the parser returns null for
            // a URL without a query.
            _data = QueryHelpers.ParseNullableQuery(uri.Query) ?? new Dictionary<string, StringValues>();
        }

        public bool ContainsQuery(string queryParameter)
        {
            if (string.IsNullOrWhiteSpace(queryParameter))
            {
                throw new ArgumentNullException(nameof(queryParameter));
            }

            return _data.ContainsKey(queryParameter);
        }

        public StringValues GetValue(string queryParameter)
        {
            if (string.IsNullOrWhiteSpace(queryParameter))
            {
                throw new ArgumentNullException(nameof(queryParameter));
            }

            // Unlike TryGetValue, this throws KeyNotFoundException when the parameter is absent.
            return _data[queryParameter];
        }

        public bool TryGetValue(string queryParameter, out StringValues value)
        {
            if (string.IsNullOrWhiteSpace(queryParameter))
            {
                throw new ArgumentNullException(nameof(queryParameter));
            }

            return _data.TryGetValue(queryParameter, out value);
        }

        /// <summary>
        /// Repeated parameters yield the first value, so "?state=a&amp;state=b" gives "a".
        /// </summary>
        public string? State => _data.TryGetValue("state", out var stateParams) ? stateParams.First() : null;

        public string? Code => _data.TryGetValue("code", out var codeParams) ? codeParams.First() : null;
    }
}
