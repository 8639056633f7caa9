/*
 * Holds CORS settings read from configuration; any origin and any method are allowed by default,
 * while headers, credentials and exposed headers must be switched on or listed.
 */
using System;
using System.Collections.Generic;

namespace Core.Api.Security
{
    public class CorsOptions
    {
        public IList<string> AllowedOrigins { get; set; }
        public bool AllowWildcardSubdomain { get; set; }
        public IList<string> AllowedMethods { get; set; }
        public IList<string> AllowedHeaders { get; set; }
        public IList<string> ExposedHeaders { get; set; }
        public bool AllowAnyOrigin { get; set; } = true;
        public bool AllowAnyMethod { get; set; } = true;
        public bool AllowAnyHeader { get; set; }
        public bool AllowCredentials { get; set; }
        public TimeSpan? PreflightMaxAge { get; set; }
    }
}
