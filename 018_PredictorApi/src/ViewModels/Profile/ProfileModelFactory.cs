using System;
using System.Collections.Generic;
using System.Linq;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Core.Api.Controllers.Query;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Predictor.Api.Controllers.Query;
using Predictor.Models.Profile;
using Predictor.Api.ViewModels.Hardware;
using Shared.Services.Constraints;
using AutoMapper;

namespace Predictor.Api.ViewModels.Profile
{
    /// <summary>
    /// Constructs hypermedia view models and object models for system profiles.
    /// </summary>
    public class ProfileModelFactory : IProfileModelFactory
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IHardwareModelFactory _hardwareFactory;
        private readonly IMapper _mapper;
        private readonly IFilterParser _filterParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileModelFactory"/> class.
        /// </summary>
        /// <param name="urlHelper">An Implementation of the <see cref="IUrlHelper"/> interface used to construct self links.</param>
        /// <param name="hardwareFactory">The factory used to create hardware view models.</param>
        /// <param name="mapper">The mapper used to map object model to view model properties.</param>
        /// <param name="filterParser">The parser used to parse the object model filter constraint.</param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="urlHelper"/> is <c>null</c>.<br />
        /// -or-<br />
        /// If <paramref name="hardwareFactory"/> is <c>null</c>.<br />
        /// -or-<br />
        /// If <paramref name="mapper"/> is <c>null</c>.<br />
        /// -or-<br />
        /// If <paramref name="filterParser"/> is <c>null</c>.
        /// </exception>
        public ProfileModelFactory(IUrlHelper urlHelper, IHardwareModelFactory hardwareFactory, IMapper mapper, IFilterParser filterParser)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _hardwareFactory = hardwareFactory ?? throw new ArgumentNullException(nameof(hardwareFactory));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _filterParser = filterParser ?? throw new ArgumentNullException(nameof(filterParser));
        }

        /// <summary>
        /// Creates a <see cref="CpuProfileViewModel"/> that displays information regarding a given CPU profile at a given system.
        /// </summary>
        /// <param name="profile">The CPU profile information that is displayed according to the new HAL Resourcea created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profile" /> applies to.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="profile" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="systemId" /> is <c>null</c> or an empty string.</exception>
        /// <returns>A new CPU profile view model.</returns>
        public CpuProfileViewModel Create(CpuProfile profile, string systemId)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            // Definition and Discovered are optional and stay null when absent. The hardware
            // factory is called only for a present Definition. The self link is keyed by systemId,
            // not by any id on the profile.
            var rep = new CpuProfileViewModel
            {
                Definition = profile.Definition == null ? null : _hardwareFactory.Create(profile.Definition),
                DiscoveredType = profile.Discovered == null ? null : new DiscoveredCpuTypeViewModel { Name = profile.Discovered.Name, Threads = profile.Discovered.Threads, TotalCores = profile.Discovered.TotalCores, MHz = profile.Discovered.MHz },
                Links = new List<Link> { new Link(_urlHelper.Link("Predictor.GetCpuProfile", new { Profile = systemId }), Hal.Constants.HalSelfLinkName) }
            };

            return rep;
        }

        /// <summary>
        /// Creates a <see cref="InstanceProfileViewModel"/> that displays information regarding a given instance profile at a given system.
        /// </summary>
        /// <param name="profile">The instance profile information that is displayed according to the new HAL Resource created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profile" /> applies to.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="profile" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="systemId" /> is <c>null</c> or an empty string.</exception>
        /// <returns>A new instance profile view model.</returns>
        public InstanceProfileViewModel Create(InstanceProfile profile, string systemId)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var rep = new InstanceProfileViewModel
            {
                Definition = profile.Definition == null ? null : _hardwareFactory.Create(profile.Definition),
                DiscoveredType = profile.Discovered == null ? null : new DiscoveredInstanceTypeViewModel { Type = profile.Discovered.Type },
                Links = new List<Link> { new Link(_urlHelper.Link("Predictor.GetInstanceProfile", new { Profile = systemId }), Hal.Constants.HalSelfLinkName) }
            };
            return rep;
        }

        /// <summary>
        /// Creates a <see cref="ResourceCollection{TEmbeddable, TLink}"/> of <see cref="ControllerProfileViewModel"/>s that displays information regarding a given system's controller profile collection.
        /// </summary>
        /// <param name="profiles">The controller profile information that is displayed according to the new HAL Resource created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profiles" /> collection applies to.</param>
        /// <returns>A new resource refresenting a collection of controller profile view models.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="profiles" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="systemId"/> is <c>null</c> or an empty string.</exception>
        public ResourceCollection<ControllerProfileViewModel> Create(IEnumerable<ControllerProfile> profiles, string systemId)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            // The single-item overload uses Name as the Controller route value of its self link.
            // Profiles with a null or empty Name are dropped here, before that runs. An empty
            // input still yields an empty collection with its self link.
            var rep = profiles.Where(x => !string.IsNullOrEmpty(x.Name)).Select(x => Create(x, systemId)).ToResourceCollection(name: "Controllers");
            rep.Links.Add(new Link(_urlHelper.Link("Predictor.GetControllerProfiles", new { Profile = systemId }), Hal.Constants.HalSelfLinkName));

            return rep;
        }

        /// <summary>
        /// Creates a <see cref="ControllerProfileViewModel"/> that displays information regarding a given controller profile at a given system.
        /// </summary>
        /// <param name="profile">The controller profile information that is displayed according to the new HAL Resource created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profile" /> applies to.</param>
        /// <returns>A new controller profile view model.</returns>
        public ControllerProfileViewModel Create(ControllerProfile profile, string systemId)
        {
            // No argument checks here: a null profile throws NullReferenceException on first
            // access, and systemId is used as given. The collection overload validates systemId
            // before calling this.
            var rep = new ControllerProfileViewModel
            {
                Definition = profile.Definition == null ? null : _hardwareFactory.Create(profile.Definition),
                DiscoveredType = profile.Discovered == null ? null : new DiscoveredControllerTypeViewModel { Name = profile.Discovered.Name},
                Name = profile.Name,
                Servers = profile.Servers,
                Links = new List<Link> { new Link(_urlHelper.Link("Predictor.GetControllerProfile", new { Profile = systemId, Controller = profile.Name }), Hal.Constants.HalSelfLinkName) }
            };

            return rep;
        }

        /// <summary>
        /// Creates a <see cref="ResourceCollection{TEmbeddable, TLink}"/> of <see cref="DiskProfileViewModel"/>s that displays information regarding a given system's disk profile collection.
        /// </summary>
        /// <param name="profiles">The disk profile information that is displayed according to the new HAL Resource created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profiles" /> collection applies to.</param>
        /// <returns>A new resource refresenting a collection of disk profile view models.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="profiles" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="systemId"/> is <c>null</c> or an empty string.</exception>
        public ResourceCollection<DiskProfileViewModel> Create(IEnumerable<DiskProfile> profiles, string systemId)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            // Unlike controllers, disk profiles are not filtered by Name before they are built.
            var rep = profiles.Select(x => Create(x, systemId)).ToResourceCollection(name: "Disks");
            rep.Links.Add(new Link(_urlHelper.Link("Predictor.GetDiskProfiles", new { Profile = systemId }), Hal.Constants.HalSelfLinkName));

            return rep;
        }

        /// <summary>
        /// Creates a <see cref="DiskProfileViewModel"/> that displays information regarding a given disk profile at a given system.
        /// </summary>
        /// <param name="profile">The disk profile information that is displayed according to the new HAL Resource created.</param>
        /// <param name="systemId">The unique identifier of the system the <paramref name="profile" /> applies to.</param>
        /// <returns>A new disk profile view model.</returns>
        public DiskProfileViewModel Create(DiskProfile profile, string systemId)
        {
            // Same rules as the controller overload: nothing is checked, and Name becomes the Disk
            // route value of the self link.
            var rep = new DiskProfileViewModel
            {
                Definition = profile.Definition == null ? null : _hardwareFactory.Create(profile.Definition),
                DiscoveredType = profile.Discovered == null ? null : new DiscoveredDiskTypeViewModel { Name = profile.Discovered.Name },
                Name = profile.Name,
                Servers = profile.Servers,
                Links = new List<Link> { new Link(_urlHelper.Link("Predictor.GetDiskProfile", new { Profile = systemId, Disk = profile.Name }), Hal.Constants.HalSelfLinkName) }
            };

            return rep;
        } 

        /// <summary>
        /// Parses a given EditSingleControllerInputViewModel  into a disk controller profile to update.
        /// </summary>
        /// <param name="viewModel">The disk controller profile to parse into an UpdateControllerProfile.</param>
        /// <param name="name">The name of the disk controller together with name so that it can be used as an TUniqueIdentifier in an profile.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="viewModel" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="name"/> is <c>null</c> or an empty string.</exception>
        /// <returns>A new disk controller update profiel from a view model.</returns>
        public UpdateControllerProfile Parse(EditSingleControllerProfileInputViewModel viewModel, string name)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // A missing Definition becomes the default of its value type, so the update carries no
            // separate marker for absence. Name comes from the name argument, not the view model,
            // so the update keeps the identifier the item was addressed by.
            return new UpdateControllerProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType),
                Name = name,
                Servers = viewModel.Servers
            };
        }

        /// <summary>
        /// Parses a given EditSingleDiskProfileInputViewModel  into a disk profile to update.
        /// </summary>
        /// <param name="viewModel">The disk profile to parse into an UpdateDiskProfile.</param>
        /// <param name="name">The name of the disk together with name so that it can be used as an TUniqueIdentifier in an profile.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="viewModel" /> is <c>null</c>.<br />-or-<br />
        /// If <paramref name="name"/> is <c>null</c> or an empty string.</exception>
        /// <returns>A new disk profile update profile from a view model.</returns>
        public UpdateDiskProfile Parse(EditSingleDiskProfileInputViewModel viewModel, string name)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Same rules as the controller overload: Definition falls back to its type's default,
            // and Name comes from the argument.
            return new UpdateDiskProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType),
                Name = name,
                Servers = viewModel.Servers
            };
        }

        /// <summary>
        /// Creates a view model representation of a paged list of system profiles within the range of a given sub set <paramref name="profiles"/>.
        /// </summary>
        /// <param name="profiles">The sub set collection of system profiles.</param>
        /// <param name="parameters">The parameters describing the current request used to construct the links of the view model.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="profiles"/> is <c>null</c>.
        /// -or-<br />
        /// If <paramref name="parameters"/> is <c>null</c>.</exception>
        /// <returns>The view model representation of <paramref name="profiles"/> with Links to all pages of the collection and relevant sub resources.</returns>
        public IPagedResource Create(IPagedList<SystemProfile> profiles, GetSystemProfilesParameters parameters)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Total, Page and PageSize come from the paged list itself, not from counting the
            // mapped items. Any Links the mapper set are replaced by a self link keyed by the
            // system's Id.
            var rep = profiles.Select(x =>
            {
                var resource = _mapper.Map<SystemProfileOverviewViewModel>(x);
                resource.Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Predictor.GetSystemProfile", new { Profile = x.System.Id }), Hal.Constants.HalSelfLinkName)
                };

                return resource;
            }).ToPagedResourceCollection(total: profiles.Total, page: profiles.Page, pageSize: profiles.PageSize, name: "Profiles");

            // This replaces any links the paged collection already held. Every link repeats Sort
            // and SearchQuery, so paging keeps the same filter and order. Each link takes Page and
            // PageSize from the paged list, not from the request. Previous and Next are always
            // present; on the first or last page their href is null rather than the link being
            // left out. With no results TotalPages is 0, so Last falls back to page 1 and equals
            // First.
            rep.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Predictor.GetAllSystemProfiles", new { Controller = "Profile", PageSize = profiles.PageSize, Page = profiles.Page, SearchQuery = parameters.SearchQuery, Sort = parameters.Sort }), Hal.Constants.HalSelfLinkName),
                new Link(_urlHelper.Link("Predictor.GetAllSystemProfiles", new { Controller = "Profile", Sort = parameters.Sort, PageSize = profiles.PageSize, Page = 1, SearchQuery = parameters.SearchQuery }), "first"),
                new Link(profiles.HasPreviousPage ? _urlHelper.Link("Predictor.GetAllSystemProfiles", new { Controller = "Profile", Sort = parameters.Sort, PageSize = profiles.PageSize, Page = profiles.Page - 1, SearchQuery = parameters.SearchQuery }) : null, Hal.Constants.HalPreviousLinkName),
                new Link(profiles.HasNextPage ? _urlHelper.Link("Predictor.GetAllSystemProfiles", new { Controller = "Profile", Sort = parameters.Sort, PageSize = profiles.PageSize, Page = profiles.Page + 1, SearchQuery = parameters.SearchQuery }) : null, Hal.Constants.HalNextLinkName),
                new Link(_urlHelper.Link("Predictor.GetAllSystemProfiles", new { Controller = "Profile", Sort = parameters.Sort, PageSize = profiles.PageSize, Page = profiles.TotalPages > 0 ? profiles.TotalPages : 1, SearchQuery = parameters.SearchQuery }), Hal.Constants.HalLastLinkName)
            };

            return rep;
        }

        /// <summary>
        /// Creates a <see cref="SystemProfileViewModel"/> that displays information regarding a given system profile.
        /// </summary>
        /// <param name="profile">The profile information that is displayed according to the new HAL Resource created.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="profile" /> is <c>null</c>.</exception>
        /// <exception cref="NotSupportedException">If <paramref name="profile" /> is not of type <see cref="PhysicalSystemProfile"/> or <see cref="CloudSystemProfile"/>.</exception>
        /// <returns>A new system profile view model.</returns>
        public SystemProfileViewModel Create(SystemProfile profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }

            // Dispatch is on runtime type. Only these two subclasses are handled, and any other
            // type reaches the NotSupportedException below. Controllers and Disks go through the
            // collection overloads, which throw ArgumentNullException if either list is null. Cpu
            // may be null and then stays null, but the Cpu link is still emitted.
            if (profile is PhysicalSystemProfile phys)
            {
                // LastModified is sent as Unix milliseconds, or null when unset. This is the same
                // unit the time interval parser reads back.
                var res = new PhysicalSystemProfileViewModel
                {
                    Id = phys.System.Id,
                    Name = phys.System.Name,
                    LastModified = phys.LastModified?.ToUnixTimeMilliseconds(),
                    Cpu = phys.Cpu == null ? null : Create(phys.Cpu, phys.System.Id),
                    Controllers = Create(phys.Controllers, phys.System.Id),
                    Disks = Create(phys.Disks, phys.System.Id),
                    Links = new List<Link>
                    {
                        new Link(_urlHelper.Link("Predictor.GetSystemProfile", new { Profile = profile.System.Id }), Hal.Constants.HalSelfLinkName),
                        new Link(_urlHelper.Link("Predictor.GetCpuProfile", new { Profile = profile.System.Id }), "Cpu"),
                        new Link(_urlHelper.Link("Predictor.GetControllerProfiles", new { Profile = profile.System.Id }), "Controller"),
                        new Link(_urlHelper.Link("Predictor.GetDiskProfiles", new { Profile = profile.System.Id }), "Disk")
                    }
                };

                return res;
            }

            // Cloud profiles carry an Instance instead of a CPU and have no controllers, so they
            // get no Controller link.
            if (profile is CloudSystemProfile cloud)
            {
                var res = new CloudSystemProfileViewModel
                {
                    Id = cloud.System.Id,
                    Name = cloud.System.Name,
                    LastModified = cloud.LastModified?.ToUnixTimeMilliseconds(),
                    Instance = cloud.Instance == null ? null : Create(cloud.Instance, cloud.System.Id),
                    Disks = Create(cloud.Disks, cloud.System.Id),
                    Links = new List<Link>
                    {
                        new Link(_urlHelper.Link("Predictor.GetSystemProfile", new { Profile = profile.System.Id }), Hal.Constants.HalSelfLinkName),
                        new Link(_urlHelper.Link("Predictor.GetInstanceProfile", new { Profile = profile.System.Id }), "Instance"),
                        new Link(_urlHelper.Link("Predictor.GetDiskProfiles", new { Profile = profile.System.Id }), "Disk")
                    }
                };

                return res;
            }

            throw new NotSupportedException($"System profile type '{profile.GetType().Name}' is not supported.");
        }

        /// <summary>
        /// Parses the given <paramref name="parameters"/> into a <see cref="IInterval"/> that can be used to filter a given collection of resources within that time interval.
        /// </summary>
        /// <param name="parameters">The parameters of the request that contains the intended start and end time to parse.</param>
        /// <returns>The parsed interval as a new <see cref="TimeInterval"/> instance.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="parameters"/> is <c>null</c>.<br />-or-<br />If <paramref name="parameters.StartTime" /> is <c>null</c>.<br />-or-<br />If <paramref name="parameters.EndTime" /> is <c>null</c>.</exception>
        public IInterval Parse(GetProfileParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            // nameof(parameters.StartTime) yields only StartTime as the parameter name in the
            // exception.
            if (parameters.StartTime == null)
            {
                throw new ArgumentNullException(nameof(parameters.StartTime));
            }
            if (parameters.EndTime == null)
            {
                throw new ArgumentNullException(nameof(parameters.EndTime));
            }
            
            // Inputs are Unix milliseconds and become UTC offsets; for example, 0 is 1970-01-01
            // 00:00:00 +00:00. Values outside what DateTimeOffset can represent throw
            // ArgumentOutOfRangeException.
            var res = new TimeInterval
            {
                StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value)
            };


            return res;
        }

        /// <summary>
        /// Parses the given filter <paramref name="parameters"/> into a <see cref="FilteringConstraints{TObject}" /> between <see cref="SystemProfile"/>s that can be used to filter a given collection of profiles according to the constraints.
        /// </summary>
        /// <param name="parameters">The parameters of the request that contains the search query, which is a sequence of filter expressions to parse.</param>
        /// <returns>The parsed filter constraints as a new <see cref="FilteringConstraints{TObject}" /> instance or <c>null</c> if the given <paramref name="parameters" /> search query is <c>null</c> or an empty <see cref="string"/>.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="parameters"/> is <c>null</c>.</exception>
        public FilteringConstraints<SystemProfile> Parse(ISearchParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            // A missing query gives null, not an empty constraint set.
            if (string.IsNullOrEmpty(parameters.SearchQuery))
            {
                return null;
            }

            // The search text is not parsed as filter expressions. The whole text becomes the
            // value of one Name constraint, written against the overview view model and turned
            // into a SystemProfile constraint by the parser. For example, SearchQuery db01 yields
            // the expression Name=@db01.
            return _filterParser.Parse<SystemProfileOverviewViewModel, SystemProfile>($"Name=@{parameters.SearchQuery}");
        }

        /// <summary>
        /// Parses the given sort <paramref name="parameters"/> into a <see cref="SortingConstraints" /> that can be used to sort a given collection of system profiles according to the sorting properties and order of presence in the current request.
        /// </summary>
        /// <param name="parameters">The parameters of the request that contains the search query, that is a sequence of sort expressions to parse.</param>
        /// <returns>The parsed sort constraints as a new <see cref="SortingConstraints" /> instance or <c>null</c> if the given <paramref name="parameters" /> sort expression is <c>null</c> or empty.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="parameters"/> is <c>null</c>.</exception>
        public SortingConstraints Parse(ISortParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Sort text is trimmed before parsing. A null or empty value gives null instead of
            // empty constraints.
            var res = string.IsNullOrEmpty(parameters.Sort) ? null : new SortingConstraints(parameters.Sort.Trim());

            // Matching ignores case, so name, Name and NAME all become System.Name. Each matching
            // entry is renamed in place and keeps its position in the sort order.
            if (res != null)
            {
                // Model concrete property 'Name' is actually part of complex property 'System' in SystemProfile, so replace all occurrences
                foreach (var sortingProperty in res.Properties.Where(x => x.Name.Equals("Name", StringComparison.OrdinalIgnoreCase)))
                {
                    sortingProperty.Name = "System.Name";
                }
                // Model concrete property 'Id' is actually part of complex property 'System' in SystemProfile, so replace all occurrences
                foreach (var sortingProperty in res.Properties.Where(x => x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)))
                {
                    sortingProperty.Name = "System.Id";
                }
            }

            return res;
        }

        /// <summary>
        /// Parses the given view model <paramref name="viewModel" /> into a corresponding hardware profile object model.
        /// </summary>
        /// <param name="viewModel">The view model to parse into object model.</param>
        /// <returns>Parsed update object model representation of the <paramref name="viewModel" />.</returns>
        /// <remarks>
        /// If the given <paramref name="viewModel" /> is <c>null</c> the parse will return <c>null</c> without parsing other input.
        /// </remarks>
        public UpdateCpuProfile Parse(EditCpuProfileInputViewModel viewModel)
        {
            // A null view model gives null rather than throwing, unlike the single-item overloads
            // that take a name.
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateCpuProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType)
            };

            return res;
        }

        /// <summary>
        /// Parses the given discovered CPU type.
        /// </summary>
        /// <param name="viewModel">The discovered CPU type to parse.</param>
        /// <returns>The parsed discovered CPU type as an update CPU profile discovered type object model.</returns>
        private UpdateCpuProfileDiscoveredType Parse(DiscoveredCpuTypeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateCpuProfileDiscoveredType
            {
                Name = viewModel.Name,
                TotalCores = viewModel.TotalCores,
                Threads = viewModel.Threads,
                MHz = viewModel.MHz
            };

            return res;
        }

        /// <summary>
        /// Parses the given view model <paramref name="viewModel" /> into a corresponding instance profile object model.
        /// </summary>
        /// <param name="viewModel">The view model to parse into object model.</param>
        /// <returns>Parsed update object model representation of the <paramref name="viewModel" />.</returns>
        /// <remarks>
        /// If the given <paramref name="viewModel" /> is <c>null</c> the parse will return <c>null</c> without parsing other input.
        /// </remarks>
        public UpdateInstanceProfile Parse(EditInstanceProfileInputViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateInstanceProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType)
            };

            return res;
        }

        /// <summary>
        /// Parses the given discovered instance type.
        /// </summary>
        /// <param name="viewModel">The discovered instance type to parse.</param>
        /// <returns>The parsed discovered instance type as a discovered object model.</returns>
        private DiscoveredInstance Parse(DiscoveredInstanceTypeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new DiscoveredInstance
            {
                Type = viewModel.Type
            };

            return res;
        }

        /// <summary>
        /// Parses the given view model <paramref name="viewModel" /> into a corresponding controller profile object model.
        /// </summary>
        /// <param name="viewModel">The view model to parse into object model.</param>
        /// <returns>Parsed update object model representation of the <paramref name="viewModel" />.</returns>
        /// <remarks>
        /// If the given <paramref name="viewModel" /> is <c>null</c> the parse will return <c>null</c> without parsing other input.
        /// </remarks>
        public UpdateControllerProfile Parse(EditControllerProfileInputViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            // Unlike the overload that takes a name argument, Name here comes from the view model
            // and may be null. Definition falls back to its type's default as in the other
            // overloads.
            var res = new UpdateControllerProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType),
                Name = viewModel.Name,
                Servers = viewModel.Servers
            };

            return res;
        }

        /// <summary>
        /// Parses the given discovered controller type.
        /// </summary>
        /// <param name="viewModel">The discovered controller type to parse.</param>
        /// <returns>The parsed discovered controller type as an update controller profile discovered type object model.</returns>
        private UpdateControllerProfileDiscoveredType Parse(DiscoveredControllerTypeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateControllerProfileDiscoveredType
            {
                Name = viewModel.Name
            };

            return res;
        }

        /// <summary>
        /// Parses the given discovered disk type.
        /// </summary>
        /// <param name="viewModel">The discovered disk type to parse.</param>
        /// <returns>The parsed discovered disk type as an update disk profile discovered type object model.</returns>
        private UpdateDiskProfileDiscoveredType Parse(DiscoveredDiskTypeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateDiskProfileDiscoveredType
            {
                Name = viewModel.Name
            };

            return res;
        }

        /// <summary>
        /// Parses the given view model <paramref name="viewModel" /> into a corresponding disk profile object model.
        /// </summary>
        /// <param name="viewModel">The view model to parse into object model.</param>
        /// <returns>Parsed update object model representation of the <paramref name="viewModel" />.</returns>
        /// <remarks>
        /// If the given <paramref name="viewModel" /> is <c>null</c> the parse will return <c>null</c> without parsing other input.
        /// </remarks>
        public UpdateDiskProfile Parse(EditDiskProfileInputViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var res = new UpdateDiskProfile
            {
                DefinitionId = viewModel.Definition.GetValueOrDefault(),
                Discovered = Parse(viewModel.DiscoveredType),
                Name = viewModel.Name,
                Servers = viewModel.Servers
            };

            return res;
        }
    }
}
