namespace AuthenticationServer.ViewModels.Api.Ldap
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using Core.Attributes;

    /// <summary>
    /// Input for the overall settings. ServerOrder must hold existing server Ids, and any server
    /// left out is dropped from the parsed order. DefaultAccess is validated against the single
    /// value "Analyst".
    /// </summary>
    public class LdapSettingsInputViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not LDAP authentication is enabled.
        /// </summary>
        [Required]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not to return detailed error messages for failed
        /// LDAP authentication attempts.
        /// </summary>
        public bool DisplayLdapErrors { get; set; }

        /// <summary>
        /// Gets or sets a list of LDAP server instance ID's in the order they should be
        /// referenced in when trying to authenticate.
        /// </summary>
        public ICollection<string> ServerOrder { get; set; }

        /// <summary>
        /// Gets or sets the access level new LDAP users will be configured with upon initial login.
        /// </summary>
        [ValidValues("Analyst")]
        public string DefaultAccess { get; set; }
    }
}
