/*
 * Holds bindable settings for forwarded-header handling: whether it is on, which header names to
 * read, which headers to apply, how many proxy hops to accept, and which proxies, networks and
 * hosts are listed. The header-name defaults come from the ASP.NET Core HttpOverrides constants.
 */
using Microsoft.AspNetCore.HttpOverrides;

using System.Collections.Generic;

namespace Core.Api.Security
{
    public class ForwardedHeadersOptions
    {
        public bool Enabled { get; set; } = true;
        public bool UseXForwardedPath { get; set; } = true;
        public string OriginalForHeaderName { get; set; } = ForwardedHeadersDefaults.XOriginalForHeaderName;
        public string OriginalHostHeaderName { get; set; } = ForwardedHeadersDefaults.XOriginalHostHeaderName;
        public string OriginalProtoHeaderName { get; set; } = ForwardedHeadersDefaults.XOriginalProtoHeaderName;
        public string ForwardedForHeaderName { get; set; } = ForwardedHeadersDefaults.XForwardedForHeaderName;
        public string ForwardedHostHeaderName { get; set; } = ForwardedHeadersDefaults.XForwardedHostHeaderName;
        public string ForwardedProtoHeaderName { get; set; } = ForwardedHeadersDefaults.XForwardedProtoHeaderName;
        /// <summary>
        /// Left unset, this flags enum is zero, ForwardedHeaders.None, so no header is selected
        /// unless configuration sets one.
        /// </summary>
        public ForwardedHeaders ForwardedHeaders { get; set; }
        /// <summary>
        /// Nullable, and defaults to one hop.
        /// </summary>
        public int? ForwardLimit { get; set; } = 1;
        public bool RequireHeaderSymmetry { get; set; }
        public IList<string> KnownProxies { get; set; } = new List<string>();
        public IList<IpNetworkOptions> KnownNetworks { get; set; } = new List<IpNetworkOptions>();
        public IList<string> AllowedHosts { get; set; } = new List<string>();
    }

    public class IpNetworkOptions
    {
        public string Prefix { get; set; }
        /// <summary>
        /// Defaults to 32, which for an IPv4 prefix covers exactly one address.
        /// </summary>
        public int PrefixLength { get; set; } = 32;
    }
}
