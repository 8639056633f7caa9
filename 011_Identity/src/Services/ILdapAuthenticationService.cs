namespace Identity.Services;

using Core;
using System.Security.Claims;
using System.Threading.Tasks;

/// <summary>
/// Ldap authentication service.
/// </summary>
public interface ILdapAuthenticationService
{
	/// <summary>
	/// Signs a user into the application.
	/// </summary>
	/// <param name="userName">User Name.</param>
	/// <param name="password">Password.</param>
	/// <param name="providerKey">Provider Key.</param>
	/// <param name="isPersistent">Whether the session should persist.</param>
	/// <param name="scheme">Default Authentication Scheme.</param>
	Task<Result<ClaimsPrincipal>> SignInAsync(string userName, string password, string providerKey, bool isPersistent, string scheme);
}
