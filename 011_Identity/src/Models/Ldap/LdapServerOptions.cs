namespace Identity.Models.Ldap;

using Core.Models;
using System.Collections.Generic;

/// <summary>
/// Ldap server settings.
/// </summary>
public class LdapServerOptions : IModel<string>
{
	/// <summary>
	/// Gets or sets the id, which is also the display name.
	/// </summary>
	public string Id { get; set; }

	/// <summary>
	/// Gets or sets the server type.
	/// </summary>
	public LdapServerType Type { get; set; }

	/// <summary>
	/// Gets or sets the host.
	/// </summary>
	public string Host { get; set; }

	/// <summary>
	/// Gets or sets the port; zero or less means the standard port.
	/// </summary>
	public int Port { get; set; }

	/// <summary>
	/// Gets or sets whether StartTLS is used.
	/// </summary>
	public bool UseTls { get; set; }

	/// <summary>
	/// Gets or sets whether the connection uses SSL.
	/// </summary>
	public bool UseSsl { get; set; }

	/// <summary>
	/// Gets or sets whether referrals are followed.
	/// </summary>
	public bool FollowReferrals { get; set; }

	/// <summary>
	/// Gets or sets the search filter; {0} receives the user name.
	/// </summary>
	public string SearchFilter { get; set; }

	/// <summary>
	/// Gets or sets the base DN of the search.
	/// </summary>
	public string BaseDn { get; set; }

	/// <summary>
	/// Gets or sets the search account.
	/// </summary>
	public LdapServerCredentials Credentials { get; set; }

	/// <summary>
	/// Gets or sets attribute names by the user field they fill (UserName, DisplayName, FirstName,
	/// LastName, Email, TelephoneNumber); a field that is not set takes the server type's default.
	/// </summary>
	public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

	/// <summary>
	/// Gets the attribute holding the user name.
	/// </summary>
	public string UserName => GetAttribute(nameof(UserName), Type == LdapServerType.ActiveDirectory ? "sAMAccountName" : "uid");

	/// <summary>
	/// Gets the attribute holding the display name.
	/// </summary>
	public string DisplayName => GetAttribute(nameof(DisplayName), Type == LdapServerType.ActiveDirectory ? "displayName" : "cn");

	/// <summary>
	/// Gets the attribute holding the first name.
	/// </summary>
	public string FirstName => GetAttribute(nameof(FirstName), "givenName");

	/// <summary>
	/// Gets the attribute holding the last name.
	/// </summary>
	public string LastName => GetAttribute(nameof(LastName), "sn");

	/// <summary>
	/// Gets the attribute holding the e-mail address.
	/// </summary>
	public string Email => GetAttribute(nameof(Email), "mail");

	/// <summary>
	/// Gets the attribute holding the telephone number.
	/// </summary>
	public string TelephoneNumber => GetAttribute(nameof(TelephoneNumber), "telephoneNumber");

	/// <summary>
	/// Gets every attribute a search reads.
	/// </summary>
	public string[] AllAttributes => new[] { UserName, DisplayName, FirstName, LastName, Email, TelephoneNumber };

	private string GetAttribute(string field, string defaultName) =>
		Attributes != null && Attributes.TryGetValue(field, out var name) && !string.IsNullOrEmpty(name) ? name : defaultName;
}
