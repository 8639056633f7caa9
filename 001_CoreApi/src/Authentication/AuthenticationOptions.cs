/*
 * Holds token authentication settings as plain properties. By default it validates the issuer,
 * requires HTTPS metadata and caches introspection, while audience validation is off and ClockSkew
 * and CacheDuration stay null unless set.
 */
using System;
using System.Collections.Generic;

namespace Core.Api.Authentication
{
    public class AuthenticationOptions
    {
        public string Authority { get; set; } = Constants.DefaultAuthority;
        public bool RequireHttpsMetadata { get; set; } = true;

        public IList<string> Audiences { get; set; } = new List<string>();

        public bool ValidateAudience { get; set; }
        public string Audience { get; set; }

        public bool ValidateIssuer { get; set; } = true;
        public IList<string> Issuers { get; set; } = new List<string>();

        public TimeSpan? ClockSkew { get; set; }

        public bool IntrospectJwt { get; set; }
        public bool CacheIntrospect { get; set; } = true;
        public TimeSpan? CacheDuration { get; set; }
    }
}
