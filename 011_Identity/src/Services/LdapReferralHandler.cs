namespace Identity.Services;

using Novell.Directory.Ldap;
using System.Text;

/// <summary>
/// Binds followed referrals with the given credentials.
/// </summary>
/// <param name="userName">Bind DN.</param>
/// <param name="password">Password.</param>
public class LdapReferralHandler(string userName, string password) : ILdapAuthHandler
{
	/// <inheritdoc/>
	public LdapAuthProvider GetAuthProvider(string host, int port) =>
		new LdapAuthProvider(userName, password is null ? null : Encoding.UTF8.GetBytes(password));
}
