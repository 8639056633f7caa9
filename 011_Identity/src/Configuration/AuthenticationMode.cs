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

	/// <summary>
	/// SAML authentication (the name the API controllers use).
	/// </summary>
	SAML = Saml,

	/// <summary>
	/// Local accounts only: the mode when none is saved.
	/// </summary>
	Windows = Local,

	/// <summary>
	/// Local accounts and LDAP.
	/// </summary>
	WindowsAndDatabase = Local | Ldap,

	/// <summary>
	/// Local authentication (the provider name of local sign-in events).
	/// </summary>
	local = Local,
}
