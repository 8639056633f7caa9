/*
 * Declares asynchronous access to system profiles keyed by a string system id. A whole profile can
 * be listed, searched with paging, or found. Its CPU, instance, controller and disk parts can be
 * read, updated or deleted, with controllers and disks named within a system. Writes return a
 * Result.
 */
using Core;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Predictor.Models.Profile;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Predictor.Services
{
    public interface ISystemProfileService
    {
        Task<CpuProfile> GetCpuProfileAsync(string systemId);
        Task<IList<ControllerProfile>> GetControllerProfilesAsync(string systemId);
        Task<IList<DiskProfile>> GetDiskProfilesAsync(string systemId);
        Task<IList<SystemProfile>> GetAllSystemProfilesAsync();
        /// <summary>
        /// All three constraint parameters default to null, so the search can be called with no
        /// arguments.
        /// </summary>
        Task<IPagedList<SystemProfile>> FindSystemProfilesAsync(
            PagingConstraints paging = null, 
            FilteringConstraints<SystemProfile> filtering = null,
            SortingConstraints sorting = null);
        /// <summary>
        /// skipMerge defaults to false, so callers opt in to passing true.
        /// </summary>
        Task<SystemProfile> FindBySystemIdAsync(string systemId, bool skipMerge = false);
        /// <summary>
        /// This overload takes the system id with separate update objects for the CPU, the
        /// instance, a list of controllers and a list of disks.
        /// </summary>
        Task<Result> UpdateSystemProfileAsync(string systemId, UpdateCpuProfile cpuProfile, UpdateInstanceProfile instanceProfile, IList<UpdateControllerProfile> controllerProfiles, IList<UpdateDiskProfile> diskProfiles);
        Task<Result> DeleteSystemProfileAsync(string systemId);
        Task<Result> DeleteSystemCpuProfileAsync(string systemId);
        Task<Result> DeleteSystemControllerProfileAsync(string systemId, string name);
        Task<Result> DeleteSystemDiskProfileAsync(string systemId, string name);
        Task<ControllerProfile> GetControllerProfileAsync(string systemId, string name);
        Task<DiskProfile> GetDiskProfileAsync(string systemId, string name);
        Task<InstanceProfile> GetInstanceProfileAsync(string systemId);
        Task<Result> DeleteSystemInstanceProfileAsync(string systemId);
        /// <summary>
        /// This overload takes a whole SystemProfile instead of the separate update pieces.
        /// </summary>
        Task<Result> UpdateSystemProfileAsync(SystemProfile profile);
        /// <summary>
        /// params lets callers pass any number of system ids, including none, either as separate
        /// arguments or as one array. The result carries an int.
        /// </summary>
        Task<Result<int>> AutoAssignHardwareAsync(params string[] systemIds);
    }
}
