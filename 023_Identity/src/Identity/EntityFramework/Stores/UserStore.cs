/*
 * Extends the ASP.NET Core Identity Entity Framework user store with reads and writes of per-user
 * preferences, and loads users together with their related collections. Preferences are mapped by
 * AutoMapper between Preference models and UserPreference rows, which are identified by user id
 * plus key. The save methods stage adds, updates and removals on the shared IdentityContext, then
 * commit through the base store's SaveChanges. If anything throws, they check whether the user
 * exists: a missing user raises NotFoundException, and any other error becomes a failed Result.
 */
using System.Linq.Expressions;
using AutoMapper;
using Core;
using Core.Exceptions;
using Identity.EntityFramework.Entities;
using Identity.Models;
using Identity.Stores;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Identity.EntityFramework.Stores;

public class UserStore : UserStore<User, Role, IdentityContext>, Identity.Stores.IUserStore<User>
{
    private readonly IMapper _mapper;

    public UserStore(IMapper mapper, IdentityContext context, IdentityErrorDescriber? describer = null)
        : base(context, describer)
    {
        // The mapper is checked here, so a missing one fails at construction rather than on the
        // first preference call.
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public async Task<IList<User>> GetAllUsersAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Only claims are loaded with each user here; roles and logins stay unloaded, unlike in
        // the find overrides below.
        return await Users.Include(x => x.Claims).ToListAsync(cancellationToken);
    }

    public async Task<IList<Preference>> GetUserPreferencesAsync(string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(userId))
            throw new ArgumentNullException(nameof(userId));

        var entities = await Context.UserPreferences.Where(x => x.UserId == userId).ToListAsync(cancellationToken);

        // An unknown user id gives an empty list, not an error.
        return _mapper.Map<IList<Preference>>(entities);
    }

    public async Task<Result> SaveUserPreferencesAsync(string userId, IList<Preference> preferences,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(userId))
            throw new ArgumentNullException(nameof(userId));
        if (preferences == null)
            throw new ArgumentNullException(nameof(preferences));

        try
        {
            // AfterMap stamps every mapped row with userId, so the rows always belong to the user
            // passed in, whatever the models held.
            var mapped = _mapper.Map<IList<Preference>, List<UserPreference>>(preferences,
                opts => { opts.AfterMap((src, dst) => { dst.ForEach(p => { p.UserId = userId; }); }); });
            var existing = await Context.UserPreferences.Where(x => x.UserId == userId).ToListAsync(cancellationToken);
            // This query is deferred until RemoveRange enumerates it. It selects stored rows whose
            // key is absent from the new list. Example: stored keys A and B, incoming B and C: B
            // is updated, C is added and A is removed.
            var toRemove = existing.Where(x => mapped.All(p => p.Key != x.Key));
            foreach (var mappedEntity in mapped)
            {
                // Rows are matched by key alone. If the incoming list repeats a key that already
                // exists, the later value overwrites the earlier one.
                var entity = existing.FirstOrDefault(x => x.Key == mappedEntity.Key);
                if (entity == null)
                    await Context.UserPreferences.AddAsync(mappedEntity, cancellationToken);
                else
                    entity.Value = mappedEntity.Value;
            }

            Context.UserPreferences.RemoveRange(toRemove);
            await SaveChanges(cancellationToken);
            return Result.Success;
        }
        catch (Exception ex)
        {
            // The user's existence is checked only after a failure, so the success path needs no
            // extra query. A missing user surfaces as NotFoundException, while any other error is
            // returned as a failure.
            if (!await Users.AnyAsync(x => x.Id == userId, cancellationToken))
                throw new NotFoundException($"User '{userId}' was not found.");
            return Result.Failure(ex);
        }
    }

    public async Task<Result> SaveUserPreferenceAsync(string userId, Preference preference,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(userId)) throw new ArgumentNullException(nameof(userId));
        if (preference == null) throw new ArgumentNullException(nameof(preference));

        try
        {
            // This is a single upsert: unlike the list save, it never removes other keys.
            var mapped = _mapper.Map<Preference, UserPreference>(preference,
                opts => { opts.AfterMap((src, dst) => { dst.UserId = userId; }); });

            // The lookup uses the model's key directly, and the mapped row is used only for its
            // value or for insertion.
            var entity = await Context.UserPreferences.FirstOrDefaultAsync(
                x => x.UserId == userId && x.Key == preference.Key, cancellationToken);

            if (entity == null)
                await Context.UserPreferences.AddAsync(mapped, cancellationToken);
            else
                entity.Value = mapped.Value;

            await SaveChanges(cancellationToken);
            return Result.Success;
        }
        catch (Exception ex)
        {
            if (!await Users.AnyAsync(x => x.Id == userId, cancellationToken))
                throw new NotFoundException($"User '{userId}' was not found.");
            return Result.Failure(ex);
        }
    }

    public async Task<Preference?> GetUserPreferenceAsync(string userId, string preference,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(userId))
            throw new ArgumentNullException(nameof(userId));
        if (string.IsNullOrEmpty(preference))
            throw new ArgumentNullException(nameof(preference));

        var entity = await Context.UserPreferences.FirstOrDefaultAsync(
            x => x.UserId == userId && x.Key == preference, cancellationToken);

        // When no row matches, entity is null, and that null is what gets passed to the mapper.
        return _mapper.Map<Preference?>(entity);
    }

    public override Task<User?> FindByIdAsync(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var convertedId = ConvertIdFromString(userId);

        // The override eager-loads roles, logins and claims, so callers of FindById see those
        // collections filled without further loading.
        return Users
            .Include(x => x.Roles)
            .Include(x => x.Logins)
            .Include(x => x.Claims)
            .FirstOrDefaultAsync(x => x.Id == convertedId, cancellationToken);
    }

    public override Task<User?> FindByNameAsync(string normalizedUserName,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // The match is against the normalized name, so callers must pass a name that is already
        // normalized.
        return Users
            .Include(x => x.Roles)
            .Include(x => x.Logins)
            .Include(x => x.Claims)
            .FirstOrDefaultAsync(x => x.NormalizedUserName == normalizedUserName, cancellationToken);
    }
}
