namespace AuthenticationServer.ViewModels.Api.Ldap;

using System.ComponentModel.DataAnnotations;
using Hal;
using Core.Attributes;
using Identity.Models.Ldap;

/// <summary>
/// Full settings of one server. Port validation requires 1 or more.
/// </summary>
public class LdapServerSettingsViewModel : Resource
{
    /// <summary>
    /// Carries the server Id, so it is also the id used in this server's self link. An empty value
    /// fails validation.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    [Sanitize]
    public string DisplayName { get; set; }

    [Required]
    public LdapServerType Type { get; set; }

    /// <summary>
    /// Gets or sets the hostname or IP address of the LDAP server.
    /// </summary>
    [Required]
    public string Host { get; set; }

    /// <summary>
    /// Gets or sets the port the LDAP server is listening on.
    /// </summary>
    [Core.Attributes.Range(1, int.MaxValue)]
    public int Port { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether or not to use TLS for LDAP connection.
    /// </summary>
    public bool UseTls { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether or not to use SSL for LDAP connection.
    /// </summary>
    public bool UseSsl { get; set; }

    public bool FollowReferrals { get; set; }

    /// <summary>
    /// Gets or sets the search filter for the LDAP server query.
    /// </summary>
    public string SearchFilter { get; set; }

    /// <summary>
    /// Gets or sets the base DN to search the server with.
    /// </summary>
    [Required]
    public string BaseDn { get; set; }

    /// <summary>
    /// Gets or sets the bind credentials to query with.
    /// </summary>
    public LdapServerBindCredentialsViewModel Credentials { get; set; }
}
