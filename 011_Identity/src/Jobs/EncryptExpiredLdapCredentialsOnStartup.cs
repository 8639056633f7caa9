/*
 * Runs the credential re-encryption job at startup with no setting ids, so the base job
 * re-protects and saves only expired settings; Enabled follows the RefreshOnStartup encryption
 * option.
 */
namespace Identity.Jobs;

using Core.Stores;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Identity.Configuration;
using Identity.Models.Ldap;
using Identity.Services;
using Identity.Stores;
using Microsoft.Extensions.Options;

/// <summary>
/// Job to update ldap credentials on startup, if necessary.
/// </summary>
public class EncryptExpiredLdapCredentialsOnStartup : EncryptExpiredLdapCredentials, IStartupJob
{
	private readonly EncryptionOptions _options;

	/// <inheritdoc/>
	public EncryptExpiredLdapCredentialsOnStartup(
		IOptionsSnapshot<EncryptionOptions> optionsSnapshot,
		ILdapAuthenticationOptionsStore store,
		ILdapProtector protector)
		: base(store, protector)
	{
		_options = optionsSnapshot?.Value;
	}

	/// <inheritdoc/>
	public Task ExecuteAsync(PerformContext context)
	{
		// An empty id array sends the base job down its load-all branch, filtering by the Expired
		// flag from unprotecting.
		return ExecuteAsync(context, Array.Empty<string>());
	}

	/// <inheritdoc/>
	public override string Name => nameof(EncryptExpiredLdapCredentialsOnStartup);

	/// <inheritdoc/>
	public bool Enabled => _options.RefreshOnStartup;
}
