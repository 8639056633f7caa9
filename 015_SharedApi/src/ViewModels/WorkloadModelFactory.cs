using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Configuration;
using Shared.Models;
using Shared.Services.Constraints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Api.ViewModels
{
    /// <summary>
    /// Builds workload-set and workload view models. Each self link repeats the caller's time
    /// window so following a link gives the same range.
    /// </summary>
    public class WorkloadModelFactory : IWorkloadModelFactory
    {
        #region Constructors

        public WorkloadModelFactory(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Create the models for <see cref="WorkloadSetViewModel"/>
        /// </summary>
        /// <param name="workloadSets">The collection of workload set items to create models for</param>
        /// <param name="systemId">The system id</param>
        /// <returns>The collection of <see cref="WorkloadSetViewModel"/></returns>
        public ResourceCollection<WorkloadSetViewModel> Create(IEnumerable<WorkloadSet> workloadSets, string systemId, WorkloadSetListParameters parameters)
        {
            if (workloadSets == null)
            {
                throw new ArgumentNullException(nameof(workloadSets));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var result = workloadSets
                .Select(x => Create(x, systemId, parameters))
                .ToResourceCollection(name: "WorkloadSets");
            // Only the list link carries include; item links carry just the time window.
            result.Links.Add(new Link(_urlHelper.Link("Shared.GetWorkloadSets", new { controller = "WorkloadSets", systemId = systemId, include = parameters.Include, startTime = parameters.StartTime, endTime = parameters.EndTime }), "self"));

            return result;
        }

        /// <summary>
        /// Create the model for <see cref="WorkloadSet"/>
        /// </summary>
        /// <param name="workloadSet">The workload set to create a model for</param>
        /// <param name="systemId">The system id</param>
        /// <returns>The <see cref="WorkloadSetViewModel"/></returns>
        public WorkloadSetViewModel Create(WorkloadSet workloadSet, string systemId, WorkloadSetParameters parameters)
        {
            if (workloadSet == null)
            {
                throw new ArgumentNullException(nameof(workloadSet));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            // A set without workloads keeps Workloads null, not an empty list.
            var viewModel = new WorkloadSetViewModel()
            {
                Name = workloadSet.Name,
                Workloads = workloadSet.Workloads?.Select(x => Create(x, systemId, workloadSet.Name, parameters)).ToList(),
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Shared.GetWorkloadSetByName", new { controller = "WorkloadSets", systemId = systemId, name = workloadSet.Name, startTime = parameters.StartTime, endTime = parameters.EndTime }), "self"),

                    new Link(_urlHelper.Link("Shared.GetWorkloadsForSet", new { controller = "Workloads", systemId = systemId, workloadSetName = workloadSet.Name, startTime = parameters.StartTime, endTime = parameters.EndTime }), "Workloads")
                }
            };

            return viewModel;
        }

        /// <summary>
        /// Create the models for <see cref="WorkloadViewModel"/> belonging to a workload set
        /// </summary>
        /// <param name="workloads">The collection of workload items to create models for</param>
        /// <param name="systemId">The system id</param>
        /// <param name="workloadSetName">The name of the workload set to which the workloads belong</param>
        /// <returns>The collection of <see cref="WorkloadViewModel"/></returns>
        public ResourceCollection<WorkloadViewModel> Create(IEnumerable<Workload> workloads, string systemId, string workloadSetName, ITimeIntervalParameters parameters)
        {
            if (workloads == null)
            {
                throw new ArgumentNullException(nameof(workloads));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(workloadSetName))
            {
                throw new ArgumentNullException(nameof(workloadSetName));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var result = workloads
                .Select(x => Create(x, systemId, workloadSetName, parameters))
                .ToResourceCollection(name: "Workloads");
            result.Links.Add(new Link(_urlHelper.Link("Shared.GetWorkloadsForSet", new { controller = "Workloads", systemId = systemId, workloadSetName = workloadSetName, startTime = parameters.StartTime, endTime = parameters.EndTime }), "self"));

            return result;
        }

        /// <summary>
        /// Create the model for <see cref="Workload"/> in a workload set
        /// </summary>
        /// <param name="workload">The workload to create a model for</param>
        /// <param name="systemId">The system id</param>
        /// <param name="workloadSetName">The name of the workload set to which the workload belongs</param>
        /// <returns>The <see cref="WorkloadViewModel"/></returns>
        public WorkloadViewModel Create(Workload workload, string systemId, string workloadSetName, ITimeIntervalParameters parameters)
        {
            if (workload == null)
            {
                throw new ArgumentNullException(nameof(workload));
            }

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(workloadSetName))
            {
                throw new ArgumentNullException(nameof(workloadSetName));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            var viewModel = new WorkloadViewModel()
            {
                Name = workload.Name,
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Shared.GetWorkloadByName", new { controller = "Workloads", name = workload.Name, systemId = systemId, workloadSetName = workloadSetName, startTime = parameters.StartTime, endTime = parameters.EndTime }), "self")
                }
            };

            return viewModel;
        }

        /// <summary>
        /// Parses time interval parameters into a constraints object.
        /// </summary>
        /// <param name="parameters">The parameters to parse</param>
        /// <returns>The constraints</returns>
        public IInterval Parse(ITimeIntervalParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (parameters.StartTime == null)
            {
                // The names are given as plain strings because they are properties of parameters,
                // not arguments.
                throw new ArgumentNullException("StartTime");
            }

            if (parameters.EndTime == null)
            {
                throw new ArgumentNullException("EndTime");
            }

            return new TimeInterval
            {
                StartTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.StartTime.Value),
                EndTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EndTime.Value)
            };
        }

        #endregion Methods

        #region Variables

        private readonly IUrlHelper _urlHelper;

        #endregion Variables
    }
}
