/*
 * Declares the contract for turning request parameters into query constraints and turning the
 * resulting systems, groups, settings and properties into view models or resource collections.
 * Each Parse overload pairs with a Create overload for the same kind of data.
 */
using System.Collections.Generic;
using Shared.Api.Controllers.Query;
using Shared.Models;
using Shared.Services;
using Shared.Services.Constraints;
using Core.Filtering;
using Core.Paging;
using Hal;

namespace Shared.Api.ViewModels.Systems
{
    /// <summary>
    /// Overloads differ only by argument types, so the parameters class passed in decides which
    /// constraint type Parse returns.
    /// </summary>
    public interface ISystemModelFactory
    {
        /// <summary>
        /// Parse query parameters into an abstract constraint object.
        /// </summary>
        IInterval Parse(GetVirtualMachineParameters parameters);

        /// <summary>
        /// Create system collection model.
        /// </summary>
        ResourceCollection<SystemViewModel> Create(IList<Shared.Models.System> systems, string systemId,
            GetVirtualMachineParameters parameters);

        /// <summary>
        /// Builds a single view model from an extended system, while the list overloads take plain
        /// systems.
        /// </summary>
        SystemViewModel Create(IExtendedSystem system);

        /// <summary>
        /// Takes the parameters that shaped the page along with the paged list itself.
        /// </summary>
        IPagedResource Create(IPagedList<Shared.Models.System> systems, SystemParameters parameters);

        FilteringConstraints<Shared.Models.System> Parse(SystemParameters parameters);

        VirtualMachineSettingsViewModel Create(VirtualMachineSettings settings, string systemId);

        IPagedResource Create(IPagedList<SystemGroup> groups, SystemGroupParameters parameters);

        SystemGroupDetailsViewModel Create(SystemGroupDetails result, string searchQuery);

        FilteringConstraints<SystemGroup> Parse(SystemGroupParameters parameters);

        /// <summary>
        /// Differs from the three-argument list overload by taking a group name instead of a system
        /// id and parameters.
        /// </summary>
        ResourceCollection<SystemViewModel> Create(IList<Shared.Models.System> systems, string groupName);

        /// <summary>
        /// Properties arrive as a string-to-string dictionary, paired with the system id they
        /// belong to.
        /// </summary>
        SystemPropertiesViewModel Create(IDictionary<string, string> properties, string systemId);

        GetPropertiesConstraints Parse(GetPropertiesParameters parameters);
    }
}
