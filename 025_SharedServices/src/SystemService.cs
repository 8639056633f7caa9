/*
 * Keeps the stored list of systems and answers questions about them by joining the store with the
 * analytic service. Writes go through CreateOrUpdateAsync, which saves the systems, records a job
 * runtime and stamps the "CacheTime" cache entry. FindAsync with activeOnly reads that time back
 * through GetLastSynchronizationAsync to keep only systems modified since then. Lookups by id
 * resolve a system in the store first, check its kind (virtual, host or cluster), then query the
 * analytic service by system name. Any name lists that come back are turned into stored systems
 * again with FindByNamesAsync. Analytic failures surface as the exception carried by the failed
 * result, and unknown ids as NotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Api.Controllers.Query;
using Core.Exceptions;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Configuration;
using Shared.Extensions;
using Shared.Models;
using Shared.Services.Cache;
using Shared.Services.Constraints;
using Shared.Services.Validation;
using Shared.Stores;
using DateTimeOffset = System.DateTimeOffset;
using GetPropertiesConstraints = Shared.Services.Constraints.GetPropertiesConstraints;
using TimeSpan = System.TimeSpan;

namespace Shared.Services
{
	using System = Shared.Models.System;

	public class SystemService : ISystemService
	{
		private readonly ISystemStore _store;
		private readonly IPagingValidator _validator;
		private readonly IAnalyticService _analyticService;
		private readonly IIntervalValidator _intervalValidator;
		/// <summary>
		/// Holds the "CacheTime" entry that CreateOrUpdateAsync writes and
		/// GetLastSynchronizationAsync reads.
		/// </summary>
		private readonly ISystemCache _cache;
		private readonly ISettingsStore _settingsStore;
		/// <summary>
		/// Used by FindAsync to parse the last-modified predicate before it is applied to the
		/// query.
		/// </summary>
		private readonly IFilterParser _parser;
		private readonly CacheOptions _cacheOptions;
		private readonly ILogger<SystemService> _logger;

		/// <summary>
		/// Every dependency is required. For cacheOptions and loggerFactory, the snapshot value and
		/// the created logger must also be non-null.
		/// </summary>
		public SystemService(ISystemStore store, IPagingValidator validator, IAnalyticService analyticService, IIntervalValidator intervalValidator, ISystemCache cache, ISettingsStore settingsStore, IFilterParser parser, IOptionsSnapshot<CacheOptions> cacheOptions, ILoggerFactory loggerFactory)
		{
			_store = store ?? throw new ArgumentNullException(nameof(store));
			_validator = validator ?? throw new ArgumentNullException(nameof(validator));
			_analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
			_intervalValidator = intervalValidator ?? throw new ArgumentNullException(nameof(intervalValidator));
			_cache = cache ?? throw new ArgumentNullException(nameof(cache));
			_settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
			_parser = parser ?? throw new ArgumentNullException(nameof(parser));
			_cacheOptions = cacheOptions?.Value ?? throw new ArgumentNullException(nameof(cacheOptions));
			_logger = loggerFactory?.CreateLogger<SystemService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
		}

		public async Task<Result> CreateOrUpdateAsync(IEnumerable<System> models, DateTimeOffset? updateTime = null)
		{
			if (models == null)
			{
				throw new ArgumentNullException(nameof(models));
			}

			// Without an explicit time the current UTC time is used, so the settings store and the
			// cache receive the same value.
			if (!updateTime.HasValue)
			{
				updateTime = DateTimeOffset.UtcNow;
			}

			// The three steps run in order and stop at the first failure. If the store write
			// fails, no runtime is saved and the cached time stays as it was, so activeOnly
			// queries keep using the previous synchronisation.
			var createOrUpdateResult = await _store.CreateOrUpdateAsync(models);
			if (!createOrUpdateResult.Succeeded)
			{
				return createOrUpdateResult;
			}

			// The runtime is saved under "GetSystemsJob", the name GetLastSynchronizationAsync
			// reads back on a cache miss.
			var saveResult = await _settingsStore.SaveJobRuntimeAsync("GetSystemsJob", updateTime.Value);
			if (!saveResult.Succeeded)
			{
				return saveResult;
			}

			// This is the key GetLastSynchronizationAsync reads; setting it here lets FindAsync
			// see the new time without going back to the settings store.
			_cache.Set("CacheTime", updateTime);

			return Result.Success;
		}

		/// <summary>
		/// Empty ids are rejected as well as null. A missing system is not an exception here;
		/// callers in this class treat a null result as not found.
		/// </summary>
		public Task<System> FindByIdAsync(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			return _store.FindByIdAsync(id);
		}

		/// <summary>
		/// Returns the store's list as is, unfiltered and unpaged.
		/// </summary>
		public Task<IList<System>> GetAllAsync()
		{
			return _store.GetAllAsync();
		}

		/// <summary>
		/// Stored systems that pass the filter, by name, one page of them. With activeOnly, only
		/// the systems seen by the last synchronisation (modified at or after its time).
		/// </summary>
		public async Task<IPagedList<System>> FindAsync(PagingConstraints paging = null, FilteringConstraints<System> filtering = null, bool activeOnly = false)
		{
			// All systems are loaded and filtered in memory. Both the filter and the active-only
			// check run before counting, so the total reflects both.
			var query = (await _store.GetAllAsync()).AsQueryable().Where(filtering);
			if (activeOnly)
			{
				var synchronized = await GetLastSynchronizationAsync();
				// With no synchronisation time on record, no active-only restriction is applied
				// and every filtered system is returned.
				if (synchronized.HasValue)
				{
					query = query.Where(_parser.Parse<System>(x => x.LastModified >= synchronized.Value));
				}
			}

			// Sorting by name before paging keeps pages stable; for example, page 3 with size 20
			// skips 40 systems and takes the next 20.
			var systems = query.OrderBy(x => x.Name).ToList();
			// The validator sees the full count and returns the paging actually used, both for the
			// slice and for the PagedList.
			paging = _validator.Validate(systems.Count, paging);
			return new PagedList<System>(
				systems.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize),
				systems.Count,
				paging);
		}

		/// <summary>
		/// The time of the last synchronisation, cached as CreateOrUpdateAsync leaves it.
		/// </summary>
		private async Task<DateTimeOffset?> GetLastSynchronizationAsync()
		{
			// A cached value wins over the settings store; it is either the time stamped by
			// CreateOrUpdateAsync or one loaded here earlier.
			if (_cache.TryGetValue("CacheTime", out DateTimeOffset? cacheTime))
			{
				return cacheTime;
			}

			// On a miss the recorded job runtime is loaded and written back under the same key,
			// even when it is null.
			cacheTime = await _settingsStore.GetJobRuntimeAsync("GetSystemsJob");
			_cache.Set("CacheTime", cacheTime);
			return cacheTime;
		}

		public async Task<IList<WorkloadSet>> GetWorkloadSetsForSystemAsync(string id, IInterval interval)
		{
			_logger.LogTrace("Getting workload sets for system '" + id + "'.");

			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			// Goes through FindByIdAsync; a null system becomes NotFoundException.
			var system = await FindByIdAsync(id);
			if (system == null)
			{
				throw new NotFoundException("System '" + id + "' was not found.");
			}

			// Virtual systems have no workload sets here and yield null rather than an exception;
			// the set lookups below pass that null through with the null-conditional operator.
			if (system.IsVirtualSystem())
			{
				return null;
			}

			return await GetWorkloadSetsForSystemAsync(system, interval);
		}

		public async Task<IList<WorkloadSet>> GetWorkloadSetsForSystemAsync(System system, IInterval interval)
		{
			// The null-conditional lets the trace run before the null check below.
			_logger.LogTrace("Getting workload sets for system '" + system?.Id + "'.");

			if (system == null)
			{
				throw new ArgumentNullException(nameof(system));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			// The check is repeated because this public overload can be called directly with a
			// system object.
			if (system.IsVirtualSystem())
			{
				return null;
			}

			// The analytic service is queried by system name, not by id.
			var result = await _analyticService.GetSystemWorkloadSetsAsync(system.Name, interval);
			if (result.Succeeded)
			{
				// A host system gets the workloads of every set flattened into one set named
				// "<NONE>", keeping the first workload of each name: sets A{w1,w2} and B{w2,w3}
				// become <NONE>{w1,w2,w3}.
				if (system.IsHostSystem())
				{
					_logger.LogTrace("Returning '<NONE>' for vmware system '" + system.Id + "'.");
					return new List<WorkloadSet>()
					{
						new()
						{
							Name = "<NONE>",
							Workloads = result.Value.SelectMany(x => x.Workloads).DistinctBy(x => x.Name).ToList()
						}
					};
				}

				_logger.LogTrace($"Successfully returning '{result.Value.Count}' workload sets.");
				return result.Value;
			}

			// The error is logged with the result's exception, and that same exception is then
			// thrown to the caller.
			_logger.LogError("Automated Analytics returned error getting workload sets for system '" + system.Id + "'.", result.Exception());
			throw result.Exception();
		}

		public async Task<WorkloadSet> GetWorkloadSetForSystemAsync(string systemId, string name, IInterval interval)
		{
			_logger.LogTrace($"Getting workload set '{name}' for system '{systemId}'.");

			if (string.IsNullOrEmpty(systemId))
			{
				throw new ArgumentNullException(nameof(systemId));
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var workloadSets = await GetWorkloadSetsForSystemAsync(systemId, interval);

			// Returns null when the system is virtual or no set has that name. The match is exact
			// and case-sensitive, and for host systems only "<NONE>" can match.
			return workloadSets?.FirstOrDefault(x => x.Name == name);
		}

		public async Task<WorkloadSet> GetWorkloadSetForSystemAsync(System system, string name, IInterval interval)
		{
			_logger.LogTrace($"Getting workload set '{name}' for system '{system?.Id}'.");

			if (system == null)
			{
				throw new ArgumentNullException(nameof(system));
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var workloadSets = await GetWorkloadSetsForSystemAsync(system, interval);

			// Same rules as the id-based overload, without the store lookup.
			return workloadSets?.FirstOrDefault(x => x.Name == name);
		}

		public async Task<Workload> GetWorkloadAsync(string systemId, string workloadSetName, string name, IInterval interval)
		{
			_logger.LogTrace($"Getting workload '{name}' for workload set '{workloadSetName}' and system '{systemId}'.");

			if (string.IsNullOrEmpty(systemId))
			{
				throw new ArgumentNullException(nameof(systemId));
			}

			if (string.IsNullOrEmpty(workloadSetName))
			{
				throw new ArgumentNullException(nameof(workloadSetName));
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			// Unlike the set lookups, a missing set is an error here, including for virtual
			// systems whose set list is null. A workload missing from the set still returns null.
			var workloadSet = await GetWorkloadSetForSystemAsync(systemId, workloadSetName, interval);
			if (workloadSet == null)
			{
				throw new NotFoundException($"Workload set '{workloadSetName}' for system '{systemId}' was not found.");
			}

			return workloadSet.Workloads.FirstOrDefault(x => x.Name == name);
		}

		public async Task<IList<System>> GetVirtualMachinesForSystemAsync(string systemId, IInterval interval)
		{
			_logger.LogTrace("Getting virtual machines for host system '" + systemId + "'.");

			if (string.IsNullOrEmpty(systemId))
			{
				throw new ArgumentNullException(nameof(systemId));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var system = await _store.FindByIdAsync(systemId);
			if (system == null)
			{
				throw new NotFoundException("System '" + systemId + "' was not found.");
			}

			// Only host systems are accepted; clusters and virtual systems raise
			// NotSupportedException.
			if (!system.IsHostSystem())
			{
				throw new NotSupportedException("System '" + systemId + "' is not a virtual host.");
			}

			// The analytic service returns the names of the host's machines for the interval,
			// which are then looked up in the store.
			var result = await _analyticService.GetVirtualMachineNamesAsync(system.Name, interval);
			if (!result.Succeeded)
			{
				throw result.Exception();
			}

			// Names the analytic service reports but the store lacks are dropped, apart from this
			// log line, so the list can be shorter than the reported names.
			var virtualMachines = await _store.FindByNamesAsync(result.Value);
			if (virtualMachines.Count < result.Value.Count)
			{
				_logger.LogError($"Automated Analytics returned '{result.Value.Count}' virtual machines, but only '{virtualMachines.Count}' were found.");
			}

			return virtualMachines;
		}

		public async Task<IList<System>> GetHostsForVirtualMachineAsync(string virtualSystemId, IInterval interval)
		{
			_logger.LogTrace("Getting hosts for virtual machine '" + virtualSystemId + "'.");

			if (string.IsNullOrEmpty(virtualSystemId))
			{
				throw new ArgumentNullException(nameof(virtualSystemId));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var virtualSystem = await _store.FindByIdAsync(virtualSystemId);
			if (virtualSystem == null)
			{
				throw new NotFoundException("System '" + virtualSystemId + "' was not found.");
			}

			return await GetHostsForVirtualMachineAsync(virtualSystem, interval);
		}

		private async Task<IList<System>> GetHostsForVirtualMachineAsync(ISystem system, IInterval interval)
		{
			// A system must be virtual and not a cluster. GetHostsForSystemAsync tests for
			// clusters first, so a system that is both takes the cluster path instead of failing
			// here.
			if (!system.IsVirtualSystem())
			{
				throw new NotSupportedException("System '" + system.Id + "' is not a virtual machine.");
			}

			if (system.IsClusterSystem())
			{
				throw new NotSupportedException("System '" + system.Id + "' cannot be a cluster.");
			}

			// Host names for the virtual machine come from the analytic service by its name.
			var result = await _analyticService.GetVirtualMachineHostNamesAsync(system.Name, interval);
			if (!result.Succeeded)
			{
				throw result.Exception();
			}

			// As with virtual machines, unknown host names are dropped and only a warning is
			// logged.
			var hostMachines = await _store.FindByNamesAsync(result.Value);
			if (hostMachines.Count < result.Value.Count)
			{
				_logger.LogWarning($"Automated Analytics returned '{result.Value.Count}' host machines, but only '{hostMachines.Count}' were found.");
			}

			return hostMachines;
		}

		public async Task<IList<System>> GetHostsForClusterAsync(string clusterSystemId, IInterval interval)
		{
			_logger.LogTrace("Getting hosts for cluster '" + clusterSystemId + "'.");

			if (string.IsNullOrEmpty(clusterSystemId))
			{
				throw new ArgumentNullException(nameof(clusterSystemId));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var cluster = await _store.FindByIdAsync(clusterSystemId);
			if (cluster == null)
			{
				throw new NotFoundException("System '" + clusterSystemId + "' was not found.");
			}

			return await GetHostsForClusterAsync(cluster, interval);
		}

		private async Task<IList<System>> GetHostsForClusterAsync(ISystem system, IInterval interval)
		{
			if (!system.IsClusterSystem())
			{
				throw new NotSupportedException("System '" + system.Id + "' is not a cluster.");
			}

			// Host names come from the analytic service by cluster name and are mapped back to
			// stored systems.
			var result = await _analyticService.GetClusterHostNamesAsync(system.Name, interval);
			if (!result.Succeeded)
			{
				throw result.Exception();
			}

			var hostMachines = await _store.FindByNamesAsync(result.Value);
			if (hostMachines.Count < result.Value.Count)
			{
				_logger.LogWarning($"Automated Analytics returned '{result.Value.Count}' host machines, but only '{hostMachines.Count}' were found.");
			}

			return hostMachines;
		}

		public async Task<IList<System>> GetHostsForSystemAsync(string id, IInterval interval)
		{
			_logger.LogTrace("Getting hosts for system '" + id + "'.");

			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			var system = await _store.FindByIdAsync(id);
			if (system == null)
			{
				throw new NotFoundException("System '" + id + "' was not found.");
			}

			// Cluster is tested before virtual, which decides the route for a system that reports
			// both. Any other kind, such as a host, is rejected.
			if (system.IsClusterSystem())
			{
				return await GetHostsForClusterAsync(system, interval);
			}

			if (system.IsVirtualSystem())
			{
				return await GetHostsForVirtualMachineAsync(system, interval);
			}

			throw new NotSupportedException("System '" + system.Id + "' is not a virtual machine or cluster.");
		}

		/// <summary>
		/// Takes no interval; the settings are fetched once by the virtual machine's name.
		/// Non-virtual systems raise NotSupportedException before the analytic service is called.
		/// </summary>
		public async Task<VirtualMachineSettings> GeVirtualMachineSettingsAsync(string virtualSystemId)
		{
			_logger.LogTrace("Getting hosts for virtual machine '" + virtualSystemId + "'.");

			if (string.IsNullOrEmpty(virtualSystemId))
			{
				throw new ArgumentNullException(nameof(virtualSystemId));
			}

			var virtualSystem = await _store.FindByIdAsync(virtualSystemId);
			if (virtualSystem == null)
			{
				throw new NotFoundException("System '" + virtualSystemId + "' was not found.");
			}

			if (!virtualSystem.IsVirtualSystem())
			{
				throw new NotSupportedException("System '" + virtualSystemId + "' is not a virtual machine.");
			}

			var results = await _analyticService.GetVirtualMachineSettingsAsync(virtualSystem.Name);
			if (!results.Succeeded)
			{
				throw results.Exception();
			}

			return results.Value;
		}

		public async Task<IPagedList<SystemGroup>> FindGroupsAsync(string parentGroupName, PagingConstraints paging = null, FilteringConstraints<SystemGroup> filtering = null)
		{
			_logger.LogTrace("Getting all system groups for parent group '" + parentGroupName + "'.");

			if (string.IsNullOrEmpty(parentGroupName))
			{
				throw new ArgumentNullException(nameof(parentGroupName));
			}

			// Groups are fetched from the analytic service on each call, and only their names are
			// kept.
			var result = await _analyticService.GetSystemGroupsAsync(parentGroupName);
			if (!result.Succeeded)
			{
				throw result.Exception();
			}

			// Filtering runs before counting, so the total and the page arithmetic both use the
			// filtered number of groups. Sorting by name then fixes the order the page is cut
			// from.
			var groups = result.Value
				.Select(x => new SystemGroup
				{
					Name = x.Name
				})
				.AsQueryable()
				.Where(filtering)
				.ToList();

			var total = groups.Count;
			paging = _validator.Validate(total, paging);

			return new PagedList<SystemGroup>(
				groups
					.OrderBy(x => x.Name)
					.Skip((paging.PageNumber - 1) * paging.PageSize)
					.Take(paging.PageSize),
				total,
				paging
			);
		}

		public async Task<SystemGroupDetails> FindGroupAsync(string parentGroupName, string groupName, string searchQuery = null)
		{
			_logger.LogTrace($"Finding system group '{groupName}' for parent group '{parentGroupName}'.");

			if (string.IsNullOrEmpty(parentGroupName))
			{
				throw new ArgumentNullException(nameof(parentGroupName));
			}

			if (string.IsNullOrEmpty(groupName))
			{
				throw new ArgumentNullException(nameof(groupName));
			}

			var result = await _analyticService.GetSystemGroupsAsync(parentGroupName);
			if (!result.Succeeded)
			{
				throw result.Exception();
			}

			// The group name match ignores case, unlike the workload lookups. An unknown group
			// returns null instead of throwing.
			var group = result.Value.FirstOrDefault(x => string.Equals(x.Name, groupName, StringComparison.OrdinalIgnoreCase));
			if (group == null)
			{
				_logger.LogTrace($"System group '{groupName}' for parent group '{parentGroupName}' was not found.");
				return null;
			}

			// A null or empty searchQuery keeps every system name. Otherwise only names containing
			// it, ignoring case, go to the store lookup, and names the store does not know simply
			// do not appear.
			var hostNames = group
				.Contents
				.System
				.ToList()
				.Where(x => string.IsNullOrEmpty(searchQuery) || x.Contains(searchQuery, StringComparison.OrdinalIgnoreCase))
				.ToList();

			var systems = await _store.FindByNamesAsync(hostNames);
			return new SystemGroupDetails
			{
				Name = group.Name,
				Systems = systems
			};
		}

		public async Task<IDictionary<string, string>> GetPropertiesForSystemAsync(string systemId, GetPropertiesConstraints constraints)
		{
			_logger.LogTrace("Getting properties for system '" + systemId + "'.");

			if (string.IsNullOrEmpty(systemId))
			{
				throw new ArgumentNullException(nameof(systemId));
			}

			if (constraints == null)
			{
				throw new ArgumentNullException(nameof(constraints));
			}

			// The interval is resolved first, so bad Back or Interval constraints fail with
			// ArgumentException before the system is looked up.
			var interval = _intervalValidator.GetAndValidateInterval(constraints);

			var system = await _store.FindByIdAsync(systemId);
			if (system == null)
			{
				_logger.LogTrace("System '" + systemId + "' was not found.");
				throw new NotFoundException("System '" + systemId + "' was not found.");
			}

			// Properties come back from the analytic service as a name-to-value map and are
			// returned unchanged.
			var result = await _analyticService.GetSystemPropertiesAsync(system.Name, interval);
			if (!result.Succeeded)
			{
				_logger.LogTrace("Failed to get properties for system '" + systemId + "' from Automated Analytics.");
				throw result.Exception();
			}

			return result.Value;
		}
	}
}
