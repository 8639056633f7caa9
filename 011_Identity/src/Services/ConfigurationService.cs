/*
 * Exposes the identity server's stored configuration (license key, LDAP server entries,
 * authentication mode and default-access settings) as one service over the settings and LDAP
 * stores. License keys go through the license service for decoding and validation before they are
 * saved or returned. LDAP server entries are protected before each create or update and
 * unprotected on each read. When the encryption options ask for refresh, a read that meets expired
 * protection queues a Hangfire background job to re-encrypt those servers. Most other members log
 * a trace and forward to the settings store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Core;
using Core.Extensions;

using Hangfire.Monitoring.Api.Services;

using BrareRa.Licensing;

using Identity.Configuration;
using Identity.Jobs;
using Identity.Models.Ldap;
using Identity.Stores;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Identity.Services;

/// <inheritdoc />
/// <remarks>
/// Default ConfigurationService
/// </remarks>
/// <param name="settingsStore">The settings store instance.</param>
/// <param name="ldapStore">The ldap store instance.</param>
/// <param name="licenseService">The license service instance.</param>
/// <param name="protector">The ldap protector instance.</param>
/// <param name="jobService">The hangfire job service instance.</param>
/// <param name="encryptionOptions">The enrcryption options instance.</param>
/// <param name="loggerFactory">The logger factory instance.</param>
/// <exception cref="ArgumentNullException"></exception>
public class ConfigurationService(
    ISettingsStore settingsStore,
    ILdapAuthenticationOptionsStore ldapStore,
    ILicenseService licenseService,
    ILdapProtector protector,
    IJobService jobService,
    IOptionsSnapshot<EncryptionOptions> encryptionOptions,
    ILoggerFactory loggerFactory) : IConfigurationService
{
    /// <summary>
    /// The <see cref="ISettingsStore" /> instance.
    /// </summary>
    private readonly ISettingsStore _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));

    /// <summary>
    /// The <see cref="ILdapAuthenticationOptionsStore" /> instance.
    /// </summary>
    private readonly ILdapAuthenticationOptionsStore _ldapStore = ldapStore ?? throw new ArgumentNullException(nameof(ldapStore));

    /// <summary>
    /// The <see cref="ILicenseService"/> instance.
    /// </summary>
    private readonly ILicenseService _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

    /// <summary>
    /// The <see cref="ILdapProtector"/> instance.
    /// </summary>
    private readonly ILdapProtector _protector = protector ?? throw new ArgumentNullException(nameof(protector));

    /// <summary>
    /// The <see cref="IJobService"/> instance.
    /// </summary>
    private readonly IJobService _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));

    /// <summary>
    /// The <see cref="EncryptionOptions" /> instance.
    /// </summary>
    private readonly EncryptionOptions _encryptionOptions = encryptionOptions?.Value ?? throw new ArgumentNullException(nameof(encryptionOptions));

    /// <summary>
    /// The <see cref="ILogger" /> instance.
    /// </summary>
    private readonly ILogger<ConfigurationService> _logger = loggerFactory?.CreateLogger<ConfigurationService>() ?? throw new ArgumentNullException(nameof(loggerFactory));

    /// <inheritdoc />
    public Task<string?> GetLicenseKeyAsync()
    {
        _logger.LogTrace("Getting license key.");

        // Returns the raw stored key, or null when none has been saved; unlike GetLicenseAsync,
        // nothing is decoded or validated here.
        return _settingsStore.GetLicenseKeyAsync();
    }

    /// <inheritdoc />
    public Task<Result> SaveLicenseKeyAsync(string licenseKey)
    {
        _logger.LogTrace("Saving license key.");

        // Null and empty keys throw instead of producing a failed Result, so callers must check
        // before calling.
        if (string.IsNullOrEmpty(licenseKey))
        {
            throw new ArgumentNullException(nameof(licenseKey));
        }

        // Only the two license exceptions are caught; any other exception from the license service
        // or the store reaches the caller.
        try
        {
            // The key is decoded here; a key that cannot be decoded raises InvalidKeyException,
            // which is caught below.
            var license = _licenseService.GetCapacityManagementLicense(licenseKey);

            if (!license.IsValid)
            {
                // Thrown and caught in the same method so that a decodable but invalid key ends as
                // a failed Result, like an undecodable one, and nothing is stored.
                throw new InvalidLicenseException("Key is invalid.", license);
            }

            // Reached only for a valid license; the store's own Result is passed back unchanged.
            return _settingsStore.SaveLicenseKeyAsync(licenseKey);

        }
        catch (InvalidKeyException ex)
        {
            _logger.LogError(ex, "Failed to save license key.  Decoding key failed.");

            // Both failure paths return a completed task that carries the exception instead of
            // throwing, so callers see these errors only through the Result.
            return Task.FromResult(Result.Failure(ex));
        }
        catch (InvalidLicenseException ex)
        {
            _logger.LogError(ex, "Failed to save license key.  Key is invalid.");

            return Task.FromResult(Result.Failure(ex));
        }
    }

    /// <inheritdoc />
    public async Task<License?> GetLicenseAsync()
    {
        _logger.LogTrace("Getting license key information.");

        var key = await _settingsStore.GetLicenseKeyAsync();

        // Having no saved key is not treated as an error; null is returned after a trace log only.
        if (key is null)
        {
            _logger.LogTrace("No license key saved.");

            return null;
        }

        try
        {
            return _licenseService.GetCapacityManagementLicense(key);
        }
        catch (InvalidKeyException ex)
        {
            _logger.LogError(ex, "Failed to get license information.  Decoding key failed.");

            // An undecodable stored key also yields null, so callers cannot tell it apart from
            // having no key except through the error log.
            return null;
        }
        catch (InvalidLicenseException ex)
        {
            _logger.LogTrace(ex, "Key is invalid.");

            // An invalid license still returns the license carried by the exception so callers can
            // show its details, which means they must check its validity themselves.
            return ex.License;
        }
    }

    /// <inheritdoc />
    public Task<string?> GetServerHardwareIdAsync()
    {
        // Computed by the license service and wrapped in a completed task; no store is read.
        return Task.FromResult(_licenseService.GetSystemHardwareId());
    }

    /// <inheritdoc />
    public async Task<IList<LdapServerOptions>> GetLdapServerSettingsAsync()
    {
        _logger.LogTrace("Getting ldap server settings.");

        var servers = await _ldapStore.GetAllByOrderAsync();

        // ToList unprotects each entry exactly once, so the two later enumerations reuse the
        // results instead of calling Unprotect again. Each result pairs the readable options with
        // an Expired flag.
        var unprotected = servers.Select(x => _protector.Unprotect(x)).ToList();

        if (_encryptionOptions.RefreshOnExpiration)
        {

            // Example: if servers a, b and c are read and only b and c report Expired, expired is
            // [b, c] and a single job is queued for both.
            var expired = unprotected
                                .Where(x => x.Expired)
                                .Select(x => x.Options.Id)
                                .ToArray();

            if (expired.Any())
            {
                // The job only gets recorded here and runs later, so the options returned below
                // are the decrypted values from this read whatever the job's outcome.
                var jobId = await _jobService.EnqueueAsync<EncryptExpiredLdapCredentials>(job => job.ExecuteAsync(null, expired));

                _logger.LogDebug("Job '{jobId}' queued to update encryption of ldap servers [{ids}].", jobId, string.Join(',', expired));
            }
        }

        // Only the options are returned; the Expired flags are dropped, and the store's order is
        // kept by Select and ToList.
        return unprotected.Select(x => x.Options).ToList();

    }

    /// <inheritdoc />
    public Task<Result> UpdateLdapServerOrderAsync(IList<LdapServerOrder> servers)
    {
        _logger.LogTrace("Saving ldap server order.");

        if (servers is null)
        {
            throw new ArgumentNullException(nameof(servers));
        }

        // Persisting the order is left entirely to the store.
        return _ldapStore.UpdateServerOrderAsync(servers);
    }

    /// <inheritdoc />
    public async Task<LdapServerOptions?> GetLdapServerSettingsByIdAsync(string id)
    {
        _logger.LogTrace("Getting ldap server '{id}' settings.", id);

        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        // The store result goes straight into Unprotect, which returns the options together with
        // whether their protection has expired.
        var (unprotected, expired) = _protector.Unprotect(await _ldapStore.FindByIdAsync(id));

        // Each read that finds the entry expired queues a job, so repeated reads before the job
        // runs queue several jobs.
        if (expired && _encryptionOptions.RefreshOnExpiration)
        {
            var jobId = await _jobService.EnqueueAsync<EncryptExpiredLdapCredentials>(job => job.ExecuteAsync(null, new[] { unprotected.Id }));

            _logger.LogDebug("Job '{jobId}' queued to update encryption of ldap server '{id}'.", jobId, id);
        }

        // The decrypted options are returned even when a refresh job has been queued.
        return unprotected;
    }

    /// <inheritdoc />
    public async Task<Result> CreateLdapServerSettingAsync(LdapServerOptions settings)
    {
        // settings?.Id lets the trace run before the null check below without throwing.
        _logger.LogTrace("Creating ldap server '{id}' settings.", settings?.Id);

        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Only the output of Protect is passed to the store, so the plain settings are not what
        // gets persisted.
        var result = await _ldapStore.CreateAsync(_protector.Protect(settings));

        settings = _protector.Unprotect(settings).Options;

        return result;

    }

    /// <inheritdoc />
    public async Task<Result> UpdateLdapServerSettingAsync(LdapServerOptions settings)
    {

        _logger.LogTrace("Updating ldap server '{id}' settings.", settings?.Id);

        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        // Same protection step as creation, so entries written by updates are stored in protected
        // form too.
        var result = await _ldapStore.UpdateAsync(_protector.Protect(settings));

        settings = _protector.Unprotect(settings).Options;

        return result;
    }

    /// <inheritdoc />
    public Task<Result> DeleteLdapServerSettingAsync(string id)
    {
        _logger.LogTrace("Deleting ldap server '{id}' settings.", id);

        // An empty id throws ArgumentNullException rather than returning a failed Result.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        return _ldapStore.DeleteAsync(id);
    }

    /// <inheritdoc />
    public Task<AuthenticationMode> GetAuthenticationModeAsync()
    {
        _logger.LogTrace("Getting authentication mode.");

        return _settingsStore.GetAuthenticationModeAsync();
    }

    /// <inheritdoc />
    public Task<Result> SaveAuthenticationModeAsync(AuthenticationMode mode)
    {
        _logger.LogTrace("Setting authentication mode to '{mode}'.", mode);

        return _settingsStore.SaveAuthenticationModeAsync(mode);
    }

    /// <inheritdoc />
    public Task<bool> GetDisplayErrorsAsync()
    {
        _logger.LogTrace("Getting ldap display errors.");

        return _settingsStore.GetDisplayErrorsAsync();
    }

    /// <inheritdoc />
    public Task<Result> SaveDisplayErrorsAsync(bool displayErrors)
    {
        _logger.LogTrace("Setting ldap display errors to '{displayErrors}'.", displayErrors);

        return _settingsStore.SaveDisplayErrorsAsync(displayErrors);
    }

    /// <inheritdoc />
    public Task<string?> GetDefaultAccessAsync()
    {
        _logger.LogTrace("Getting ldap display errors.");

        return _settingsStore.GetDefaultAccessAsync();
    }

    /// <inheritdoc />
    public Task<Result> SaveDefaultAccessAsync(string defaultAccess)
    {
        _logger.LogTrace("Setting ldap display errors to '{defaultAccess}'.", defaultAccess);

        return _settingsStore.SaveDefaultAccessAsync(defaultAccess);
    }

    /// <inheritdoc />
    public Task<string?> GetSamlDefaultAccessAsync()
    {
        _logger.LogTrace("Getting SAML default access.");

        return _settingsStore.GetSamlDefaultAccessAsync();
    }

    /// <inheritdoc />
    public Task<Result> SaveSamlDefaultAccessAsync(string defaultAccess)
    {
        _logger.LogTrace("Setting SAML default access to '{defaultAccess}'.", defaultAccess);

        return _settingsStore.SaveSamlDefaultAccessAsync(defaultAccess);
    }

}
