namespace Identity.Models.Ldap;

/// <summary>
/// A server's position in the list of ldap servers.
/// </summary>
public class LdapServerOrder
{
	/// <summary>
	/// Gets or sets the position, starting at 1.
	/// </summary>
	public int Order { get; set; }

	/// <summary>
	/// Gets or sets the server.
	/// </summary>
	public LdapServerOptions Server { get; set; }
}
