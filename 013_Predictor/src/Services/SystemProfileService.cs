/*
 * Reads, merges and updates hardware profiles for systems, combining sections saved in a profile
 * store with live data fetched through an analytic service. Physical systems have cpu, controller
 * and disk sections, and cloud systems have an instance section and disks. The cpu, instance and
 * controller getters reject the wrong kind of system, while the disk getters serve both kinds.
 * Getters first resolve the system, then prefer stored data and fall back to discovery, merging
 * lists by name so that stored entries win. Updates load the stored profile, refresh discovered
 * data where the request differs, apply definitions and servers, and write the whole profile back.
 * Discovery failures are thrown as exceptions, while unsupported sections in an update come back
 * as a failed Result.
 */
using AutoMapper;
using Core;
using Core.Extensions;
using Core.Exceptions;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hangfire.Monitoring.Api.Services;
using Hangfire.States;
using Predictor.Jobs;
using Predictor.Models.Events;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Stores;
using SortingExtensions = Core.Extensions.SortingExtensions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Extensions;

namespace Predictor.Services;

public class SystemProfileService : ISystemProfileService
{
    /// <summary>
    /// Resolves system records by id. The getters use it to confirm that a system exists, to learn
    /// whether it is a cloud system and to get the name passed to discovery.
    /// </summary>
    private readonly ISystemService _systemService;
    /// <summary>
    /// Source of discovered cpu, instance and IO data. Its calls return a result object, and this
    /// class turns every failed result into a thrown exception.
    /// </summary>
    private readonly IAnalyticService _analyticService;
    /// <summary>
    /// Persistence for saved profiles. Reads from it come before discovery, and the update methods
    /// hand the modified profile back to it.
    /// </summary>
    private readonly ISystemProfileStore _profileStore;
    /// <summary>
    /// Used only to enqueue the auto-assign background job; the integer it returns becomes the
    /// success value.
    /// </summary>
    private readonly IJobService _jobService;
    /// <summary>
    /// Fits the requested paging to the filtered total before the page is fetched.
    /// </summary>
    private readonly IPagingValidator _pagingValidator;
    private readonly ILogger<SystemProfileService> _logger;

