namespace Identity.Services;

/// <summary>
/// The ldap client's connection, as the <see cref="ILdapConnection"/> the authentication service uses.
/// </summary>
public class LdapConnection : Novell.Directory.Ldap.LdapConnection, ILdapConnection
{
}
