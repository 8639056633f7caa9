/*
 * Listing entry for one LDAP server, carrying its 1-based position and HAL links.
 */
namespace AuthenticationServer.ViewModels.Api.Ldap;

using Hal;
using Identity.Models.Ldap;

public class LdapServerOverviewViewModel : Resource
{
    public int Order { get; set; }

    public string DisplayName { get; set; }

    public LdapServerType Type { get; set; }
}
