/*
 * HAL resource for overall LDAP settings: whether LDAP is enabled, error display, default access
 * level, and server summaries in configured order.
 */
namespace AuthenticationServer.ViewModels.Api.Ldap
{
    using System.Collections.Generic;
    using Hal;

    public class LdapSettingsViewModel : Resource
    {
        public bool Enabled { get; set; }

        public bool DisplayLdapErrors { get; set; }

        public ICollection<LdapServerOverviewViewModel> Servers { get; set; }

        public string DefaultAccess { get; set; }
    }
}
