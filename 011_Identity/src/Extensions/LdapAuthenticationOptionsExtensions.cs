namespace Identity.Extensions;

using Identity.Models.Ldap;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Extensions for <see cref="LdapServerOptions"/> class.
/// </summary>
public static class LdapAuthenticationOptionsExtensions
{
	/// <summary>
	/// Gets the PortNumber based on whether the source uses Ssl or not.
	/// </summary>
	/// <param name="source">Source options.</param>
	/// <exception cref="ArgumentNullException"><paramref name="source"/> is null.</exception>
	public static int GetPort(this LdapServerOptions source)
	{
		if (source == null)
			throw new ArgumentNullException(nameof(source));

		// A configured port always wins. Zero or a negative value falls back to the standard port:
		// 636 with SSL, 389 without.
		if (source.Port > 0)
			return source.Port;

		return source.UseSsl ? 636 : 389;
	}

	/// <summary>
	/// Strips domain from a domain\username or email@domain.com.
	/// </summary>
	/// <param name="source">Input string.</param>
	/// <returns>UserName, without domain.</returns>
	public static string GetLdapUserName(this string source)
	{
		if (string.IsNullOrEmpty(source))
			return source;

		if (IsValidEmail(source))
		{
			var emailParts = source.Split('@', StringSplitOptions.RemoveEmptyEntries);

			if (emailParts.Length == 2)
			{
				return emailParts[0];
			}
		}

		var userNameParts = source.Split('\\', StringSplitOptions.RemoveEmptyEntries);

		// Only exactly one backslash separator is stripped. "a\b\c" or "jdoe" is returned
		// unchanged.
		if (userNameParts.Length == 2)
			return userNameParts[1];

		return source;
	}

	/// <summary>
	/// Checks if a string is a valid email.
	/// </summary>
	/// <param name="source">Source string.</param>
	/// <returns><c>True</c>, if <paramref name="source"/> is a valid email.</returns>
	private static bool IsValidEmail(this string source)
	{
		if (string.IsNullOrWhiteSpace(source))
			return false;

		// Unicode domains are converted to ASCII first, because the pattern below accepts only
		// ASCII letters. An invalid domain throws ArgumentException and counts as not an email.
		try
		{
			// Normalize the domain
			source = Regex.Replace(source, @"(@)(.+)$", DomainMapper,
								  RegexOptions.None, TimeSpan.FromMilliseconds(200));

			// Examines the domain part of the email and normalizes it.
			static string DomainMapper(Match match)
			{
				// Use IdnMapping class to convert Unicode domain names.
				var idn = new IdnMapping();

				// Pull out and process domain name (throws ArgumentException on invalid)
				var domainName = idn.GetAscii(match.Groups[2].Value);

				return match.Groups[1].Value + domainName;
			}
		}
		catch (RegexMatchTimeoutException)
		{
			return false;
		}
		catch (ArgumentException)
		{
			return false;
		}

		// The timeout caps matching cost, and a timeout is treated as not an email.
		try
		{
			return Regex.IsMatch(source,
				"^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))" +
				"(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$",
				RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
		}
		catch (RegexMatchTimeoutException)
		{
			return false;
		}
	}
}
