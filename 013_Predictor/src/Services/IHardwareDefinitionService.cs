using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Core;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.Services
{
    /// <summary>
    /// CPU, controller, disk and instance definitions each get get-all, find-by-id, paged find,
    /// count, create, update and delete. All ids and counts are long.
    /// </summary>
    public interface IHardwareDefinitionService
    {
        Task<IList<CpuDefinition>> GetAllCpuDefinitionsAsync();
        Task<CpuDefinition> FindCpuDefinitionByIdAsync(long id);

        /// <summary>
        /// Paging, filtering and sorting all default to null.
        /// </summary>
        Task<IPagedList<CpuDefinition>> FindCpuDefinitionsAsync(PagingConstraints paging = null,
            FilteringConstraints<CpuDefinition> filtering = null, SortingConstraints sorting = null);

        Task<IList<ControllerDefinition>> GetAllControllerDefinitionsAsync();
        Task<ControllerDefinition> FindControllerDefinitionByIdAsync(long id);
        Task<IPagedList<ControllerDefinition>> FindControllerDefinitionsAsync(PagingConstraints paging = null,
            FilteringConstraints<ControllerDefinition> filtering = null, SortingConstraints sorting = null);

        Task<IList<DiskDefinition>> GetAllDiskDefinitionsAsync();
        Task<DiskDefinition> FindDiskDefinitionByIdAsync(long id);

        Task<IPagedList<DiskDefinition>> FindDiskDefinitionsAsync(PagingConstraints paging = null,
            FilteringConstraints<DiskDefinition> filtering = null, SortingConstraints sorting = null);

        /// <summary>
        /// Imports definitions from text supplied as a single string.
        /// </summary>
        Task<Result> ImportDefinitionsAsync(string contents);
        Task<Result> DeleteCpuDefinitionAsync(long id);
        Task<Result> DeleteControllerDefinitionAsync(long id);
        Task<Result> DeleteDiskDefinitionAsync(long id);
        Task<Result> CreateCpuDefinitionAsync(CpuDefinition definition);
        Task<Result> CreateControllerDefinitionAsync(ControllerDefinition definition);
        Task<Result> CreateDiskDefinitionAsync(DiskDefinition definition);
        Task<Result> UpdateCpuDefinitionAsync(CpuDefinition definition);
        Task<Result> UpdateControllerDefinitionAsync(ControllerDefinition definition);
        Task<Result> UpdateDiskDefinitionAsync(DiskDefinition definition);
        /// <summary>
        /// Counts are long, like the ids.
        /// </summary>
        Task<long> CountCpuDefinitionsAsync();
        Task<long> CountControllerDefinitionsAsync();
        Task<long> CountDiskDefinitionsAsync();

        Task<IList<InstanceDefinition>> GetAllInstanceDefinitionsAsync();
        Task<long> CountInstanceDefinitionsAsync();
        Task<InstanceDefinition> FindInstanceDefinitionByIdAsync(long id);
        Task<IPagedList<InstanceDefinition>> FindInstanceDefinitionsAsync(PagingConstraints paging = null,
            FilteringConstraints<InstanceDefinition> filtering = null, SortingConstraints sorting = null);
        /// <summary>
        /// This overload takes a LINQ filter expression and returns a plain list instead of a paged
        /// list.
        /// </summary>
        Task<IList<InstanceDefinition>> FindInstanceDefinitionsAsync(Expression<System.Func<InstanceDefinition, bool>> filter, SortingConstraints sorting = null);
        Task<Result> CreateInstanceDefinitionAsync(InstanceDefinition definition);
        Task<Result> UpdateInstanceDefinitionAsync(InstanceDefinition definition);
        Task<Result> DeleteInstanceDefinitionAsync(long id);

        /// <summary>
        /// Finds the CPU definition by the name discovered.
        /// Returns closest match if not found
        /// Returns null if no CPU hardware definition is found
        /// </summary>
        /// <returns>If found, the closest matching CPU Platform. Returns null if not found</returns>
        /// <param name="discovered">Discovered.</param>
        /// <param name="platform">Platform.</param>
        Task<CpuDefinition> FindCpuDefinitionByDiscoveredTypeAsync(DiscoveredCpu discovered, PlatformType platform);
        /// <summary>
        /// Finds the controller definition by name discovered.
        /// Returns closest match if not found
        /// Returns null if no Controller hardware definition is found
        /// </summary>
        /// <returns>If found, the closest matching Controller Platform. Otherwise returns null</returns>
        /// <param name="discovered">Discovered.</param>
        /// <param name="platform">Platform.</param>
        Task<ControllerDefinition> FindControllerDefinitionByDiscoveredTypeAsync(DiscoveredController discovered,
            PlatformType platform);
        /// <summary>
        /// Finds the disk definition by name discovered.
        /// Returns closest match if not found
        /// Returns null if no Disk hardware definition is found
        /// </summary>
        /// <returns>If found, the closest matching Disk Platform. Returns null if not found.</returns>
        /// <param name="discovered">Discovered.</param>
        /// <param name="platform">Platform.</param>
        Task<DiskDefinition> FindDiskDefinitionByDiscoveredTypeAsync(DiscoveredDisk discovered, PlatformType platform);
        /// <summary>
        /// The instance counterpart of the discovered-type lookups above, taking the same
        /// PlatformType.
        /// </summary>
        Task<InstanceDefinition> FindInstanceDefinitionByDiscoveredTypeAsync(DiscoveredInstance discovered, PlatformType platform);
    }
}
