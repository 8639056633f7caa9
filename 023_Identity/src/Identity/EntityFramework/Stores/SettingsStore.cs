/*
 * Keeps global settings as name/value rows in the `Settings` set of `LdapContext`, each found by
 * `SettingType.Global` plus a fixed name. Each save method looks up its row, updates it in place
 * or adds a new one, then calls `AutoSaveChangesAsync`. A failure in that save is logged and
 * returned as a failed `Result` rather than thrown. License key, authentication mode and
 * display-errors values are turned into rows by AutoMapper, while the two default-access values
 * are written directly. Reads either query the row themselves or delegate to extension methods on
 * the context, and every method first checks cancellation and disposal.
 */
using AutoMapper;
using Core;
using Core.EntityFramework.Stores;
using MideNo.Identity.EntityFramework.Entities;
using Identity.EntityFramework.Extensions;
using Identity.Configuration;
using Identity.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Identity.EntityFramework.Stores;

public class SettingsStore : BaseEntityStore<LdapContext>, ISettingsStore
{
    /// <summary>
    /// Row names used in the lookups. Each is paired with `SettingType.Global`, so a row with the
    /// same name but another type is not matched.
    /// </summary>
    internal const string LicenseKeySetting = "LicenseKey";
    internal const string AuthenticationMode = "AuthenticationMode";
    internal const string DisplayLdapErrors = "DisplayLdapErrors";
    internal const string DefaultAccess = "DefaultAccess";
    internal const string SamlDefaultAccess = "SamlDefaultAccess";

    public SettingsStore(LdapContext context, IMapper mapper, ILoggerFactory? loggerFactory) 
        : base(context, mapper, loggerFactory?.CreateLogger<SettingsStore>())
    {

    }

    public async Task<Result> SaveLicenseKeyAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(licenseKey))
        {
            // An empty key also throws `ArgumentNullException`, before any query, instead of
            // returning a failed `Result`.
            throw new ArgumentNullException(nameof(licenseKey));
        }

        var existing = await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == LicenseKeySetting, cancellationToken);

        if (existing != null)
        {
            // Which fields of the row change is decided by the mapping configuration.
            Mapper.Map(licenseKey, existing);
        }
        else
        {
            // The new row's `Name` and `Type` come from the mapping. They must equal
            // `LicenseKeySetting` and `Global` for the lookup above to find this row on the next
            // save, otherwise another row is added.
            await Context.Settings.AddAsync(Mapper.Map<Setting>(licenseKey), cancellationToken);
        }

        // Only the save is guarded; errors from the lookup or `AddAsync` still propagate.
        // Cancellation during the save is caught here too and comes back as a failed `Result`.
        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update license key.");
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    public async Task<string?> GetLicenseKeyAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Null when no license key row exists.
        return (await Context.Settings.FirstOrDefaultAsync(x => 
            x.Type == SettingType.Global && x.Name == LicenseKeySetting, cancellationToken))?.Value;
    }

    public async Task<Result> SaveAuthenticationModeAsync(AuthenticationMode mode, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var existing = await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == AuthenticationMode, cancellationToken);

        if (existing != null)
        {
            // As with the license key, the mapping must give the row the `AuthenticationMode` name
            // and `Global` type, or later saves will not find it.
            Mapper.Map(mode, existing);
        }
        else
        {
            await Context.Settings.AddAsync(Mapper.Map<Setting>(mode), cancellationToken);
        }

        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update authentication mode.");
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    public Task<AuthenticationMode> GetAuthenticationModeAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Delegates to a context extension method. The value returned when no row exists is
        // decided there, not in this class.
        return Context.GetAuthenticationModeAsync(cancellationToken);
    }

    public async Task<Result> SaveDisplayErrorsAsync(bool displayErrors, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var existing = await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == DisplayLdapErrors, cancellationToken);

        if (existing != null)
        {
            // The bool is turned into the row's value by the mapping configuration.
            Mapper.Map(displayErrors, existing);
        }
        else
        {
            await Context.Settings.AddAsync(Mapper.Map<Setting>(displayErrors), cancellationToken);
        }

        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update display LDAP errors setting.");
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    public Task<bool> GetDisplayErrorsAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Reads through a context extension rather than the lookup used by the save method.
        return Context.GetDisplayLdapErrorsAsync(cancellationToken);
    }

    public async Task<Result> SaveDefaultAccessAsync(string defaultAccess, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var existing = await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == DefaultAccess, cancellationToken);

        if (existing != null)
        {
            // Written directly without the mapper, and any string, including null or empty, is
            // stored unchanged.
            existing.Value = defaultAccess;
        }
        else
        {
            // The row is built here with the same name and type as the lookup, so the next save
            // updates this row instead of adding a second one.
            existing = new Setting
            {
                Name = DefaultAccess,
                Value = defaultAccess,
                Type = SettingType.Global
            };

            await Context.Settings.AddAsync(existing, cancellationToken);
        }

        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update default access for LDAP users.");
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    public Task<string?> GetDefaultAccessAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Delegates to a context extension, which decides the result when no row exists.
        return Context.GetDefaultAccessAsync(cancellationToken);
    }

    public async Task<Result> SaveSamlDefaultAccessAsync(string defaultAccess, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var existing = await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == SamlDefaultAccess, cancellationToken);

        if (existing != null)
        {
            // Same direct overwrite as the LDAP default access, under the SAML row name.
            existing.Value = defaultAccess;
        }
        else
        {
            existing = new Setting
            {
                Name = SamlDefaultAccess,
                Value = defaultAccess,
                Type = SettingType.Global
            };
            await Context.Settings.AddAsync(existing, cancellationToken);
        }

        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update default access for SAML users.");
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    public async Task<string?> GetSamlDefaultAccessAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Queries the row directly, unlike `GetDefaultAccessAsync`, and returns null when no row
        // exists.
        return (await Context.Settings.FirstOrDefaultAsync(x =>
            x.Type == SettingType.Global && x.Name == SamlDefaultAccess, cancellationToken))?.Value;
    }
}
