/*
 * Holds a status string and an optional expiry time for a license.
 */
using System;

namespace Shared.Services.Responses
{
    public class SetLicense
    {
        public string Status { get; set; }
        public DateTimeOffset? Expires { get; set; }
    }
}
