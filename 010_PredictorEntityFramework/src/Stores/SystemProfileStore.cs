/*
 * Reads and writes system profiles for the systems eligible for capacity plans, using AutoMapper
 * to convert between EF Core entities and model types. Most reads left-join the filtered
 * ProfileSystems query onto SystemProfiles, so an eligible system with no stored profile still
 * shows up as a profile with Id 0. Single-system reads then fill in the CPU, instance, controller
 * and disk definition navigations through the private Apply helpers before mapping, and a
 * user-defined definition is chosen over another one with the same key. Writes and deletes change
 * tracked entities, stamp LastModified on the owning profile and save once. Not-found cases and
 * caught save errors come back as Result failures, while the checks for cancellation, disposal and
 * arguments at entry throw instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Core;
using Core.Exceptions;
using Core.EntityFramework.Stores;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Stores;
using Predictor.Models.Profile;
using SystemProfile = Predictor.Models.Profile.SystemProfile;

namespace Predictor.EntityFramework.Stores;

/// <summary>
/// Store built on BaseEntityStore, which supplies Context, Mapper, Logger, ThrowIfDisposed and
/// AutoSaveChangesAsync. The logger is created for this type, and a null loggerFactory passes a
/// null logger to the base.
/// </summary>
public class SystemProfileStore(PredictorContext context, IMapper mapper, ILoggerFactory loggerFactory) : BaseEntityStore<PredictorContext>(context, mapper, loggerFactory?.CreateLogger<SystemProfileStore>()), ISystemProfileStore
{
    /// <summary>
    /// Systems that take part in profiles. CapacityPlansSupported must be true, and then the system
    /// must be an Instance on any platform, a Physical system on one of the listed platforms, or a
    /// Virtual system whose platform is "aix". For example, a Physical "aix" system qualifies, but
    /// a Virtual "linux" one does not. Every read below starts from this query, so a system outside
    /// it is reported as not found.
    /// </summary>
    protected IQueryable<Shared.EntityFramework.Entities.System> ProfileSystems => Context.Systems
        .Where(x => x.CapacityPlansSupported &&
                    (x.Type == Shared.Models.SystemType.Instance ||
                     (x.Type == Shared.Models.SystemType.Physical && new[] { "windows", "linux", "aix", "solaris", "vmware", "vmware_host" }.Any(p => p == x.Platform)) ||
                     (x.Type == Shared.Models.SystemType.Virtual && x.Platform == "aix")));

    /// <summary>
    /// Returns one model per eligible system and stored profile pair. The optional query is written
    /// against the model type, and AutoMapper translates it to the entity type before it is
    /// applied.
    /// </summary>
    public async Task<IList<SystemProfile>> FindAsync(Expression<Func<IQueryable<SystemProfile>, IQueryable<SystemProfile>>>? query = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer join. A system
        // without a profile yields one row with Id 0 and null LastModified, and a system with
        // several profile rows yields one row for each. Only Id, LastModified, System and SystemId
        // are projected, so child profiles are not loaded by this method.
        var profiles = ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles }).SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new EntityFramework.Entities.Profile.SystemProfile
        {
            Id = profile == null ? 0 : profile.Id,
            LastModified = profile == null ? null : profile.LastModified,
            System = h.s,
            SystemId = h.s.Id
        });

        // The mapped expression is compiled and invoked on the entity IQueryable, so its operators
        // become part of the same database query before ToListAsync runs it.
        var entities = await (query != null
            ? Mapper.Map<Expression<Func<IQueryable<EntityFramework.Entities.Profile.SystemProfile>, IQueryable<EntityFramework.Entities.Profile.SystemProfile>>>>(query).Compile().Invoke(profiles)
            : profiles).ToListAsync(cancellationToken);

        // Converts the projected entities to models after the query has finished.
        return Mapper.Map<List<SystemProfile>>(entities);
    }

    /// <summary>
    /// Unfiltered FindAsync, so it returns every eligible system, including those with no stored
    /// profile.
    /// </summary>
    public Task<IList<SystemProfile>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        return FindAsync(cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Deletes a stored profile identified by the model's Id. The model's SystemId is not used in
    /// the lookup.
    /// </summary>
    public async Task<Result> DeleteAsync(SystemProfile model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (model == null) throw new ArgumentNullException(nameof(model));

        // The mapping is done only to read the entity Id. The lookup below then loads the stored
        // row itself, so the row that gets removed is the one the context tracks, not the mapped
        // copy.
        var mappedEntity = Mapper.Map<EntityFramework.Entities.Profile.SystemProfile>(model);
        var p = await Context.SystemProfiles
            .FirstOrDefaultAsync(x => x.Id == mappedEntity.Id, cancellationToken: cancellationToken);
        
        // If no row has this Id, nothing is removed and the caller gets a NotFoundException
        // wrapped in a failed Result.
        if (p == null)
        {
            Logger.LogDebug("Entity not found for deletion.");
            return Result.Failure(new NotFoundException("Entity not found."));
        }

        return await DeleteEntityAsync(p, cancellationToken);
    }

    /// <summary>
    /// Counts rows from the same left join as FindAsync, so each eligible system counts at least
    /// once, even without a stored profile.
    /// </summary>
    public async Task<long> CountAsync(Expression<Func<SystemProfile, bool>>? filter = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Both branches build the same projection. The second one also applies the model-level
        // filter after AutoMapper has translated it to an entity predicate.
        return filter == null ?
            await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles }).SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new EntityFramework.Entities.Profile.SystemProfile
            {
                Id = profile == null ? 0 : profile.Id,
                LastModified = profile == null ? null : profile.LastModified,
                System = h.s,
                SystemId = h.s.Id
            }).CountAsync(cancellationToken) :
            await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles }).SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new EntityFramework.Entities.Profile.SystemProfile
            {
                Id = profile == null ? 0 : profile.Id,
                LastModified = profile == null ? null : profile.LastModified,
                System = h.s,
                SystemId = h.s.Id
            }).CountAsync(Mapper.Map<Expression<Func<EntityFramework.Entities.Profile.SystemProfile, bool>>>(filter), cancellationToken);
    }

    /// <summary>
    /// Loads the complete profile of one system, including CPU, instance, controller and disk child
    /// profiles, each with its definition attached. It returns null when the id is not among
    /// ProfileSystems.
    /// </summary>
    public async Task<SystemProfile?> FindBySystemIdAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Same left join as FindAsync, but the child profile navigations are also projected. Each
        // one is null when the system has no stored profile row.
        var profile = await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new EntityFramework.Entities.Profile.SystemProfile
            {
                Id = profile == null ? 0 : profile.Id,
                LastModified = profile == null ? null : profile.LastModified,
                System = h.s,
                SystemId = h.s.Id,
                CpuProfile = profile == null ? null : profile.CpuProfile,
                InstanceProfile = profile == null ? null : profile.InstanceProfile,
                ControllerProfiles = profile == null ? null : profile.ControllerProfiles,
                DiskProfiles = profile == null ? null : profile.DiskProfiles
            }).FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken);

        // Check if this is a system instance that needs its InstanceDefinition loaded
        // This is necessary to get the Platform property from the InstanceDefinition for SystemInstanceProfile
        if (profile?.System?.Type == Shared.Models.SystemType.Instance)
        {
            // Instance systems get their instance and disk definitions. Every other system,
            // including one where profile is null, goes to the else branch, and the Apply helpers
            // do nothing when given null.
            await ApplyInstanceDefinition(profile.InstanceProfile, cancellationToken);

            // Load disk definitions to get Type and Platform properties for DiscoveredType translation
            await ApplyDiskDefinitions(profile.DiskProfiles, cancellationToken);
        }
        else
        {
            // Load CPU definition to get the CouldBeLogical property
            await ApplyCpuDefinition(profile?.CpuProfile, cancellationToken);

            // Load controller definitions to get Type and Platform properties for DiscoveredType translation
            await ApplyControllerDefinitions(profile?.ControllerProfiles, cancellationToken);

            // Load disk definitions to get Type and Platform properties for DiscoveredType translation
            await ApplyDiskDefinitions(profile?.DiskProfiles, cancellationToken);
        }

        // After mapping, an empty controller collection is set to null on a physical profile and
        // an empty disk collection is set to null on any profile. Callers therefore see null
        // rather than an empty list.
        return Mapper.Map<EntityFramework.Entities.Profile.SystemProfile, SystemProfile>(profile, opts => opts.AfterMap((src, dst) =>
        {
            if (src != null)
            {
                // Only PhysicalSystemProfile has Controllers here. For other model types this
                // check changes nothing.
                if (!src.ControllerProfiles.Any() && dst is PhysicalSystemProfile physical)
                {
                    physical.Controllers = null;
                }
                if (!src.DiskProfiles.Any())
                {
                    dst.Disks = null;
                }
            }
        }));
    }

    /// <summary>
    /// Attaches the CPU definition the profile references, keyed by CpuDefinitionId. Null profiles
    /// and profiles without an id are left as they are.
    /// </summary>
    private async Task ApplyCpuDefinition(SystemCpuProfile? profile, CancellationToken cancellationToken)
    {
        if (profile?.CpuDefinitionId != null)
        {
            var cpus = await Context.AllCpuDefinitions
                .Include(x => x.Key)
                .Where(x => x.KeyId == profile.CpuDefinitionId!.Value)
                .ToListAsync(cancellationToken);
            // Several definitions can share a KeyId. A user-defined one wins, and otherwise
            // whichever row comes first is used; the query has no OrderBy, so that order is not
            // fixed. For example, a built-in and a user-defined row both with KeyId 5 resolve to
            // the user-defined row.
            var cpuDefinition = cpus.FirstOrDefault(x => x.IsUserDefined) ?? cpus.FirstOrDefault();
            if (cpuDefinition == null)
            {
                Logger.LogWarning($"System cpu profile '{profile.Id}' references missing cpu definition '{profile.CpuDefinitionId}'.");
            }
            else
            {
                profile.CpuDefinition = cpuDefinition;
            }
        }
    }

    /// <summary>
    /// Same lookup as ApplyCpuDefinition, but it sets InstanceDefinition from
    /// AllInstanceDefinitions using InstanceDefinitionId.
    /// </summary>
    private async Task ApplyInstanceDefinition(SystemInstanceProfile? profile, CancellationToken cancellationToken)
    {
        if (profile?.InstanceDefinitionId != null)
        {
            var instances = await Context.AllInstanceDefinitions
                .Include(x => x.Key)
                .Where(x => x.KeyId == profile.InstanceDefinitionId!.Value)
                .ToListAsync(cancellationToken);
            // The user-defined definition comes first, and otherwise the first row returned. When
            // nothing matches, a warning is logged and the navigation stays unset.
            var instanceDefinition = instances.FirstOrDefault(x => x.IsUserDefined) ?? instances.FirstOrDefault();
            if (instanceDefinition == null)
            {
                Logger.LogWarning($"System instance profile '{profile.Id}' references missing instance definition '{profile.InstanceDefinitionId}'.");
            }
            else
            {
                profile.InstanceDefinition = instanceDefinition;
            }
        }
    }

    /// <summary>
    /// Resolves the definitions of many controller profiles with a single query rather than one
    /// query per profile.
    /// </summary>
    private async Task ApplyControllerDefinitions(ICollection<SystemControllerProfile>? profiles, CancellationToken cancellationToken)
    {
        // Collects the definition ids that are set and skips nulls. A null profiles collection
        // gives null, and the guard below then skips all database work.
        var controllerKeys = profiles?
            .Select(x => x.ControllerDefinitionId)
            .Where(x => x.HasValue)
            .Select(x => x!.Value)
            .ToList();

        if (controllerKeys != null && controllerKeys.Any())
        {
            // A single query fetches every definition whose KeyId appears in the list. The results
            // are grouped by KeyId, so each dictionary entry holds every variant of one key.
            var controllers = (await Context.AllControllerDefinitions
                .Include(x => x.Key)
                .Where(x => controllerKeys.Contains(x.KeyId))
                .ToListAsync(cancellationToken))
                .GroupBy(x => x.KeyId)
                .ToDictionary(x => x.Key);

            // Only profiles that have a definition id are visited. The null-forgiving operator
            // holds because controllerKeys is non-null only when profiles was non-null.
            foreach (var controllerProfile in profiles!.Where(x => x.ControllerDefinitionId.HasValue))
            {
                // GetValueOrDefault returns null for an id that has no stored definition.
                var controllerGroup = controllers.GetValueOrDefault(controllerProfile.ControllerDefinitionId!.Value);
                if (controllerGroup == null)
                {
                    Logger.LogWarning($"System controller profile '{controllerProfile.Id}' references missing controller definition '{controllerProfile.ControllerDefinitionId}'.");
                    continue;
                }

                // Same rule as for CPUs: a user-defined variant is taken first, and otherwise the
                // first row in the group.
                controllerProfile.ControllerDefinition = controllerGroup.FirstOrDefault(x => x.IsUserDefined) ?? controllerGroup.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Works like ApplyControllerDefinitions, but for disk profiles: one batched query, grouped by
    /// KeyId, with the user-defined variant preferred.
    /// </summary>
    private async Task ApplyDiskDefinitions(ICollection<SystemDiskProfile>? profiles, CancellationToken cancellationToken)
    {
        var diskKeys = profiles?
            .Select(x => x.DiskDefinitionId)
            .Where(x => x.HasValue)
            .Select(x => x!.Value)
            .ToList();

        if (diskKeys != null && diskKeys.Any())
        {
            var disks = (await Context.AllDiskDefinitions
                .Include(x => x.Key)
                .Where(x => diskKeys.Contains(x.KeyId))
                .ToListAsync(cancellationToken))
                .GroupBy(x => x.KeyId)
                .ToDictionary(x => x.Key);

            foreach (var diskProfile in profiles!.Where(x => x.DiskDefinitionId.HasValue))
            {
                var diskGroup = disks.GetValueOrDefault(diskProfile.DiskDefinitionId!.Value);
                if (diskGroup == null)
                {
                    Logger.LogWarning($"System disk profile '{diskProfile.Id}' references missing disk definition '{diskProfile.DiskDefinitionId}'.");
                    continue;
                }

                diskProfile.DiskDefinition = diskGroup.FirstOrDefault(x => x.IsUserDefined) ?? diskGroup.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Returns only the CPU child profile of a system, with its definition attached. The result is
    /// null when the system is not eligible, has no stored profile or has no CPU profile.
    /// </summary>
    public async Task<CpuProfile?> FindCpuProfileBySystemIdAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Only SystemId and the CPU navigation are projected, which keeps the query narrow. The
        // trailing ?.Cpu turns a missing system into null.
        var profile = (await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Cpu = profile == null ? null : profile.CpuProfile
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken))
            ?.Cpu;

        // Load CPU definition to get the CouldBeLogical property
        await ApplyCpuDefinition(profile, cancellationToken);

        return Mapper.Map<CpuProfile>(profile);
    }

    /// <summary>
    /// Instance counterpart of FindCpuProfileBySystemIdAsync. It projects only the instance
    /// navigation and attaches its definition.
    /// </summary>
    public async Task<InstanceProfile?> FindInstanceProfileBySystemIdAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        var profile = (await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Instance = profile == null ? null : profile.InstanceProfile
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken))
            ?.Instance;

        // Load Instance definition to get the Platform property
        await ApplyInstanceDefinition(profile, cancellationToken);

        return Mapper.Map<InstanceProfile>(profile);
    }

    /// <summary>
    /// Returns the controller profiles of one system, with definitions attached. A missing system,
    /// missing profile or empty collection all reach the mapper as null.
    /// </summary>
    public async Task<IList<ControllerProfile>> FindControllerProfilesBySystemIdAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        var profile = await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Controllers = profile == null ? null : profile.ControllerProfiles
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken);
        
        // Only keep controllers if we actually have data (not an empty collection from the left join)
        var controllers = profile != null && profile.Controllers.Any() ? profile.Controllers : null;

        // Load controller definitions for DiscoveredType translation
        await ApplyControllerDefinitions(controllers, cancellationToken);

        // Converts the controllers collection, which may be null, to the model list type.
        return Mapper.Map<IList<ControllerProfile>>(controllers);
    }

    /// <summary>
    /// Disk counterpart of FindControllerProfilesBySystemIdAsync. A missing system, missing profile
    /// or empty disk collection all reach the mapper as null.
    /// </summary>
    public async Task<IList<DiskProfile>> FindDiskProfilesBySystemIdAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        var profile = await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Disks = profile == null ? null : profile.DiskProfiles
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken);
        
        // Only keep disks if we actually have data (not an empty collection from the left join)
        var disks = profile != null && profile.Disks.Any() ? profile.Disks : null;

        // Load disk definitions for DiscoveredType translation
        await ApplyDiskDefinitions(disks, cancellationToken);

        // Converts the disks collection, which may be null, to the model list type.
        return Mapper.Map<IList<DiskProfile>>(disks);
    }

    /// <summary>
    /// Deletes a system's profile by SystemId, searching all of SystemProfiles rather than only
    /// ProfileSystems. The two not-found outcomes are kept apart: the system does not exist, or the
    /// system exists but has no profile.
    /// </summary>
    public async Task<Result> DeleteAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // If several profiles share this SystemId, only the first one found is deleted.
        var entity = await Context.SystemProfiles
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
        if (entity != null)
        {
            return await DeleteEntityAsync(entity, cancellationToken);
        }

        // Check if the system exists but has no profile
        var systemExists = await Context.Systems
            .AnyAsync(x => x.Id == systemId, cancellationToken: cancellationToken);
        
        // Context.Systems is checked here, not ProfileSystems, so an ineligible system that exists
        // gets the profile-not-found message.
        if (!systemExists)
        {
            Logger.LogDebug($"System '{systemId}' not found for profile deletion.");
            return Result.Failure(new NotFoundException($"System '{systemId}' was not found."));
        }

        Logger.LogDebug($"System Profile for system '{systemId}' not found for deletion.");
        return Result.Failure(new NotFoundException($"System Profile for system '{systemId}' was not found."));
    }

    /// <summary>
    /// Removes only the CPU child profile of a system and stamps the parent's LastModified. The
    /// system-level and profile-level rows are kept.
    /// </summary>
    public async Task<Result> DeleteCpuProfileAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // The left join reveals three states. A null result means the system is not among
        // ProfileSystems. A result with a null Cpu means the system has no profile or no CPU
        // profile. A non-null Cpu means there is something to delete.
        var result = await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Cpu = profile == null ? null : profile.CpuProfile
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken);
        if (result?.Cpu != null)
        {
            // The Cpu entity came from a tracking query, so Remove marks that exact instance as
            // Deleted.
            Context.Set<SystemCpuProfile>().Remove(result.Cpu);
            var profile = await Context.SystemProfiles
                .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
            // A CPU profile exists only under a stored profile, so this lookup finds its parent
            // and the null-forgiving operator holds.
            profile!.LastModified = DateTimeOffset.UtcNow;
            try
            {
                await AutoSaveChangesAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Unable to delete Cpu Profile for system '{systemId}'.");
                return Result.Failure(ex);
            }
            return Result.Success;
        }

        // A null result means the id is absent from ProfileSystems. This covers both unknown
        // systems and systems that exist but are not eligible.
        if (result == null)
        {
            Logger.LogDebug($"System '{systemId}' not found for cpu profile deletion.");
            return Result.Failure(new NotFoundException($"System '{systemId}' was not found."));
        }

        Logger.LogDebug($"Cpu Profile for system '{systemId}' was not found for deletion.");
        return Result.Failure(new NotFoundException($"Cpu Profile for system '{systemId}' was not found."));
    }

    /// <summary>
    /// Works like DeleteCpuProfileAsync, but removes the instance child profile, with the same
    /// three outcomes: deleted, system not found, or instance profile not found.
    /// </summary>
    public async Task<Result> DeleteInstanceProfileAsync(string systemId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        var result = await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Instance = profile == null ? null : profile.InstanceProfile
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken);
        if (result?.Instance != null)
        {
            Context.Set<SystemInstanceProfile>().Remove(result.Instance);
            var profile = await Context.SystemProfiles
                .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
            profile!.LastModified = DateTimeOffset.UtcNow;
            try
            {
                await AutoSaveChangesAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Unable to delete Instance Profile for system '{systemId}'.");
                return Result.Failure(ex);
            }
            return Result.Success;
        }

        if (result == null)
        {
            Logger.LogDebug($"System '{systemId}' not found for instance profile deletion.");
            return Result.Failure(new NotFoundException($"System '{systemId}' was not found."));
        }

        Logger.LogDebug($"Instance Profile for system '{systemId}' was not found for deletion.");
        return Result.Failure(new NotFoundException($"Instance Profile for system '{systemId}' was not found."));
    }

    /// <summary>
    /// Removes one named controller profile from a system and stamps the parent's LastModified.
    /// Unlike DeleteCpuProfileAsync, every database call here is inside the try, so lookup errors
    /// also come back as a failed Result.
    /// </summary>
    public async Task<Result> DeleteControllerProfileAsync(string systemId, string name, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        try
        {
            // The match uses both the owning profile's SystemId and the controller Name. When a
            // system has several controllers with the same name, only the first one found is
            // removed.
            var entity = await Context.Set<SystemControllerProfile>()
                .FirstOrDefaultAsync(x => x.SystemProfile!.SystemId == systemId && x.Name == name, cancellationToken: cancellationToken);
            if (entity != null)
            {
                Context.Set<SystemControllerProfile>().Remove(entity);
                // The parent must exist, because the controller was reached through it. The
                // LastModified change and the removal are saved together in the single save below.
                var profile = await Context.SystemProfiles
                    .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
                profile!.LastModified = DateTimeOffset.UtcNow;
                await AutoSaveChangesAsync(cancellationToken);
                return Result.Success;
            }

            // Check if the system exists and has a profile
            var systemProfile = await Context.SystemProfiles
                .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
            
            // This check searches all of Context.Systems, not ProfileSystems. It separates an
            // unknown system from one that has no stored profile, and otherwise reports the named
            // controller as missing.
            if (systemProfile == null)
            {
                var systemExists = await Context.Systems
                    .AnyAsync(x => x.Id == systemId, cancellationToken: cancellationToken);
                
                if (!systemExists)
                {
                    Logger.LogDebug($"System '{systemId}' not found for controller profile deletion.");
                    return Result.Failure(new NotFoundException($"System '{systemId}' was not found."));
                }

                Logger.LogDebug($"System Profile for system '{systemId}' not found for controller profile deletion.");
                return Result.Failure(new NotFoundException($"System Profile for system '{systemId}' was not found."));
            }

            Logger.LogDebug($"Controller Profile '{name}' for system '{systemId}' was not found for deletion.");
            return Result.Failure(new NotFoundException($"Controller Profile '{name}' for system '{systemId}' was not found."));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Unable to delete Controller Profile '{name}' Profile for system '{systemId}'.");
            return Result.Failure(ex);
        }
    }

    /// <summary>
    /// Disk counterpart of DeleteControllerProfileAsync, with the same matching on SystemId and
    /// Name, the same single save and the same three not-found messages.
    /// </summary>
    public async Task<Result> DeleteDiskProfileAsync(string systemId, string name, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        try
        {
            var entity = await Context.Set<SystemDiskProfile>()
                .FirstOrDefaultAsync(x => x.SystemProfile!.SystemId == systemId && x.Name == name, cancellationToken: cancellationToken);
            if (entity != null)
            {
                Context.Set<SystemDiskProfile>().Remove(entity);
                var profile = await Context.SystemProfiles
                    .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
                profile!.LastModified = DateTimeOffset.UtcNow;
                await AutoSaveChangesAsync(cancellationToken);

                return Result.Success;
            }

            // Check if the system exists and has a profile
            var systemProfile = await Context.SystemProfiles
                .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken: cancellationToken);
            
            if (systemProfile == null)
            {
                var systemExists = await Context.Systems
                    .AnyAsync(x => x.Id == systemId, cancellationToken: cancellationToken);
                
                if (!systemExists)
                {
                    Logger.LogDebug($"System '{systemId}' not found for disk profile deletion.");
                    return Result.Failure(new NotFoundException($"System '{systemId}' was not found."));
                }

                Logger.LogDebug($"System Profile for system '{systemId}' not found for disk profile deletion.");
                return Result.Failure(new NotFoundException($"System Profile for system '{systemId}' was not found."));
            }

            Logger.LogDebug($"Disk Profile '{name}' for system '{systemId}' was not found for deletion.");
            return Result.Failure(new NotFoundException($"Disk Profile '{name}' for system '{systemId}' was not found."));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Unable to delete Disk Profile '{name}' Profile for system '{systemId}'.");
            return Result.Failure(ex);
        }
    }

    /// <summary>
    /// Shared by both DeleteAsync overloads. It removes the given profile entity and saves, and a
    /// save error is logged and returned as a failed Result rather than thrown.
    /// </summary>
    protected async Task<Result> DeleteEntityAsync(EntityFramework.Entities.Profile.SystemProfile entity, CancellationToken cancellationToken)
    {
        // A detached entity is attached first, so Remove marks it Deleted in this context instead
        // of working on an untracked instance.
        if (Context.Entry(entity).State == EntityState.Detached)
        {
            Context.SystemProfiles.Attach(entity);
        }
        Context.SystemProfiles.Remove(entity);
        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Unable to delete System Profile.");
            return Result.Failure(ex);
        }

        return Result.Success;
    }

    /// <summary>
    /// Upserts a system's profile from a model. The parent profile is created if it is missing, and
    /// then each supplied child is added or updated. Children that are stored but absent from the
    /// model are left in place. Every change goes through one AutoSaveChangesAsync call at the end.
    /// </summary>
    public async Task<Result> UpdateAsync(SystemProfile model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (model == null) throw new ArgumentNullException(nameof(model));

        try
        {
            // The mapped entity graph is used only as a source of values. Existing rows are loaded
            // separately below, and their properties are overwritten from this graph.
            var mapped = Mapper.Map<EntityFramework.Entities.Profile.SystemProfile>(model);

            // Check by SystemId since SystemProfile doesn't have a reliable unique constraint other than SystemId and Id
            var profile = await Context.SystemProfiles
                .FirstOrDefaultAsync(x => x.SystemId == mapped.SystemId, cancellationToken);
            // Holds 0 until a new parent is added. New children receive this value as their
            // SystemProfileId.
            var profileId = profile?.Id ?? 0;
            // A parent profile is created only for a system that appears in ProfileSystems.
            // Otherwise the NotFoundException thrown below is caught at the end and returned as a
            // failed Result.
            if (profile == null)
            {
                var systemExists = await ProfileSystems
                    .AnyAsync(x => x.Id == mapped.SystemId, cancellationToken);

                if (!systemExists)
                {
                    throw new NotFoundException($"System '{mapped.SystemId}' was not found for a system profile.");
                }
                profile = new EntityFramework.Entities.Profile.SystemProfile
                {
                    SystemId = mapped.SystemId,
                    LastModified = DateTimeOffset.UtcNow
                };
                // Adds the new parent to the change tracker. Nothing is written to the database
                // until the save at the end.
                await Context.SystemProfiles.AddAsync(profile, cancellationToken);
                // Reads the key the change tracker holds for the new entity, so that children
                // added below point at this parent before any save.
                profileId = Context.Entry(profile).Property(p => p.Id).CurrentValue;
            }
            else
            {
                profile.LastModified = DateTimeOffset.UtcNow;
            }

            // A null CpuProfile in the model leaves any stored CPU profile unchanged, and the same
            // is true for controllers, disks and the instance profile below.
            if (mapped.CpuProfile != null)
            {
                // At most one CPU profile per parent is expected. An existing one is updated in
                // place, so its key and tracking are kept.
                var cpuProfile = await Context.Set<SystemCpuProfile>()
                    .FirstOrDefaultAsync(x => x.SystemProfileId == profile.Id, cancellationToken);
                if (cpuProfile == null)
                {
                    // New CPU profile
                    mapped.CpuProfile.SystemProfileId = profileId;
                    await Context.Set<SystemCpuProfile>().AddAsync(mapped.CpuProfile, cancellationToken);
                }
                else
                {
                    // Existing CPU profile - update properties directly
                    cpuProfile.CpuDefinitionId = mapped.CpuProfile.CpuDefinitionId;
                    cpuProfile.DiscoveredType = mapped.CpuProfile.DiscoveredType;
                }
            }
            // Children are matched by Name within this parent. For example, a stored controller
            // named "c0" is updated when the model holds a controller named "c0".
            if (mapped.ControllerProfiles != null)
            {
                foreach (var controller in mapped.ControllerProfiles)
                {
                    var controllerProfile = await Context.Set<SystemControllerProfile>()
                        .FirstOrDefaultAsync(x => x.SystemProfileId == profile.Id && x.Name == controller.Name, cancellationToken);
                    if (controllerProfile == null)
                    {
                        // A controller with no stored match is added only when its Id is 0. An
                        // unmatched controller that carries a non-zero Id is neither added nor
                        // updated.
                        if (controller.Id == 0)
                        {
                            // New controller - different name, add it
                            controller.SystemProfileId = profileId;
                            await Context.Set<SystemControllerProfile>().AddAsync(controller, cancellationToken);
                        }
                    }
                    else
                    {
                        // Update existing controller properties directly
                        controllerProfile.ControllerDefinitionId = controller.ControllerDefinitionId;
                        controllerProfile.DiscoveredType = controller.DiscoveredType;
                        // Properly assign servers array to ensure EF Core tracks the change
                        controllerProfile.Servers = controller.Servers;
                    }
                }
            }
            // Same match-by-Name rule as for controllers: an existing disk is updated in place,
            // and a disk with no match is added only when its Id is 0.
            if (mapped.DiskProfiles != null)
            {
                foreach (var disk in mapped.DiskProfiles)
                {
                    var diskProfile = await Context.Set<SystemDiskProfile>()
                        .FirstOrDefaultAsync(x => x.SystemProfileId == profile.Id && x.Name == disk.Name, cancellationToken);
                    if (diskProfile == null)
                    {
                        if (disk.Id == 0)
                        {
                            // New disk - different name, add it
                            disk.SystemProfileId = profileId;
                            await Context.Set<SystemDiskProfile>().AddAsync(disk, cancellationToken);
                        }
                    }
                    else
                    {
                        // Update existing disk properties directly
                        diskProfile.DiskDefinitionId = disk.DiskDefinitionId;
                        diskProfile.DiscoveredType = disk.DiscoveredType;
                        // Properly assign servers array to ensure EF Core tracks the change
                        diskProfile.Servers = disk.Servers;
                    }
                }
            }
            // The instance profile is handled like the CPU profile: an existing row is updated in
            // place, and otherwise the mapped entity is added under profileId.
            if (mapped.InstanceProfile != null)
            {
                var instanceProfile = await Context.Set<SystemInstanceProfile>()
                    .FirstOrDefaultAsync(x => x.SystemProfileId == profile.Id, cancellationToken);
                if (instanceProfile == null)
                {
                    await Context.Set<SystemInstanceProfile>().AddAsync(mapped.InstanceProfile, cancellationToken);
                    mapped.InstanceProfile.SystemProfileId = profileId;
                    await Context.Set<SystemInstanceProfile>().AddAsync(mapped.InstanceProfile, cancellationToken);
                }
                else
                {
                    instanceProfile.InstanceDefinitionId = mapped.InstanceProfile.InstanceDefinitionId;
                    instanceProfile.DiscoveredType = mapped.InstanceProfile.DiscoveredType;
                }
            }

            // Saves the parent's LastModified stamp, any new parent and every child change
            // together. An error here is caught below and returned as a failed Result.
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, $"Unable to update System Profile.");
            return Result.Failure(ex);
        }

        return Result.Success;
    }

    /// <summary>
    /// Returns one named controller profile of a system, with its definition attached, or null when
    /// the system, the profile or the name is missing.
    /// </summary>
    public async Task<ControllerProfile?> FindControllerProfileBySystemIdAndNameAsync(string systemId, string name, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // The database query fetches the system's whole controller collection. The name filter
        // after it runs in memory on the loaded list, and when names repeat, the first match is
        // taken.
        var profile = (await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Controllers = profile == null ? null : profile.ControllerProfiles
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken))
            ?.Controllers?.FirstOrDefault(x => x.Name == name);

        // Load controller definition for DiscoveredType translation
        if (profile != null)
        {
            // A one-element collection lets the batched helper resolve the definition of this
            // single controller.
            await ApplyControllerDefinitions([profile], cancellationToken);
        }

        return Mapper.Map<ControllerProfile>(profile);
    }

    /// <summary>
    /// Disk counterpart of FindControllerProfileBySystemIdAndNameAsync: the first disk with a
    /// matching Name, with its definition attached, or null.
    /// </summary>
    public async Task<DiskProfile?> FindDiskProfileBySystemIdAndNameAsync(string systemId, string name, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // Loads the system's disk collection in one query and then picks the named disk in memory.
        var profile = (await ProfileSystems.GroupJoin(Context.SystemProfiles, s => s.Id, sp => sp.SystemId, (s, sysProfiles) => new { s, sysProfiles })
            .SelectMany(x => x.sysProfiles.DefaultIfEmpty(), (h, profile) => new
            {
                SystemId = h.s.Id,
                Disks = profile == null ? null : profile.DiskProfiles
            })
            .FirstOrDefaultAsync(x => x.SystemId == systemId, cancellationToken))
            ?.Disks?.FirstOrDefault(x => x.Name == name);

        // Load disk definition for DiscoveredType translation
        if (profile != null)
        {
            // Wraps the single disk so the batched definition loader can be reused for it.
            await ApplyDiskDefinitions([profile], cancellationToken);
        }

        return Mapper.Map<DiskProfile>(profile);
    }
}
