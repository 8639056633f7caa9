using Core.Filtering;
using Core.Paging;
using Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Services.Constraints;
using Core;
using System;

namespace Shared.Services
{
    /// <summary>
    /// Systems
    /// </summary>
    public interface ISystemService
    {
        /// <summary>
        /// Gets all systems.
        /// </summary>
        Task<IList<Models.System>> GetAllAsync();

        /// <summary>
        /// Find systems with paging.
        /// </summary>
        /// <param name="paging">The paging configuration.</param>
        /// <param name="filtering">The filtering configuration.</param>
        /// <param name="activeOnly">True to get only active systems.</param>
        Task<IPagedList<Models.System>> FindAsync(PagingConstraints paging = null, FilteringConstraints<Models.System> filtering = null, bool activeOnly = false);

        /// <summary>
        /// Finds the system by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        Task<Models.System> FindByIdAsync(string id);

        /// <summary>
        /// Gets the workload sets for a system.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<WorkloadSet>> GetWorkloadSetsForSystemAsync(string id, IInterval interval);

        /// <summary>
        /// Gets the workload sets for a system.
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<WorkloadSet>> GetWorkloadSetsForSystemAsync(Models.System system, IInterval interval);

        /// <summary>
        /// Gets a specific workload for a system
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="name">The name of the workload.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<WorkloadSet> GetWorkloadSetForSystemAsync(string systemId, string name, IInterval interval);

        /// <summary>
        /// Gets a specific workload for a system
        /// </summary>
        /// <param name="system">The system.</param>
        /// <param name="name">The name of the workload.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<WorkloadSet> GetWorkloadSetForSystemAsync(Models.System system, string name, IInterval interval);

        /// <summary>
        /// Gets a workload for a system
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="workloadSetName">WorkloadSet name</param>
        /// <param name="name">The workload name</param>
        /// <param name="interval">Interval constraints.</param>
        Task<Workload> GetWorkloadAsync(string systemId, string workloadSetName, string name, IInterval interval);

        /// <summary>
        /// Gets the hosts (physical system) for a virtual machine.
        /// </summary>
        /// <param name="virtualSystemId">The virtual machine identifier.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<Models.System>> GetHostsForVirtualMachineAsync(string virtualSystemId, IInterval interval);

        /// <summary>
        /// Gets the virtual machines for a system.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<Models.System>> GetVirtualMachinesForSystemAsync(string systemId, IInterval interval);

        /// <summary>
        /// Gets the VM settings for a System.
        /// </summary>
        /// <param name="virtualSystemId">The system identifier.</param>
        Task<VirtualMachineSettings> GeVirtualMachineSettingsAsync(string virtualSystemId);

        /// <summary>
        /// Finds system groups immediately after parent group, or with an empty parentGroupName, finds base system groups.
        /// </summary>
        /// <param name="parentGroupName">The group name.</param>
        /// <param name="paging">The paging configuration.</param>
        /// <param name="filtering">The filtering configuration.</param>
        Task<IPagedList<SystemGroup>> FindGroupsAsync(string parentGroupName, PagingConstraints paging = null, FilteringConstraints<SystemGroup> filtering = null);

        /// <summary>
        /// Finds the group.
        /// </summary>
        /// <param name="parentGroupName">Name of the parent group.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="searchQuery">The search Query.</param>
        Task<SystemGroupDetails> FindGroupAsync(string parentGroupName, string groupName, string searchQuery = null);

        /// <summary>
        /// Gets the properties for a System (VM).
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="constraints">Constraints to get the properties.</param>
        Task<IDictionary<string, string>> GetPropertiesForSystemAsync(string systemId, GetPropertiesConstraints constraints);

        /// <summary>
        /// Creates or updates multiple systems.
        /// </summary>
        /// <param name="models">Systems to create or update.</param>
        /// <param name="updateTime">The optional DateTimeOffset timestamp to record as the system status change time.</param>
        Task<Result> CreateOrUpdateAsync(IEnumerable<Models.System> models, DateTimeOffset? updateTime = default);


        /// <summary>
        /// Gets the hosts associated with a system in the time interval.
        /// </summary>
        /// <param name="id">The system identifier.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<Models.System>> GetHostsForSystemAsync(string id, IInterval interval);

        /// <summary>
        /// Gets the hosts associated with a cluster system in the time interval.
        /// </summary>
        /// <param name="clusterSystemId">The cluster system identifier.</param>
        /// <param name="interval">Interval constraints.</param>
        Task<IList<Models.System>> GetHostsForClusterAsync(string clusterSystemId, IInterval interval);
    }
}
