using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Profile;
using Predictor.Models.Profile;
using Shared.Services.Constraints;
using System.Collections.Generic;
using Core.Api.Controllers.Query;

namespace Predictor.Api.ViewModels.Profile
{
    /// <summary>
    /// Factory of view models for the api <see cref="ICpuProfilesController"/> and <see cref="IDiskProfilesController"/> implementation.
    /// </summary>
    public interface IProfileModelFactory
    {
        /// <summary>
        /// Creates a collection of view models from the specified profiles.
        /// </summary>
        /// <param name="profile">Model profile.</param>
        /// <param name="systemId">Id of the system</param>
        /// <returns>Created view model collection.</returns>
        CpuProfileViewModel Create(CpuProfile profile, string systemId);
        /// <summary>
        /// Creates a collection of view models from the specified controller profiles.
        /// </summary>
        /// <param name="profiles">Models representing controller profiles.</param>
        /// <param name="systemId">Id of the system</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<ControllerProfileViewModel> Create(IEnumerable<ControllerProfile> profiles, string systemId);
        /// <summary>
        /// Creates a collection of view models from the specified disks profiles.
        /// </summary>
        /// <param name="profiles">Models representing the disk profiles.</param>
        /// <param name="systemId">Id of the system</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<DiskProfileViewModel> Create(IEnumerable<DiskProfile> profiles, string systemId);
        /// <summary>
        /// Creates a collection of view models from the specified profiles.
        /// </summary>
        /// <param name="profiles">Models representing the profiles.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        IPagedResource Create(IPagedList<SystemProfile> profiles, GetSystemProfilesParameters parameters);
        /// <summary>
        /// Creates a view model from the specified profile.
        /// </summary>
        /// <param name="profile">Model representing the profile.</param>
        /// <returns>Created view model.</returns>
        SystemProfileViewModel Create(SystemProfile profile);
        /// <summary>
        /// Parses request filter parameters to generate an interval constraint.
        /// </summary>
        /// <param name="parameters">Parameters given by the request query.</param>
        /// <returns>Constraint to use for filtering.</returns>
        IInterval Parse(GetProfileParameters parameters);
        /// <summary>
        /// Parses request filter parameters to generate a filtering constraint.
        /// </summary>
        /// <param name="parameters">Parameters given by the request query.</param>
        /// <returns>Constraint to use for filtering.</returns>
        FilteringConstraints<SystemProfile> Parse(ISearchParameters parameters);
        /// <summary>
        /// Parses a sorting constraint.
        /// </summary>
        /// <param name="parameters">DTO to parse.</param>
        /// <returns>Sorting constraints.</returns>
        SortingConstraints Parse(ISortParameters parameters);

        /// <summary>
        /// Parses a given view model to an Cpu Profile model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>Profile</returns>
        UpdateCpuProfile Parse(EditCpuProfileInputViewModel viewModel);

        /// <summary>
        /// Parses a given view model to an Instance Profile model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>Profile</returns>
        UpdateInstanceProfile Parse(EditInstanceProfileInputViewModel viewModel);

        /// <summary>
        /// Gets a controller profile model from the specified view model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>Controller profile model.</returns>
        UpdateControllerProfile Parse(EditControllerProfileInputViewModel viewModel);

        /// <summary>
        ///  Gets a disk profile model from the specified view model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>Disk profile model.</returns>
        UpdateDiskProfile Parse(EditDiskProfileInputViewModel viewModel);

        /// <summary>
        /// Creates an controller profile view model from the specified controller profile and system id.
        /// </summary>
        /// <param name="profile">Profile of the controller.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        ControllerProfileViewModel Create(ControllerProfile profile, string systemId);
        /// <summary>
        /// Creates a disk profile view model from the specified disk profile and system id.
        /// </summary>
        /// <param name="profile">Profile of the disk.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        DiskProfileViewModel Create(DiskProfile profile, string systemId);
        /// <summary>
        ///  Gets a controller profile model from the specified view model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="name">Name of the controller.</param>
        /// <returns>Controller profile model.</returns>
        UpdateControllerProfile Parse(EditSingleControllerProfileInputViewModel viewModel, string name);
        /// <summary>
        ///  Gets a disk profile model from the specified view model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="name">Name of the disk.</param>
        /// <returns>Disk profile model.</returns>
        UpdateDiskProfile Parse(EditSingleDiskProfileInputViewModel viewModel, string name);

        /// <summary>
        /// Creates a Instance profile view model from the specified instance profile.
        /// </summary>
        /// <param name="profile">Profile of the instance.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <returns>Created view model.</returns>
        InstanceProfileViewModel Create(InstanceProfile profile, string systemId);
    }
}
