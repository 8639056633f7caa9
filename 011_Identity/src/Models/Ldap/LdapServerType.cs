namespace Identity.Models.Ldap;

using Core.Serialization;
using Newtonsoft.Json;

/// <summary>
/// Server type.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum LdapServerType : short
{
	/// <summary>
	/// Active Directory.
	/// </summary>
	ActiveDirectory,

	/// <summary>
	/// OpenLDAP.
	/// </summary>
	OpenLdap,
}
