/*
 * Builds the HAL view models the API returns for systems, speedup factors and default time
 * periods, and gives each one hypermedia links built from named routes. Every Create overload
 * checks its input for null, then builds or maps the model and adds a self link plus any related
 * links. Collection overloads wrap their items with ToResourceCollection under a relation name,
 * then add one self link for the whole collection. The job-scoped collection overload calls the
 * single job-scoped overload for each system, so item links and the collection link share one
 * jobId.
 */
using Predictor.Api.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Predictor.Api.Controllers.Query;
using Predictor.Models;
using Predictor.Models.Hardware;
using Shared.Api.ViewModels.Systems;
using Sys = Shared.Models;

namespace Predictor.Api.ViewModels.Systems
{
    public class SystemModelFactory : ISystemModelFactory
    {
        readonly IUrlHelper _urlHelper;
        readonly IMapper _mapper;

        /// <summary>
        /// Both dependencies are required and are checked here, so no Create overload has to
        /// recheck them; a null argument fails at construction.
        /// </summary>
        public SystemModelFactory(IUrlHelper urlHelper, IMapper mapper)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

        }

        /// <summary>
        /// Maps a system outside any job; the self link is the shared API's route of the system.
        /// </summary>
        public SystemViewModel Create(Shared.Models.ISystem system, bool includeDetail = true)
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            // AutoMapper copies the model fields, and the next statement replaces Links with a new
            // list, so any links the mapping produced are dropped.
            var res = _mapper.Map<SystemViewModel>(system);

            // The self link uses the literal route name "Shared.GetSystemById" rather than a
            // RouteConstants entry.
            res.Links = new List<Link>
            {
                new Link(_urlHelper.Link("Shared.GetSystemById", new { controller = "Systems", id = system.Id }), Hal.Constants.HalSelfLinkName)
            };

