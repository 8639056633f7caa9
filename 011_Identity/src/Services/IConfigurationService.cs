namespace Identity.Services;

using Core;
using Identity.Configuration;
using Identity.Models.Ldap;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Configuration service.
/// </summary>
public interface IConfigurationService
{
	/// <summary>
	/// Gets the license key (THIS MAY BE BASE64 ENCODED!!!).
	/// </summary>
	Task<string> GetLicenseKeyAsync();

	/// <summary>
	/// Gets a license key.
	/// </summary>
	/// <param name="licenseKey">License Key.</param>
	Task<Result> SaveLicenseKeyAsync(string licenseKey);

	/// <summary>
	/// Gets the license, if any.
	/// </summary>
	Task<BrareRa.Licensing.License> GetLicenseAsync();

	/// <summary>
	/// Gets the server hardware id.
	/// </summary>
	Task<string> GetServerHardwareIdAsync();

	/// <summary>
	/// Gets <see cref="LdapServerOptions" />s.
	/// </summary>
	Task<IList<LdapServerOptions>> GetLdapServerSettingsAsync();

	/// <summary>
	/// Updates <see cref="LdapServerOptions" />s.
	/// </summary>
	/// <param name="servers">Servers to re-order.</param>
	Task<Result> UpdateLdapServerOrderAsync(IList<LdapServerOrder> servers);

	/// <summary>
	/// Gets <see cref="LdapServerOptions" />s by id.
	/// </summary>
	/// <param name="id">Settings Id.</param>
	Task<LdapServerOptions> GetLdapServerSettingsByIdAsync(string id);

	/// <summary>
	/// Creates a new <see cref="LdapServerOptions" />.
	/// </summary>
	/// <param name="settings"><see cref="LdapServerOptions" />.</param>
	Task<Result> CreateLdapServerSettingAsync(LdapServerOptions settings);

	/// <summary>
	/// Updates a <see cref="LdapServerOptions" />.
	/// </summary>
	/// <param name="settings"><see cref="LdapServerOptions" />.</param>
	Task<Result> UpdateLdapServerSettingAsync(LdapServerOptions settings);

	/// <summary>
	/// Deletes a <see cref="LdapServerOptions" />.
	/// </summary>
	/// <param name="id"><see cref="LdapServerOptions" /> id.</param>
	Task<Result> DeleteLdapServerSettingAsync(string id);

	/// <summary>
	/// Gets allowed authentication mode.
	/// </summary>
	Task<AuthenticationMode> GetAuthenticationModeAsync();

	/// <summary>
	/// Gets allowed authentication mode.
	/// </summary>
	/// <param name="mode">Authentication mode.</param>
	Task<Result> SaveAuthenticationModeAsync(AuthenticationMode mode);

	/// <summary>
	/// Gets whether to display login errors.
	/// </summary>
	Task<bool> GetDisplayErrorsAsync();

	/// <summary>
	/// Sets whether to display errors.
	/// </summary>
	/// <param name="displayErrors">Display Errors.</param>
	Task<Result> SaveDisplayErrorsAsync(bool displayErrors);

	/// <summary>
	/// Gets gobal ldap <see cref="AccessSetting"/>.
	/// </summary>
	Task<string> GetDefaultAccessAsync();

	/// <summary>
	/// Sets default ldap <see cref="AccessSetting"/>.
	/// </summary>
	/// <param name="defaultAccess">Default Access.</param>
	Task<Result> SaveDefaultAccessAsync(string defaultAccess);

	/// <summary>
	/// Gets gobal saml <see cref="AccessSetting"/>.
	/// </summary>
	Task<string> GetSamlDefaultAccessAsync();

	/// <summary>
	/// Sets default saml <see cref="AccessSetting"/>.
	/// </summary>
	/// <param name="defaultAccess">Default Access.</param>
	Task<Result> SaveSamlDefaultAccessAsync(string defaultAccess);
}
