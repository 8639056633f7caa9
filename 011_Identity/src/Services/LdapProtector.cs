namespace Identity.Services;

using Identity.Models.Ldap;
using Microsoft.AspNetCore.DataProtection;
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Protects ldap server passwords with ASP.NET Core Data Protection. A password protected with a key
/// that is no longer the default one (expired or revoked), or not protected at all, needs protecting.
/// </summary>
public class LdapProtector : ILdapProtector
{
	private readonly IPersistedDataProtector _protector;

	/// <summary>
	/// Initializes a new instance of the <see cref="LdapProtector"/> class.
	/// </summary>
	/// <param name="provider">Data protection provider.</param>
	public LdapProtector(IDataProtectionProvider provider)
	{
		_protector = (IPersistedDataProtector)(provider ?? throw new ArgumentNullException(nameof(provider))).CreateProtector(nameof(LdapProtector));
	}

	/// <inheritdoc/>
	public LdapServerOptions Protect(LdapServerOptions source)
	{
		if (source?.Credentials?.Password is { } password)
		{
			// A password that is protected already is protected again from its plain text.
			var plain = TryUnprotect(password, out _) ?? password;
			source.Credentials.Password = Convert.ToBase64String(_protector.Protect(Encoding.UTF8.GetBytes(plain)));
		}

		return source;
	}

	/// <inheritdoc/>
	public (LdapServerOptions Options, bool Expired) Unprotect(LdapServerOptions source)
	{
		if (source?.Credentials?.Password is not { } password)
			return (source, false);

		var plain = TryUnprotect(password, out var expired);
		if (plain is null)
			return (source, true);

		source.Credentials.Password = plain;
		return (source, expired);
	}

	private string TryUnprotect(string protectedText, out bool expired)
	{
		expired = false;
		try
		{
			var bytes = _protector.DangerousUnprotect(Convert.FromBase64String(protectedText), true, out var requiresMigration, out var wasRevoked);
			expired = requiresMigration || wasRevoked;
			return Encoding.UTF8.GetString(bytes);
		}
		catch (Exception ex) when (ex is FormatException or CryptographicException)
		{
			return null;
		}
	}
}
