namespace Identity.Jobs;

using Core.Stores;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Identity.Models.Ldap;
using Identity.Services;
using Identity.Stores;
using Microsoft.Extensions.Options;

/// <summary>
/// Job to update ldap credentials, if necessary.
/// </summary>
public class EncryptExpiredLdapCredentials
{
	private readonly ILdapAuthenticationOptionsStore _store;
	private readonly ILdapProtector _protector;

	/// <inheritdoc/>
	public EncryptExpiredLdapCredentials(
		ILdapAuthenticationOptionsStore store,
		ILdapProtector protector)
	{
		_store = store;
		_protector = protector;
	}

	/// <inheritdoc/>
	public async Task ExecuteAsync(PerformContext context, params string[] ldapSettingIds)
	{
		if (context == null)
			throw new ArgumentNullException(nameof(context));

		try
		{
			context.CancellationToken.ThrowIfCancellationRequested();

			IList<LdapServerOptions> ldapSettings = null;
			Core.Result[] results = null;

			// Ids given: each matching setting is re-protected whether or not it needs it. Ids
			// that match nothing give an empty result, and the job reports zero updated.
			if (ldapSettingIds.Any())
			{
				ldapSettings = await _store.FindAsync(query => query.Where(x => ldapSettingIds.Contains(x.Id)), default);

				// Updates run one after another through the one store instance (its context takes
				// one operation at a time), and each result is checked only after all of them finish.
				results = await UpdateAllAsync(ldapSettings);
			}
			else
			{
				ldapSettings = await _store.GetAllAsync(default);

				results = await UpdateAllAsync(ldapSettings.Where(x => _protector.Unprotect(x).Expired));
			}

			var errors = results
				.Where(x => !x.Succeeded)
				.Select(x => x.Errors)
				.ToList();

			if (errors.Any())
			{
				context.WriteLine($"{errors.Count} settings failed to update.");

				// Thrown after every update has run, so settings that did update stay saved even
				// though the job fails.
				throw new AggregateException(errors.SelectMany(x => x));
			}

			context.WriteLine($"Successfully updated {results.Length} settings.");
		}
		catch (OperationCanceledException)
		{
			context.WriteLine($"Job cancelling.");
			// Rethrown so the job is recorded as cancelled rather than succeeded.
			throw;
		}
	}

	private async Task<Core.Result[]> UpdateAllAsync(IEnumerable<LdapServerOptions> settings)
	{
		var results = new List<Core.Result>();
		foreach (var setting in settings)
			results.Add(await _store.UpdateAsync(_protector.Protect(setting), default));
		return results.ToArray();
	}

	/// <summary>
	/// Job Name.
	/// </summary>
	public virtual string Name => nameof(EncryptExpiredLdapCredentials);
}
