namespace Identity.Configuration;

using Core.Serialization;
using Newtonsoft.Json;
using System;

/// <summary>
/// Authentication mode.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
[Flags]
public enum AuthenticationMode
{
	/// <summary>
	/// Local authentication.
	/// </summary>
	Local = 1,

	/// <summary>
	/// LDAP authentication.
	/// </summary>
	Ldap = 2,

	/// <summary>
	/// SAML authentication.
	/// </summary>
	Saml = 4,
}
