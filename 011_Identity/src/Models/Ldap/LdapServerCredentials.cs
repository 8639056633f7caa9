namespace Identity.Models.Ldap;

/// <summary>
/// The account an ldap server is searched with.
/// </summary>
public class LdapServerCredentials
{
	/// <summary>
	/// Gets or sets the bind DN.
	/// </summary>
	public string BindDn { get; set; }

	/// <summary>
	/// Gets or sets the password, protected while stored.
	/// </summary>
	public string Password { get; set; }
}
