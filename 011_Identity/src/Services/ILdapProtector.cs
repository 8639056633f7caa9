namespace Identity.Services;

using Identity.Models.Ldap;

/// <summary>
/// Ldap service for protecting data.
/// </summary>
public interface ILdapProtector
{
	/// <summary>
	/// Protects important data.
	/// </summary>
	/// <param name="source">Source.</param>
	LdapServerOptions Protect(LdapServerOptions source);

	/// <summary>
	/// Unprotects important data.
	/// </summary>
	/// <param name="source">Source.</param>
	(LdapServerOptions Options, bool Expired) Unprotect(LdapServerOptions source);
}