    /// <summary>
    /// Default constructor
    /// </summary>
    public SystemProfileService(
        ISystemService systemService, 
        IAnalyticService analyticService, 
        ISystemProfileStore profileStore, 
        IJobService jobService, 
        IPagingValidator pagingValidator, 
        ILoggerFactory loggerFactory)
    {
        // Every dependency is required, so a null one fails construction at once rather than at
        // first use.
        _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
        _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
        _profileStore = profileStore ?? throw new ArgumentNullException(nameof(profileStore));
        _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));
        _pagingValidator = pagingValidator ?? throw new ArgumentNullException(nameof(pagingValidator));
        // The logger is built from the factory, so a null factory also throws here.
        _logger = loggerFactory?.CreateLogger<SystemProfileService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    /// <inheritdoc />
    public async Task<CpuProfile> GetCpuProfileAsync(string systemId)
    {
        _logger.LogTrace($"Getting cpu profile for '{systemId}'.");
        // Null and empty ids are both rejected with ArgumentNullException.
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // The system record decides existence, kind and the name used for discovery. An unknown id
        // throws NotFoundException before the store is consulted.
        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }
        // Cpu profiles exist only for physical systems, so cloud systems are rejected with
        // NotSupportedException.
        if (system.IsCloudSystem())
            throw new NotSupportedException($"System '{systemId}' does not support a cpu profile.");

        // Check store first
        var stored = await _profileStore.FindCpuProfileBySystemIdAsync(systemId);
        // A stored profile is returned as is, with whatever definition it holds, and discovery is
        // skipped.
        if (stored != null)
            return stored;

        // Fallback to discovery
        var result = await _analyticService.GetSystemProfileCpuAsync(system.Name);
        // Discovery is keyed by the system name. On failure the error is logged and the result's
        // exception is rethrown, so callers see the discovery error itself rather than a Result.
        if (!result.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting cpu profile for system '{system}'.", result.Exception());
            throw result.Exception();
        }

        _logger.LogTrace($"Successfully returning cpu profile for system '{system}'.");
        // The fallback profile carries only discovered data. No definition is attached and nothing
        // is saved to the store.
        return new CpuProfile
        {
            Discovered = result.Value
        };
    }

    /// <inheritdoc />
    public async Task<InstanceProfile> GetInstanceProfileAsync(string systemId)
    {
        _logger.LogTrace($"Getting cloud instance profile for '{systemId}'.");
        if (string.IsNullOrEmpty(systemId)) 
            throw new ArgumentNullException(nameof(systemId));

        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }
        // This is the inverse of the cpu check: only cloud systems have an instance profile.
        if (!system.IsCloudSystem())
            throw new NotSupportedException($"System '{systemId}' does not support a cloud instance profile.");

        // Check store first
        var stored = await _profileStore.FindInstanceProfileBySystemIdAsync(systemId);
        if (stored != null)
            return stored;

        // Fallback to discovery
        var result = await _analyticService.GetSystemProfileInstanceAsync(system);
        // Instance discovery receives the whole system object, while cpu and IO discovery take
        // only its name.
        if (!result.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting cloud instance profile for system '{system}'.", result.Exception());
            throw result.Exception();
        }

        _logger.LogTrace($"Successfully returning cloud instance profile for system '{system}'.");
        return new InstanceProfile()
        {
            Discovered = result.Value
        };
    }

    /// <inheritdoc />
    public async Task<IList<ControllerProfile>> GetControllerProfilesAsync(string systemId)
    {
        _logger.LogTrace($"Getting controller profiles for '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }
        // Controller profiles belong to physical systems only.
        if (system.IsCloudSystem())
            throw new NotSupportedException($"System '{systemId}' does not support controller profiles.");

        // Check store first
        var existing = await _profileStore.FindControllerProfilesBySystemIdAsync(systemId);

        // Fallback to discovery
        var discovered = await _analyticService.GetSystemProfileIoAsync(system.Name);
        // Discovery runs even when stored controller profiles exist, because stored entries are
        // merged with discovered ones. A discovery failure therefore throws even when the store
        // had data.
        if (!discovered.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting controller profiles for system '{system}'.", discovered.Exception());
            throw discovered.Exception();
        }

        _logger.LogTrace($"Successfully returning '{discovered.Value.Count}' controller profiles for system '{system}'.");

        var result = ParseControllerProfiles(discovered.Value);
        // Stored profiles come first, and a discovered one is appended only when no stored entry
        // has the same Name, so saved definitions override discovery. Example: stored [c0] and
        // discovered [c0, c1] yield [stored c0, discovered c1]. When the store returns null, the
        // discovered list is returned unchanged.
        return existing?
            .Union(result.Where(x => existing.All(p => p.Name != x.Name)))
            .ToList() ?? result;
    }

    /// <inheritdoc />
    public async Task<IList<DiskProfile>> GetDiskProfilesAsync(string systemId)
    {
        _logger.LogTrace($"Getting disk profiles for '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Disk profiles are served for both physical and cloud systems, so no kind check follows
        // the lookup.
        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        // Check store first
        var existing = await _profileStore.FindDiskProfilesBySystemIdAsync(systemId);

        // Fallback to discovery
        var discovered = await _analyticService.GetSystemProfileIoAsync(system.Name);
        if (!discovered.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting disk profiles for system '{system}'.", discovered.Exception());
            throw discovered.Exception();
        }

        // Disks are flattened out of every discovered controller and then merged with the stored
        // disks by Name, the same way controllers are merged.
        var result = ParseDiskProfiles(discovered.Value);
        return existing?
            .Union(result.Where(x => existing.All(p => p.Name != x.Name)))
            .ToList() ?? result;
    }

    /// <inheritdoc />
    public Task<IList<SystemProfile>> GetAllSystemProfilesAsync()
    {
        _logger.LogTrace("Getting all system profiles.");
        // Returns everything in the store without any merge from discovery.
        return _profileStore.GetAllAsync();
    }

    /// <inheritdoc />
    public async Task<IPagedList<SystemProfile>> FindSystemProfilesAsync(PagingConstraints paging = null, FilteringConstraints<SystemProfile> filtering = null, SortingConstraints sorting = null)
    {
        _logger.LogTrace("Finding system profiles.");
        // The total is counted with the same filter that the page query uses, so the validator can
        // fit the page number and size to the real result count.
        var total = await _profileStore.CountAsync(filtering.AsExpression());
        paging = _pagingValidator.Validate(total, paging);
        // The query filters, then sorts, then pages. Sorting must come before Skip so that each
        // page is cut from the ordered sequence. Example: page 3 with size 20 skips 40 rows and
        // takes 20.
        var profiles = await _profileStore.FindAsync(q => SortingExtensions.OrderBy(q.Where(filtering), sorting).Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize));
        // The page carries the unpaged total so that callers can work out the page count.
        return new PagedList<SystemProfile>(profiles, total, paging);
    }

    /// <inheritdoc />
    public async Task<SystemProfile> FindBySystemIdAsync(string systemId, bool skipMerge = false)
    {
        _logger.LogTrace($"Finding system profile for system '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Check store first
        var profile = await _profileStore.FindBySystemIdAsync(systemId);
        // Unlike the section getters, this looks the profile up directly in the store and never
        // consults the system service. A missing profile is reported as NotFoundException.
        if (profile == null)
        {
            _logger.LogError($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        // Merge with discovery for null sections (which means not-yet-stored)
        if (profile is PhysicalSystemProfile physicalProfile)
        {
            // Cpu
            if (!physicalProfile.LastModified.HasValue || physicalProfile.Cpu == null)
            {
                // The cpu section is filled from discovery when the profile has never been
                // modified or has no cpu section. The filled section is returned to the caller,
                // but this method does not write it to the store.
                var discoveredCpu = await _analyticService.GetSystemProfileCpuAsync(physicalProfile.System.Name);
                if (!discoveredCpu.Succeeded)
                {
                    _logger.LogError($"Automated Analytics returned error getting cpu profiles for system '{systemId}'.", discoveredCpu.Exception());
                    throw discoveredCpu.Exception();
                }
                physicalProfile.Cpu = new CpuProfile()
                {
                    Discovered = discoveredCpu.Value
                };
            }

            // Controllers
            // Skip merge for Configuration-only API use (e.g. Topology view)
            if (skipMerge && physicalProfile.Controllers != null && physicalProfile.Controllers.Any() &&
                physicalProfile.Disks != null && physicalProfile.Disks.Any())
            {
                // skipMerge only short-circuits when both controllers and disks already hold
                // entries; otherwise IO discovery still runs. The cpu fill above happens before
                // this check, so it can still call discovery when skipMerge is set.
                return profile;
            }

            // A single IO discovery call serves both controllers and disks, because disks are
            // nested under the discovered controllers.
            var discovered = await _analyticService.GetSystemProfileIoAsync(physicalProfile.System.Name);
            if (!discovered.Succeeded)
            {
                _logger.LogError($"Automated Analytics returned error getting controller profiles for system '{systemId}'.", discovered.Exception());
                throw discovered.Exception();
            }
            if (physicalProfile.Controllers == null)
            {
                // An empty list lets the merge below treat a missing section as having no stored
                // entries.
                physicalProfile.Controllers = new List<ControllerProfile>();
            }
            // The lambda reads the old list while the new one is built, because the assignment
            // happens only after ToList completes. Stored controllers keep precedence by Name, as
            // in GetControllerProfilesAsync.
            physicalProfile.Controllers = physicalProfile.Controllers
                .Union(ParseControllerProfiles(discovered.Value).Where(x => physicalProfile.Controllers.All(p => p.Name != x.Name)))
                .ToList();

            // Disks
            if (physicalProfile.Disks == null)
            {
                physicalProfile.Disks = new List<DiskProfile>();
            }
            // Disks merge the same way, using the disks flattened from the same discovery result.
            physicalProfile.Disks = physicalProfile.Disks
                .Union(ParseDiskProfiles(discovered.Value).Where(x => physicalProfile.Disks.All(p => p.Name != x.Name)))
                .ToList();
        }
        else if (profile is CloudSystemProfile cloudProfile)
        {
            // Instance
            if (!cloudProfile.LastModified.HasValue || cloudProfile.Instance == null)
            {
                // The instance section is refreshed under the same rule as the physical cpu
                // section: the profile was never modified, or the section is missing.
                var discoveredInstance = await _analyticService.GetSystemProfileInstanceAsync(cloudProfile.System);
                if (!discoveredInstance.Succeeded)
                {
                    _logger.LogError($"Automated Analytics returned error getting cloud instance for system '{systemId}'.", discoveredInstance.Exception());
                    throw discoveredInstance.Exception();
                }
                cloudProfile.Instance = new InstanceProfile()
                {
                    Discovered = discoveredInstance.Value
                };
            }

            // Skip merge for Configuration-only API use (e.g. Topology view)
            // NOTE: Unlike physicalProfile we do not cache Ios so don't need to check for null/count > 0.
            if (skipMerge && cloudProfile.Disks != null && cloudProfile.Disks.Any())
            {
                // For cloud profiles, skipMerge only needs disks to be present, since there is no
                // controller section.
                return profile;
            }

            // Disks
            var discovered = await _analyticService.GetSystemProfileIoAsync(cloudProfile.System.Name);
            if (!discovered.Succeeded)
            {
                _logger.LogError($"Automated Analytics returned error getting disk profiles for system '{systemId}'.", discovered.Exception());
                throw discovered.Exception();
            }
            if (cloudProfile.Disks == null)
            {
                cloudProfile.Disks = new List<DiskProfile>();
            }
            // Stored disks win by Name, and discovered disks with new names are appended.
            cloudProfile.Disks = cloudProfile.Disks
                .Union(ParseDiskProfiles(discovered.Value).Where(x => cloudProfile.Disks.All(p => p.Name != x.Name)))
                .ToList();
        }

        // Profiles of any other subtype are returned exactly as stored.
        return profile;
    }

    /// <inheritdoc />
    public async Task<Result> UpdateSystemProfileAsync(
        string systemId,
        UpdateCpuProfile cpuProfile,
        UpdateInstanceProfile instanceProfile,
        IList<UpdateControllerProfile> controllerProfiles,
        IList<UpdateDiskProfile> diskProfiles)
    {
        if (string.IsNullOrEmpty(systemId)) 
            throw new ArgumentNullException(nameof(systemId));
        // A request with every section null is rejected up front. An empty list is not null, so it
        // still counts as a specified section.
        if (cpuProfile == null && controllerProfiles == null && diskProfiles == null && instanceProfile == null)
            throw new ArgumentException("At least one profile section must be specified.");

        // The whole stored profile is loaded, changed in memory and written back at the end. An
        // unknown system id throws.
        var existing = await _profileStore.FindBySystemIdAsync(systemId);
        if (existing == null)
        {
            _logger.LogError($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        // Collects errors for unsupported sections on cloud systems, so that a cpu error and a
        // controller error are reported together.
        var errors = new List<Exception>();

        if (existing is CloudSystemProfile cloudProfile)
        {
            // A cloud system can only update the instance and disk profiles
            if (cpuProfile != null)
                errors.Add(new NotSupportedException($"System '{systemId}' does not support a cpu profile."));
            if (controllerProfiles != null)
                errors.Add(new NotSupportedException($"System '{systemId}' does not support controller profiles."));
            // Any unsupported section fails the whole update before anything is changed or saved,
            // even when the instance or disk sections were valid.
            if (errors.Any())
                return Result.Failure(errors.ToArray());
            
            // Instance
            if (instanceProfile != null)
            {
                // The stored discovered instance is reused unless it is missing or its Type
                // differs from the Type the caller sent. A request without discovered data
                // compares as a null Type.
                var sourceInstance = cloudProfile.Instance?.Discovered;
                if (cloudProfile.Instance?.Discovered == null ||
                    cloudProfile.Instance.Discovered.Type != instanceProfile.Discovered?.Type)
                {
                    var discoveredInstance = await _analyticService.GetSystemProfileInstanceAsync(cloudProfile.System);
                    if (!discoveredInstance.Succeeded)
                    {
                        _logger.LogError($"Automated Analytics returned error getting cloud instance profile for system '{systemId}'.", discoveredInstance.Exception());
                        throw discoveredInstance.Exception();
                    }

                    sourceInstance = discoveredInstance.Value;
                }

                // A missing instance section is created. Otherwise the existing section object is
                // kept and its discovered data and definition are replaced. Either way, the
                // definition holds only the requested id.
                if (cloudProfile.Instance == null)
                {
                    cloudProfile.Instance = new InstanceProfile()
                    {
                        Definition = new InstanceDefinition
                        {
                            Id = instanceProfile.DefinitionId
                        },
                        Discovered = sourceInstance
                    };
                }
                else
                {
                    cloudProfile.Instance.Discovered = sourceInstance;
                    cloudProfile.Instance.Definition = new InstanceDefinition
                    {
                        Id = instanceProfile.DefinitionId
                    };
                }
            }

            // Disks
            if (diskProfiles != null)
            {
                // Disk updates always run IO discovery, so the latest discovered disk data is
                // attached.
                var discoveredIos = await _analyticService.GetSystemProfileIoAsync(cloudProfile.System.Name);
                if (!discoveredIos.Succeeded)
                {
                    _logger.LogError($"Automated Analytics returned error getting disk profiles for system '{systemId}'.", discoveredIos.Exception());
                    throw discoveredIos.Exception();
                }
                if (cloudProfile.Disks == null)
                {
                    cloudProfile.Disks = new List<DiskProfile>();
                }
                // Disks are flattened out of every discovered controller so that they can be
                // matched by IoName.
                var discoveredDisks = discoveredIos.Value
                    .SelectMany(x => x.Disks).ToList();

                /*
                 * NOTES: 
                 * - Don't remove disk profiles so changes for VGs may be queued. Keep old settings for reference.
                 */

                foreach (var disk in diskProfiles)
                {
                    // Stored disks are matched by Name, and discovered disks by IoName, against
                    // the requested name. If the request names the same disk twice, the second
                    // pass finds the entry the first pass added and overwrites it.
                    var existingDisk = cloudProfile.Disks.FirstOrDefault(x => x.Name == disk.Name);
                    var discoveredDisk = discoveredDisks.FirstOrDefault(x => x.IoName == disk.Name);
                    if (existingDisk == null)
                    {
                        // A disk that is not yet stored is added. If discovery has no disk of that
                        // name, a placeholder is built whose Vendor comes from the Name in the
                        // request's discovered data.
                        cloudProfile.Disks.Add(new DiskProfile()
                        {
                            Name = disk.Name,
                            Definition = new DiskDefinition
                            {
                                Id = disk.DefinitionId
                            },
                            Discovered = discoveredDisk ?? new DiscoveredDisk()
                            {
                                Vendor = disk.Discovered?.Name,
                                IoName = disk.Name
                            },
                            Servers = disk.Servers /* Server information can be added even if we did not pass the CommandCenter server into the account */
                        });
                    }
                    else
                    {
                        // Disk profiles (except Name) can be updated
                        existingDisk.Definition = new DiskDefinition
                        {
                            Id = disk.DefinitionId
                        };
                        existingDisk.Servers = disk.Servers; /* Server information can be updated even if we did not pass the CommandCenter server into the account */
                        // An existing disk keeps its Name but gets a new definition, the requested
                        // servers, and fresh or placeholder discovered data. Disks missing from
                        // the request are left untouched.
                        existingDisk.Discovered = discoveredDisk ?? new DiscoveredDisk()
                        {
                            Vendor = disk.Discovered?.Name,
                            IoName = disk.Name
                        };
                    }
                }
            }
        }
        else if (existing is PhysicalSystemProfile physicalProfile)
        {
            // Not all profiles sections need to be updated
            if (instanceProfile != null)
            {
                // Returns a failed Result before any section is applied, so a physical update that
                // carries instance data saves nothing.
                return Result.Failure(new NotSupportedException($"System '{systemId}' does not support a cloud instance profile."));
            }

            if (cpuProfile != null)
            {
                // The stored discovered cpu is reused unless it is missing or differs from the
                // request in Name, Threads, TotalCores or MHz; any difference triggers a fresh
                // discovery. Example: stored 8 cores and requested 16 cores lead to a rediscovery,
                // and the profile keeps what discovery returns, not the request's values.
                var discoveredCpu = physicalProfile.Cpu?.Discovered;
                if (physicalProfile.Cpu?.Discovered == null ||
                    physicalProfile.Cpu.Discovered.Name != cpuProfile.Discovered?.Name || 
                    physicalProfile.Cpu.Discovered.Threads != cpuProfile.Discovered?.Threads ||
                    physicalProfile.Cpu.Discovered.TotalCores != cpuProfile.Discovered?.TotalCores ||
                    physicalProfile.Cpu.Discovered.MHz != cpuProfile.Discovered?.MHz)
                {
                    var discoveredCpus = await _analyticService.GetSystemProfileCpuAsync(physicalProfile.System.Name);
                    if (!discoveredCpus.Succeeded)
                    {
                        _logger.LogError($"Automated Analytics returned error getting cpu profiles for system '{systemId}'.", discoveredCpus.Exception());
                        throw discoveredCpus.Exception();
                    }
                    discoveredCpu = discoveredCpus.Value;
                }

                // A missing cpu section is created. Otherwise the existing section keeps its
                // identity and gets the chosen discovered data and a definition holding only the
                // requested id.
                if (physicalProfile.Cpu == null)
                {
                    physicalProfile.Cpu = new CpuProfile()
                    {
                        Definition = new CpuDefinition
                        {
                            Id = cpuProfile.DefinitionId
                        },
                        Discovered = discoveredCpu
                    };
                }
                else
                {
                    physicalProfile.Cpu.Discovered = discoveredCpu;
                    physicalProfile.Cpu.Definition = new CpuDefinition
                    {
                        Id = cpuProfile.DefinitionId
                    };
                }
            }

            if (controllerProfiles != null || diskProfiles != null)
            {
                // One IO discovery serves both controller and disk updates. Because a failure here
                // throws, changes already made in memory above are not saved by this method.
                var discovered = await _analyticService.GetSystemProfileIoAsync(physicalProfile.System.Name);
                if (!discovered.Succeeded)
                {
                    _logger.LogError($"Automated Analytics returned error getting controller profiles for system '{systemId}'.", discovered.Exception());
                    throw discovered.Exception();
                }

                if (controllerProfiles != null)
                {
                    if (physicalProfile.Controllers == null)
                    {
                        physicalProfile.Controllers = new List<ControllerProfile>();
                    }
                    
                    /*
                     * NOTE:
                     * - Don't remove controller profiles so VG changes may be queued. Keep old settings for reference.
                     */

                    foreach (var controller in controllerProfiles)
                    {
                        var existingController = physicalProfile.Controllers.FirstOrDefault(x => x.Name == controller.Name);
                        // Controllers are matched against discovery directly by IoName, without
                        // flattening.
                        var discoveredController = discovered.Value.FirstOrDefault(x => x.IoName == controller.Name);
                        if (existingController == null)
                        {
                            // A controller that is not yet stored is added. If discovery has no
                            // controller of that name, a placeholder is built whose Vendor comes
                            // from the request's discovered Name.
                            physicalProfile.Controllers.Add(new ControllerProfile()
                            {
                                Name = controller.Name,
                                Definition = new ControllerDefinition
                                {
                                    Id = controller.DefinitionId
                                },
                                Discovered = discoveredController ?? new DiscoveredController()
                                {
                                    Vendor = controller.Discovered?.Name,
                                    IoName = controller.Name
                                },
                                Servers = controller.Servers /* Server information can be added even if we did not pass the CommandCenter server into the account */
                            });
                        }
                        else
                        {
                            // Controller profiles (except Name) can be updated
                            existingController.Definition = new ControllerDefinition
                            {
                                Id = controller.DefinitionId
                            };
                            existingController.Servers = controller.Servers; /* Server information can be updated even if we did not pass the CommandCenter server into the account */
                            // An existing controller keeps its Name and gets a new definition, the
                            // requested servers, and fresh or placeholder discovered data.
                            // Controllers missing from the request stay in the list.
                            existingController.Discovered = discoveredController ?? new DiscoveredController()
                            {
                                Vendor = controller.Discovered?.Name,
                                IoName = controller.Name
                            };
                        }
                    }
                }

                if (diskProfiles != null)
                {
                    if (physicalProfile.Disks == null)
                    {
                        physicalProfile.Disks = new List<DiskProfile>();
                    }

                    /*
                     * NOTES: 
                     * - Don't remove disk profiles so changes for VGs may be queued. Keep old settings for reference.
                     */
                    var discoveredDisks = discovered.Value
                        .SelectMany(x => x.Disks).ToList();

                    // Uses the same rules as the cloud branch: match by Name and IoName, add or
                    // update, and never remove.
                    foreach (var disk in diskProfiles)
                    {
                        var existingDisk = physicalProfile.Disks.FirstOrDefault(x => x.Name == disk.Name);
                        var discoveredDisk = discoveredDisks.FirstOrDefault(x => x.IoName == disk.Name);
                        if (existingDisk == null)
                        {
                            physicalProfile.Disks.Add(new DiskProfile()
                            {
                                Name = disk.Name,
                                Definition = new DiskDefinition
                                {
                                    Id = disk.DefinitionId
                                },
                                Discovered = discoveredDisk ?? new DiscoveredDisk()
                                {
                                    Vendor = disk.Discovered?.Name,
                                    IoName = disk.Name
                                },
                                Servers = disk.Servers /* Server information can be added even if we did not pass the CommandCenter server into the account */
                            });
                        }
                        else
                        {
                            // Disk profiles (except Name) can be updated
                            existingDisk.Definition = new DiskDefinition
                            {
                                Id = disk.DefinitionId
                            };
                            existingDisk.Servers = disk.Servers; /* Server information can be updated even if we did not pass the CommandCenter server into the account */
                            existingDisk.Discovered = discoveredDisk ?? new DiscoveredDisk()
                            {
                                Vendor = disk.Discovered?.Name,
                                IoName = disk.Name
                            };
                        }
                    }
                }
            }
        }

        // Persists the modified profile and returns the store's Result. Profiles of any other
        // subtype reach this line unchanged and are written back as they are.
        return await _profileStore.UpdateAsync(existing);
    }

    /// <inheritdoc />
    public Task<Result> DeleteSystemProfileAsync(string systemId)
    {
        _logger.LogTrace($"Deleting profile for system '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Deletion goes straight to the store, and this method does not check that the system
        // exists.
        return _profileStore.DeleteAsync(systemId);
    }

    /// <inheritdoc />
    public Task<Result> DeleteSystemCpuProfileAsync(string systemId)
    {
        _logger.LogTrace($"Deleting profile for cpu on '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Only the cpu section is removed, through the store.
        return _profileStore.DeleteCpuProfileAsync(systemId);
    }

    /// <inheritdoc />
    public Task<Result> DeleteSystemInstanceProfileAsync(string systemId)
    {
        _logger.LogTrace($"Deleting profile for cloud instance on '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));

        // Only the instance section is removed, through the store.
        return _profileStore.DeleteInstanceProfileAsync(systemId);
    }

    /// <inheritdoc />
    public Task<Result> UpdateSystemProfileAsync(SystemProfile profile)
    {
        _logger.LogTrace($"Updating profile for system '{profile?.System?.Id}'.");
        if (profile == null)
            throw new ArgumentNullException(nameof(profile));

        // Writes the given profile as is, with no discovery and no check of its sections.
        return _profileStore.UpdateAsync(profile);
    }

    /// <inheritdoc />
    public async Task<Result<int>> AutoAssignHardwareAsync(params string[] systemIds)
    {
        // The null-coalesced empty array lets the trace log run before the null check below.
        _logger.LogTrace($"Auto assigning hardware for systems [{string.Join(",", systemIds ?? [])}].");
        // A null or empty array is rejected with ArgumentNullException.
        if (systemIds == null || !systemIds.Any())
            throw new ArgumentNullException(nameof(systemIds));

        // Ensure all systems exist
        var missingSystems = new List<Exception>();
        // Each id is looked up in turn and all missing systems are collected, so the failure lists
        // every unknown id rather than stopping at the first. Duplicate ids are looked up again.
        foreach (var systemId in systemIds)
        {
            var system = await _systemService.FindByIdAsync(systemId);
            if (system == null)
            {
                _logger.LogDebug($"System '{systemId}' was not found for auto-assign.");
                missingSystems.Add(new NotFoundException($"System '{systemId}' was not found."));
            }
        }
        if (missingSystems.Any())
        {
            _logger.LogDebug("Failed to start auto assign hardware job due to system(s) not found.");
            // No job is queued if any system is missing. Otherwise the job is enqueued with the
            // full id array and a null second argument, and the job service's integer becomes the
            // success value.
            return Result<int>.Failure(missingSystems.ToArray());
        }

        // Start job
        return Result<int>.Success(await _jobService.EnqueueAsync<AutoAssignHardwareDefinitionsJob>(job => job.ExecuteAsync(systemIds, null)));
    }

    /// <inheritdoc />
    public Task<Result> DeleteSystemControllerProfileAsync(string systemId, string name)
    {
        _logger.LogTrace($"Deleting profile for controller '{name}' on '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // Both the system id and the controller name must be non-empty. Removal is handed to the
        // store by id and name.
        return _profileStore.DeleteControllerProfileAsync(systemId, name);
    }

    /// <inheritdoc />
    public Task<Result> DeleteSystemDiskProfileAsync(string systemId, string name)
    {
        _logger.LogTrace($"Deleting profile for disk '{name}' on '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        // Both the system id and the disk name must be non-empty. Removal is handed to the store
        // by id and name.
        return _profileStore.DeleteDiskProfileAsync(systemId, name);
    }

    /// <inheritdoc />
    public async Task<ControllerProfile> GetControllerProfileAsync(string systemId, string name)
    {
        _logger.LogTrace($"Getting controller profile '{name}' for '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }
        // A single controller profile is refused for cloud systems, as the list getter refuses it.
        if (system.IsCloudSystem())
            throw new NotSupportedException($"System '{systemId}' does not support controller profiles.");

        // Check store first
        var stored = await _profileStore.FindControllerProfileBySystemIdAndNameAsync(systemId, name);
        // A stored controller with that name short-circuits discovery.
        if (stored != null)
            return stored;

        // Fallback to discovery
        var result = await _analyticService.GetSystemProfileIoAsync(system.Name);
        if (!result.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting controller profiles for system '{system}'.", result.Exception());
            throw result.Exception();
        }

        _logger.LogTrace($"Successfully returning '{result.Value.Count}' controller profiles for system '{system}'.");
        // Returns null when discovery has no controller whose IoName equals the requested name.
        return ParseControllerProfiles(result.Value).FirstOrDefault(x => x.Name == name);
    }

    /// <inheritdoc />
    public async Task<DiskProfile> GetDiskProfileAsync(string systemId, string name)
    {
        _logger.LogTrace($"Getting disk profile '{name}' for '{systemId}'.");
        if (string.IsNullOrEmpty(systemId))
            throw new ArgumentNullException(nameof(systemId));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));

        var system = await _systemService.FindByIdAsync(systemId);
        if (system == null)
        {
            _logger.LogDebug($"System '{systemId}' was not found.");
            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        // Check store first
        var stored = await _profileStore.FindDiskProfileBySystemIdAndNameAsync(systemId, name);
        // Disk lookups apply to both kinds of system, and a stored disk with that name
        // short-circuits discovery.
        if (stored != null)
            return stored;

        // Fallback to discovery
        var result = await _analyticService.GetSystemProfileIoAsync(system.Name);
        if (!result.Succeeded)
        {
            _logger.LogError($"Automated Analytics returned error getting disk profiles for system '{system}'.", result.Exception());
            throw result.Exception();
        }

        // Returns null when no discovered disk has that IoName.
        return ParseDiskProfiles(result.Value).FirstOrDefault(x => x.Name == name);
    }

    /// <summary>
    /// Make array of disk profiles from discovered disks
    /// </summary>
    /// <param name="discovered"></param>
    /// <returns></returns>
    private IList<DiskProfile> ParseDiskProfiles(IList<DiscoveredController> discovered)
    {
        // The Disks of each controller are flattened into one list, so disks sharing an IoName
        // under two controllers both appear.
        var disks = discovered
            .SelectMany(x => x.Disks).ToList();
         
        _logger.LogTrace($"Successfully returning '{disks.Count}' disk profiles.");
        // Each disk becomes a profile named by its IoName, with no definition or servers.
        return disks
            .Select(x => new DiskProfile()
            {
                Discovered = x,
                Name = x.IoName
            }).ToList();
    }

    /// <summary>
    /// Make array of controller profiles from discovered controllers
    /// </summary>
    /// <param name="discovered"></param>
    /// <returns></returns>
    private IList<ControllerProfile> ParseControllerProfiles(IList<DiscoveredController> discovered)
    {
        // Builds one profile per discovered controller, named by its IoName. The discovered data
        // is dropped to null when the controller's Name is empty, but the profile is still listed.
        return discovered
            .Select(x => new ControllerProfile()
            {
                Discovered = string.IsNullOrEmpty(x.Name) ? null : x,
                Name = x.IoName
            }).ToList();
    }
}
