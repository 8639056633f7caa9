/*
 * Adds an Enabled switch, on by default, to the framework HSTS options.
 */
using Microsoft.AspNetCore.HttpsPolicy;

namespace Core.Api.Security
{
    public class HstsOptions : Microsoft.AspNetCore.HttpsPolicy.HstsOptions
    {
        public bool Enabled { get; set; } = true;
    }
}
