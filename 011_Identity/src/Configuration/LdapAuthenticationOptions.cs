namespace Identity.Configuration;

using Identity.Models.Ldap;
using Microsoft.AspNetCore.Authentication;
using System.Collections.Generic;

/// <summary>
/// Identity options.
/// </summary>
public class LdapAuthenticationOptions : AuthenticationSchemeOptions
{
	/// <summary>
	/// Gets or sets a value indicating whether ldap authentication is enabled.
	/// </summary>
	public bool Enabled { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether errors are displayed during login.
	/// These errors can be obnoxious with LDAP/AD, e.g. "Error 49".
	/// </summary>
	public bool DisplayLdapErrors { get; set; }

	/// <summary>
	/// Gets or sets the scheme for signing in users.
	/// </summary>
	public string SignInScheme { get; set; }

	/// <summary>
	/// Gets or sets the default login url.
	/// </summary>
	public string LoginUrl { get; set; }

	/// <summary>
	/// Whether to allow email usernames to be used during LDAP logins.
	///
	/// When true, usernames can use email format for logins.
	/// When false, usernames must not be an email address.
	/// </summary>
	public bool AllowEmailUserNames { get; set; }

	/// <summary>
	/// Gets or sets the default access setting to LDAP controlled accounts.
	/// </summary>
	public string DefaultAccess { get; set; }

	/// <summary>
	/// Gets or sets a <see cref="System.Collections.Generic.List{T}"/> of ldap servers.
	/// </summary>
	public List<LdapServerOptions> Servers { get; set; } = new List<LdapServerOptions>();
}
