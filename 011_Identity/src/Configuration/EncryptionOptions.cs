namespace Identity.Configuration;

using System;

/// <summary>
/// Options for Data Protection / Encryption of keys used for licensing, LDAP passwords, etc.
/// </summary>
public class EncryptionOptions
{
	/// <summary>
	/// Gets or sets whether to refresh ldap credentials on boot.
	///
	/// IMPORTANT: LDAP passwords are encrypted with the encryption options configured when they're salted.
	///            If you modify KeyLifetime or KeyPath, you need to execute the `EncryptExpiredLdapCredentials` job manually.
	/// </summary>
	public bool RefreshOnStartup { get; set; } = true;

	/// <summary>
	/// Gets or sets the path for where data protection keys are stored.
	/// </summary>
	public string KeyPath { get; set; }

	/// <summary>
	/// Gets or sets the lifetime of keys used for encryption.
	/// </summary>
	public TimeSpan? KeyLifetime { get; set; }

	/// <summary>
	/// Gets or sets whether to refresh ldap credentials on key expiration.
	/// </summary>
	public bool RefreshOnExpiration { get; set; }
}
