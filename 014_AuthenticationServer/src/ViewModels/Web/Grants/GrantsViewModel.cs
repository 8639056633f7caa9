/*
 * Describes the grants page as a list of per-client entries, each with client details, a creation
 * time, an optional expiry and the identity and API names granted.
 */
using System;
using System.Collections.Generic;

namespace AuthenticationServer.ViewModels.Web.Grants
{
    /// <summary>
    /// The clients the signed-in user has given access to.
    /// </summary>
    public class GrantsViewModel
    {
        /// <summary>
        /// The empty default means a page with no grants enumerates nothing instead of failing on
        /// null.
        /// </summary>
        public IEnumerable<GrantViewModel> Grants { get; set; } = [];
    }

    /// <summary>
    /// One client's access.
    /// </summary>
    public class GrantViewModel
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientUrl { get; set; }
        public string ClientLogoUrl { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Expires { get; set; }
        public IEnumerable<string> IdentityGrantNames { get; set; } = [];
        public IEnumerable<string> ApiGrantNames { get; set; } = [];
    }
}