            // With includeDetail false the result carries only the self link; with true it gains
            // the groups and default-time-period links as well.
            if (includeDetail)
            {
                res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetGroups, new { controller = "Groups", systemId = system.Id }), PredictorRelType.Groups));
                res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetDefaultTimePeriod, new { controller = "Systems", id = system.Id }), PredictorRelType.DefaultTimePeriod));
            }

            return res;
        }
        public ResourceCollection<SpeedupFactorPlatformViewModel> Create(System.Collections.Generic.IList<PlatformType> platforms)
        {
            if (platforms == null)
            {
                throw new ArgumentNullException(nameof(platforms));
            }

            // Items keep the order of the input list, and each platform links to its own
            // speedup-factor route, the same route the collection built for that platform uses as
            // its self link.
            var res = platforms
                .Select(x => new SpeedupFactorPlatformViewModel
                {
                    Platform = x,
                    Links = new List<Link> { new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorsForPlatform, new { controller = "SpeedupFactors", platform = x }), Hal.Constants.HalSelfLinkName) }
                })
                .ToResourceCollection(PredictorRelType.Platforms);

            // The collection-level self link is added after the items are wrapped and points at
            // the list of all platforms.
            res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorPlatforms, new { controller = "SpeedupFactors" }), Hal.Constants.HalSelfLinkName));

            return res;
        }

        public Hal.ResourceCollection<SystemViewModel> Create(System.Collections.Generic.IEnumerable<Sys.System> systems, int jobId)
        {
            if (systems == null)
            {
                throw new ArgumentNullException(nameof(systems));
            }

            // Overload resolution picks Create(Sys.System, int) here, because an int cannot
            // convert to the bool parameter of the ISystem overload.
            var res = systems.Select(x => Create(x, jobId)).ToResourceCollection(PredictorRelType.Systems);
            res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetSystemsByJobId, new { controller = "Systems", jobId = jobId }), Hal.Constants.HalSelfLinkName));

            return res;
        }

        public SystemViewModel Create(Sys.System system, int jobId)
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }

            var res = _mapper.Map<SystemViewModel>(system);

            // All five links carry the same jobId and system id; for example, jobId 7 and system
            // "A" give route values jobId=7 with id or systemId "A" on each route.
            res.Links = new List<Link>
            {
                new Link(_urlHelper.Link(RouteConstants.GetSystemByIdForJob, new { controller = "Systems", jobId, id = system.Id }), Hal.Constants.HalSelfLinkName),
                new Link(_urlHelper.Link(RouteConstants.GetRiskByIdForSystem, new { controller = "WorkloadResults", jobId, systemId = system.Id }), PredictorRelType.Risk),
                new Link(_urlHelper.Link(RouteConstants.GetThroughputByIdForSystem, new { controller = "WorkloadResults", jobId, systemId = system.Id }), PredictorRelType.Throughput),
                new Link(_urlHelper.Link(RouteConstants.GetWorkloadResults, new { controller = "Workloads", jobId, systemId = system.Id }), PredictorRelType.Workloads),
                new Link(_urlHelper.Link(RouteConstants.GetResultGroups, new { controller = "Groups", jobId, systemId = system.Id }), PredictorRelType.Groups)
            };

            return res;
        }

        public ResourceCollection<SpeedupFactorThreadViewModel> Create(System.Collections.Generic.IReadOnlyDictionary<int, System.Collections.Generic.IReadOnlyList<decimal>> factors, PlatformType platform)
        {
            if (factors == null)
            {
                throw new ArgumentNullException(nameof(factors));
            }

            // Sorting by key makes threads-per-core values come out ascending (for example 1, 2,
            // 4), whatever order the dictionary enumerates in.
            var res = factors
                .OrderBy(x => x.Key)
                .Select(x => new SpeedupFactorThreadViewModel
                {
                    ThreadsPerCore = x.Key,
                    SpeedupFactors = x.Value.ToList(),
                    Links = new List<Link> { new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorsForPlatformAndThreads, new { controller = "Threads", platform, threadsPerCore = x.Key }), Hal.Constants.HalSelfLinkName) }
                })
                .ToResourceCollection(PredictorRelType.SpeedupFactors);

            // The self link matches the per-platform link built by the platform-list overload, so
            // the two resources point at each other consistently.
            res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorsForPlatform, new { controller = "SpeedupFactors", platform }), Hal.Constants.HalSelfLinkName));

            return res;
        }

        public ResourceCollection<SpeedupFactorThreadOverviewViewModel> Create(System.Collections.Generic.IEnumerable<int> threads, PlatformType platform)
        {
            if (threads == null)
            {
                throw new ArgumentNullException(nameof(threads));
            }

            // Unlike the dictionary overload, thread counts are not sorted here; they keep the
            // input order.
            var res = threads
                .Select(x => new SpeedupFactorThreadOverviewViewModel
                {
                    ThreadsPerCore = x,
                    Links = new List<Link> { new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorsForPlatformAndThreads, new { controller = "Threads", platform, threadsPerCore = x }), Hal.Constants.HalSelfLinkName) }
                })
                .ToResourceCollection(PredictorRelType.Threads);

            res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorThreadsForPlatform, new { controller = "Threads", platform }), Hal.Constants.HalSelfLinkName));

            return res;
        }

        public ResourceCollection<decimal> Create(System.Collections.Generic.IReadOnlyList<decimal> factors, PlatformType platform, int threadsPerCore)
        {
            if (factors == null)
            {
                throw new ArgumentNullException(nameof(factors));
            }
            // The decimals go into the collection as they are, with no per-item links; only the
            // collection self link is added below.
            var res = factors.ToResourceCollection(PredictorRelType.SpeedupFactors);

            res.Links.Add(new Link(_urlHelper.Link(RouteConstants.GetSpeedupFactorsForPlatformAndThreads, new { controller = "Threads", platform, threadsPerCore }), Hal.Constants.HalSelfLinkName));

            return res;
        }

        public DefaultTimePeriodViewModel Create(DefaultTimePeriod time, string systemId, GetDefaultTimePeriodParameters parameters)
        {
            if (time == null)
            {
                throw new ArgumentNullException(nameof(time));
            }

            // An empty systemId is rejected as well, and it also raises ArgumentNullException, not
            // ArgumentException.
            if (String.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if(parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Both times are sent as Unix epoch milliseconds; for example, 1970-01-01T00:00:01Z
            // becomes 1000.
            return new DefaultTimePeriodViewModel
            {
                StartTime = time.StartTime.ToUnixTimeMilliseconds(),
                EndTime = time.EndTime.ToUnixTimeMilliseconds(),
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link(RouteConstants.GetDefaultTimePeriod,
                        new
                        {
                            controller = "Systems",
                            id = systemId,
                            earliestAllowedTime = parameters.EarliestAllowedTime,
                            latestAllowedTime = parameters.LatestAllowedTime,
                            intervalSize = parameters.IntervalSize
                        }),
                        Hal.Constants.HalSelfLinkName)
                }
            };
        }

    }
}
