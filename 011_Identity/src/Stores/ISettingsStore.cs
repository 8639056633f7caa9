namespace Identity.Stores;

using Core.Stores;
using Identity.Configuration;
using Identity.Models.Ldap;
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Settings store.
/// </summary>
public interface ISettingsStore : IBaseStore, IDisposable
{
	/// <summary>
	/// Saves the <see cref="LicenseCertificate" />.
	/// </summary>
	/// <param name="licenseKey">License Key.</param>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<Core.Result> SaveLicenseKeyAsync(string licenseKey, CancellationToken token = default);

	/// <summary>
	/// Gets current LicenseKey.
	/// </summary>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<string> GetLicenseKeyAsync(CancellationToken token = default);

	/// <summary>
	/// Saves the allowed <see cref="AuthenticationMode" />.
	/// </summary>
	/// <param name="mode">Authentication mode.</param>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<Core.Result> SaveAuthenticationModeAsync(AuthenticationMode mode, CancellationToken token = default);

	/// <summary>
	/// Gets the allowed <see cref="AuthenticationMode" />.
	/// </summary>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<AuthenticationMode> GetAuthenticationModeAsync(CancellationToken token = default);

	/// <summary>
	/// Saves whether to display errors in the login page.
	/// </summary>
	/// <param name="displayErrors">Display Errors.</param>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<Core.Result> SaveDisplayErrorsAsync(bool displayErrors, CancellationToken token = default);

	/// <summary>
	/// Gets whether to display errors in the login page.
	/// </summary>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<bool> GetDisplayErrorsAsync(CancellationToken token = default);

	/// <summary>
	/// Saves the server's default access.
	/// </summary>
	/// <param name="defaultAccess">Default Access.</param>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<Core.Result> SaveDefaultAccessAsync(string defaultAccess, CancellationToken token = default);

	/// <summary>
	/// Gets the server's default access.
	/// </summary>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<string> GetDefaultAccessAsync(CancellationToken token = default);

	/// <summary>
	/// Saves the server's default SAML access.
	/// </summary>
	/// <param name="defaultAccess">Default Access.</param>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<Core.Result> SaveSamlDefaultAccessAsync(string defaultAccess, CancellationToken token = default);

	/// <summary>
	/// Gets the server's default SAML access.
	/// </summary>
	/// <param name="token"><see cref="CancellationToken"/>.</param>
	Task<string> GetSamlDefaultAccessAsync(CancellationToken token = default);
}
