/*
 * Converts predictor result, metric, group, advice, note and settings models into API view models,
 * and attaches hypermedia Link objects built from named routes through the injected IUrlHelper.
 * Most public Create overloads check their arguments, project the model with LINQ, and then add a
 * "self" link; collection overloads wrap items with ToResourceCollection or
 * ToPagedResourceCollection and add collection-level links afterwards. Several overloads call each
 * other, so a workload result passes down through its steps into breakdowns, and a group passes
 * down into its metrics and then into metric links. The only state is the two services given to
 * the constructor, so calls can come in any order. Two Parse methods map inbound data back to
 * models or to filtering and sorting constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Api.Controllers.Query;
using Core.Filtering;
using Core.Sorting;
using Core.Paging;
using Hal;
using Hal.Extensions;
using Microsoft.AspNetCore.Mvc;
using Predictor.Models;
using Predictor.Api.ViewModels.Configuration;
using Predictor.Api.ViewModels.Results;
using Predictor.Api.ViewModels.Results.Advice;
using DefaultTimePeriod = Predictor.Models.DefaultTimePeriod;
using WorkloadResult = Predictor.Models.Results.WorkloadResult;
using AdviceDiskViewModel = Predictor.Api.ViewModels.Results.Advice.AdviceDiskViewModel;
using Resource = Predictor.Models.Results.Workload.Resource;
using CpuStep = Predictor.Models.Results.Cpu.Step;
using CpuWorkload = Predictor.Models.Results.Cpu.Workload;
using Shared.Api.ViewModels;
using Shared.Api.Controllers.Query;
using Predictor.Models.Results;
using Predictor.Models.Results.Workload;
using Predictor.Models.Results.Workload.Advice;
using Predictor.Api.Controllers.Query;
using Shared.Api.ViewModels.Metrics;
using Shared.Models;
using Shared.Models.Metrics;
using AdviceViewModel = Predictor.Api.ViewModels.Results.Advice.AdviceViewModel;
using SettingsViewModel = Predictor.Api.ViewModels.Configuration.SettingsViewModel;

namespace Predictor.Api.ViewModels
{
    /// <summary>
    /// Holds no per-request data of its own: every result depends only on the arguments and on the
    /// two injected services. Overloads are told apart by parameter types alone, so adding an
    /// overload with the same shape as an existing one will change which method a call or a
    /// method-group conversion binds to.
    /// </summary>
    public class ModelFactory : IModelFactory
    {
        #region Fields

        /// <summary>
        /// Generates every href in this class through Link(routeName, values). Each call passes an
        /// anonymous object whose property names must match the parameters of the named route. In
        /// ASP.NET Core routing, values that match no route parameter are added to the query
        /// string.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        /// <summary>
        /// Used only by the generic filter Parse method, which hands it the raw filter text from
        /// the notes query parameters.
        /// </summary>
        private readonly IFilterParser _filterParser;

        #endregion


        #region Constructors

        /// <summary>
        /// Both dependencies are required up front, so no later method has to null-check them. A
        /// missing URL helper or filter parser fails here with ArgumentNullException, not at the
        /// first link that is built.
        /// </summary>
        public ModelFactory(IUrlHelper urlHelper, IFilterParser filterParser) {
            if (urlHelper == null) {
                throw new ArgumentNullException(nameof(urlHelper));
            }
            if (filterParser == null) {
                throw new ArgumentNullException(nameof(filterParser));
            }
            _urlHelper = urlHelper;
            _filterParser = filterParser;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Builds a single workload's result with full step details. Each projection goes through
        /// the step overload below, which in turn expands its breakdowns. The workload name is
        /// therefore checked indirectly: if it is empty and there is at least one projection, the
        /// step overload throws ArgumentNullException for workloadName.
        /// </summary>
        public WorkloadResultViewModel Create(WorkloadResult workloadResult, int jobId, string systemId) {
            if (workloadResult == null) {
                throw new ArgumentNullException(nameof(workloadResult));
            }

            // IsNullOrEmpty rejects an empty string as well as null, but both cases throw
            // ArgumentNullException, so a caller cannot tell them apart by exception type.
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }

            // Steps keep the order of workloadResult.Projections; unlike the risk and throughput
            // overloads, nothing is sorted here. The two links point at the workload itself
            // ("self") and at its step collection (rel "Steps"), and both are keyed by job, system
            // and workload name.
            return new WorkloadResultViewModel
                   {
                       Name = workloadResult.Name,
                       TotalSteps = workloadResult.TotalProjections,
                       Steps = workloadResult.Projections
                                  .Select(x => Create(x, workloadResult.Name, jobId, systemId))
                                  .ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetWorkloadResultByName",
                                                            new {
                                                                controller = "Workloads",
                                                                JobId = jobId,
                                                                systemId,
                                                                Name = workloadResult.Name
                                                            }), "self"),
                                   new Link(_urlHelper.Link("Predictor.GetWorkloadResultSteps",
                                                            new {
                                                                controller = "Steps",
                                                                JobId = jobId,
                                                                systemId,
                                                                Name = workloadResult.Name
                                                            }), "Steps")
                               }
                   };
        }

        /// <summary>
        /// Reduces every workload of one system to a list of (step number, risk score) pairs for
        /// charting. The workload list may be empty, which gives an empty Workloads list that still
        /// has its self link. The self link uses only job and system, not individual workloads.
        /// </summary>
        public SystemRiskViewModel CreateRisk(IList<WorkloadResult> workloadRiskResults, int jobId, string systemId) {
            if (workloadRiskResults == null) {
                throw new ArgumentNullException(nameof(workloadRiskResults));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            // Projections are sorted by StepNumber before projection, so steps that arrive as 3,
            // 1, 2 come out as 1, 2, 3. OrderBy is stable, so duplicate step numbers keep their
            // input order.
            return new SystemRiskViewModel {
                       Workloads = workloadRiskResults.Select(x => new WorkloadRiskViewModel {
                                   Name = x.Name,
                                   TotalProjections = x.TotalProjections,
                                   Projections =
                                       x.Projections.OrderBy(p => p.StepNumber)
                                           .Select(s => new WorkloadStepRiskViewModel {
                                                            Risk = s.RiskScore,
                                                            Step = s.StepNumber
                                                        })
                                           .ToList()
                               })
                                     .ToList(),
                       Links = new List<Link>
                               {
                                   new Link(_urlHelper.Link("Predictor.GetRiskByIdForSystem", new {
                                                                                        controller = "WorkloadResults",
                                                                                        jobId,
                                                                                        systemId
                                                                                    }), "self")
                               }
                   };
        }

        /// <summary>
        /// Mirrors CreateRisk but reads Throughput instead of RiskScore. The two methods must stay
        /// in step if the shape of WorkloadResult projections changes. The self link targets the
        /// throughput route for the same job and system.
        /// </summary>
        public SystemThroughputViewModel CreateThroughput(IList<WorkloadResult> workloadResults, int jobId, string systemId) {
            if (workloadResults == null) {
                throw new ArgumentNullException(nameof(workloadResults));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            return new SystemThroughputViewModel {
                       Workloads = workloadResults.Select(x => new WorkloadThroughputViewModel {
                                   Name = x.Name,
                                   TotalProjections = x.TotalProjections,
                                   Projections =
                                       x.Projections.OrderBy(p => p.StepNumber)
                                           .Select(s => new WorkloadStepThroughputViewModel {
                                                            Throughput = s.Throughput,
                                                            Step = s.StepNumber
                                                        })
                                           .ToList()
                               })
                                     .ToList(),
                       Links = new List<Link>
                               {
                                   new Link(_urlHelper.Link("Predictor.GetThroughputByIdForSystem", new {
                                                                                        controller = "WorkloadResults",
                                                                                        jobId,
                                                                                        systemId
                                                                                    }), "self")
                               }
                   };
        }

        /// <summary>
        /// Builds the full view of one step, including its response breakdown. It is called for
        /// every projection by the single-workload overload, and for each step by the step
        /// collection when an include value is given. All three string and object arguments are
        /// required; empty strings are rejected like nulls.
        /// </summary>
        public WorkloadStepDetailsViewModel Create(Step step, string workloadName, int jobId, string systemId) {
            if (step == null) {
                throw new ArgumentNullException(nameof(step));
            }
            if (string.IsNullOrEmpty(workloadName)) {
                throw new ArgumentNullException(nameof(workloadName));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            // Select(Create) binds to the Breakdown overload by method group. A null breakdown in
            // the list therefore throws ArgumentNullException from that overload and aborts the
            // whole step.
            return new WorkloadStepDetailsViewModel {
                       Step = step.StepNumber,
                       ResponseBreakdown = step.Breakdowns.Select(Create).ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetWorkloadResultStepByNumber", new {
                                                                                                 controller = "Steps",
                                                                                                 jobId,
                                                                                                 systemId,
                                                                                                 workloadName,
                                                                                                 stepNumber = step.StepNumber
                                                                                             }),"self")
                               }
                   };
        }

        /// <summary>
        /// Plain copy of delay, service and type. It builds no links, so a breakdown is reachable
        /// only as part of its step's response.
        /// </summary>
        public BreakdownViewModel Create(Breakdown breakdown) {
            if (breakdown == null) {
                throw new ArgumentNullException(nameof(breakdown));
            }
            return new BreakdownViewModel {
                       Delay = breakdown.Delay,
                       Service = breakdown.Service,
                       Type = breakdown.Type
                   };
        }

        /// <summary>
        /// Builds the list of a job's workloads on a system as lightweight entries that hold only a
        /// name and a self link. Full details come from following that link, which uses the same
        /// route as the single-workload overload.
        /// </summary>
        public ResourceCollection<WorkloadViewModel> Create(IEnumerable<WorkloadResult> workloadResults, int jobId,
                                                            string systemId) {
            if (workloadResults == null) {
                throw new ArgumentNullException(nameof(workloadResults));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            // ToResourceCollection is given the embedded collection name "workloads". The Select
            // projection runs only when the extension enumerates it, so any failure from the URL
            // helper surfaces inside that call.
            var resources = workloadResults
                .Select(x => new WorkloadViewModel {
                    Name = x.Name,
                    Links = new List<Link> {
                                new Link(_urlHelper.Link("Predictor.GetWorkloadResultByName", new {
                                                                                            controller = "Workloads",
                                                                                            JobId = jobId,
                                                                                            systemId,
                                                                                            Name = x.Name
                                                                                        }), "self")
                            }
                })
                .ToResourceCollection("workloads");
            // The collection's own self link is added after wrapping, so it sits beside whatever
            // Links the extension initialised rather than replacing them.
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetWorkloadResults", new {
                                                                                 controller = "Workloads",
                                                                                 jobId,
                                                                                 systemId
                                                                             }), "self"));
            return resources;
        }

        /// <summary>
        /// Lists a workload's steps sorted by step number. The Include parameter switches between
        /// two shapes: any non-empty value expands every step into a full details view with
        /// breakdowns, and null or empty gives only the step number and a link.
        /// </summary>
        public ResourceCollection<WorkloadStepViewModel> Create(IEnumerable<Step> workloadSteps, int jobId, string systemId,
                                                                string workloadName, WorkloadStepParameters parameters) {
            if (workloadSteps == null) {
                throw new ArgumentNullException(nameof(workloadSteps));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(workloadName)) {
                throw new ArgumentNullException(nameof(workloadName));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            // For the conditional expression to compile, the details type returned by the step
            // overload must convert to WorkloadStepViewModel. The decision is made once per step,
            // but it depends only on parameters.Include, so every step in one response has the
            // same shape.
            var resources = workloadSteps
                .OrderBy(x => x.StepNumber)
                .Select(x => !string.IsNullOrEmpty(parameters.Include)
                                 ? Create(x, workloadName, jobId, systemId)
                                 : new WorkloadStepViewModel {
                                             Step = x.StepNumber,
                                             Links = new List<Link> {
                                                         new Link(_urlHelper.Link("Predictor.GetWorkloadResultStepByNumber", new {
                                                                                                                       controller = "Steps",
                                                                                                                       jobId,
                                                                                                                       systemId,
                                                                                                                       workloadName,
                                                                                                                       stepNumber =
                                                                                                                           x.StepNumber
                                                                                                                   }),
                                                                  "self")
                                                     }
                                         })
                .ToResourceCollection("steps");
            // The Include value is echoed back under the route value name "filter", so the self
            // link reproduces the same expanded or compact shape when followed.
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetWorkloadResultSteps", new {
                                                                                 controller = "Steps",
                                                                                 jobId,
                                                                                 systemId,
                                                                                 workloadName,
                                                                                 filter = parameters.Include
                                                                             }), "self"));
            return resources;
        }

        /// <summary>
        /// Group list scoped to one job's results. It uses the result-group routes, which carry
        /// jobId; the overload without jobId below uses the system-wide group routes instead.
        /// </summary>
        public ResourceCollection<GroupViewModel> Create(IEnumerable<Group> groups, int jobId, string systemId) {
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }

            var resources = groups
                .Select(x => new GroupViewModel {
                                 Name = x.Name,
                                 Links = new List<Link> {
                                             new Link(_urlHelper.Link("Predictor.GetResultGroupByName", new {
                                                                                                      controller = "Groups",
                                                                                                      jobId,
                                                                                                      systemId,
                                                                                                      name = x.Name
                                                                                                  }), "self")
                                         }
                             })
                .ToResourceCollection("Groups");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetResultGroups", new {
                                                                               controller = "Groups",
                                                                               jobId,
                                                                               systemId
                                                                           }), "self"));
            return resources;
        }

        /// <summary>
        /// Group list for a system with no job: the same projection as the job-scoped overload, but
        /// the links go to the GetGroupByName and GetGroups routes and carry only systemId and
        /// name.
        /// </summary>
        public ResourceCollection<GroupViewModel> Create(IEnumerable<Group> groups, string systemId) {
            if (groups == null) {
                throw new ArgumentNullException(nameof(groups));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            var resources = groups
                .Select(x => new GroupViewModel {
                                Name = x.Name,
                                Links = new List<Link> {
                                            new Link(_urlHelper.Link("Predictor.GetGroupByName", new {
                                                                                            controller = "Groups",
                                                                                            systemId,
                                                                                            name = x.Name
                                                                                        }), "self")
                                        }
                             })
                .ToResourceCollection("Groups");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetGroups", new {
                                                                          controller = "Groups",
                                                                          systemId
                                                                      }), "self"));
            return resources;
        }

        /// <summary>
        /// Builds one result group with its metrics embedded. The two links point at the group
        /// itself and at its metric collection, using the result-group and result-metric routes
        /// that include jobId.
        /// </summary>
        public GroupDetailsViewModel Create(Group group, IEnumerable<Metric> metrics, int jobId, string systemId) {
            if (group == null) {
                throw new ArgumentNullException(nameof(group));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (metrics == null) {
                throw new ArgumentNullException(nameof(metrics));
            }
            // Passing jobId makes the protected metric overload take its job branch, so each
            // metric links to a CPU or IO result rather than to raw metric data.
            return new GroupDetailsViewModel {
                       Name = group.Name,
                       Metrics =
                           metrics.Select(x => Create(x, systemId, group.Name, jobId))
                               .ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetResultGroupByName", new {
                                                                                            controller = "Groups",
                                                                                            jobId,
                                                                                            systemId,
                                                                                            name = group.Name
                                                                                        }), "self"),
                                   new Link(_urlHelper.Link("Predictor.GetResultMetrics", new {
                                                                                        controller = "Metrics",
                                                                                        jobId,
                                                                                        systemId,
                                                                                        groupName = group.Name
                                                                                    }), "Metrics")
                               }
                   };
        }

        /// <summary>
        /// System-level counterpart of the group details overload. Without a jobId the protected
        /// metric overload falls through to GetMetricLink, which chooses the route by metric type.
        /// </summary>
        public GroupDetailsViewModel Create(Group group, IEnumerable<Metric> metrics, string systemId) {
            if (group == null) {
                throw new ArgumentNullException(nameof(group));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (metrics == null) {
                throw new ArgumentNullException(nameof(metrics));
            }
            return new GroupDetailsViewModel {
                Name = group.Name,
                Metrics =
                    metrics.Select(x => Create(x, systemId, group.Name))
                        .ToList(),
                Links = new List<Link> {
                    new Link(_urlHelper.Link("Predictor.GetGroupByName", new {
                        controller = "Groups",
                        systemId,
                        name = group.Name
                    }), "self"),
                    new Link(_urlHelper.Link("Predictor.GetMetrics", new {
                        controller = "Metrics",
                        systemId,
                        groupName = group.Name
                    }), "Metrics")
                }
            };
        }

        /// <summary>
        /// Metric list for a group outside any job. Each entry gets its link from GetMetricLink
        /// with no time range, so a metric whose Type is neither Generic nor Specific makes the
        /// whole collection throw NotSupportedException.
        /// </summary>
        public ResourceCollection<MetricViewModel> Create(IEnumerable<Metric> metrics, string systemId, string groupName) {
            if (metrics == null) {
                throw new ArgumentNullException(nameof(metrics));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(groupName)) {
                throw new ArgumentNullException(nameof(groupName));
            }
            // Create(x, systemId, groupName) binds to the protected Metric overload with jobId
            // left at its default null.
            var resources = metrics.Select(x => Create(x, systemId, groupName)).ToResourceCollection("Metrics");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetMetrics", new {
                                                                          controller = "Metrics",
                                                                          systemId,
                                                                          groupName
                                                                      }), "self"));
            return resources;
        }

        /// <summary>
        /// Job-scoped metric list. Each entry links to CPU results when the group name is exactly
        /// "CPUbyWL" and to IO results for any other group name.
        /// </summary>
        public ResourceCollection<MetricViewModel> Create(IEnumerable<Metric> metrics, int jobId, string systemId,
                                                          string groupName) {
            if (metrics == null) {
                throw new ArgumentNullException(nameof(metrics));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(groupName)) {
                throw new ArgumentNullException(nameof(groupName));
            }
            // jobId is passed as int into the int? parameter, so HasValue is true for every entry,
            // including jobId 0.
            var resources =
                 metrics.Select(x => Create(x, systemId, groupName, jobId)).ToResourceCollection("Metrics");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetResultMetrics", new {
                                                                               controller = "Metrics",
                                                                               jobId,
                                                                               systemId,
                                                                               groupName
                                                                           }), "self"));
            return resources;
        }

        /// <summary>
        /// Returns a metric's data series over its interval. Interval bounds and sample dates are
        /// turned into Unix milliseconds; for example, a value one second after the Unix epoch
        /// becomes 1000. The self link carries the requested start and end times so it can
        /// reproduce the same window.
        /// </summary>
        public MetricDataViewModel Create(IMetricData metric, string systemId, string groupName, GetMetricDataParameters parameters) {
            if (metric == null) {
                throw new ArgumentNullException(nameof(metric));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(groupName)) {
                throw new ArgumentNullException(nameof(groupName));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            // Id and Name come from two different members: Id from metric.Name and Name from
            // metric.MetricName.
            return new MetricDataViewModel {
                Id = metric.Name,
                Name = metric.MetricName,
                Interval = new IntervalViewModel {
                    Start = metric.Interval.StartTime.ToUnixTimeMilliseconds(),
                    End = metric.Interval.EndTime.ToUnixTimeMilliseconds()
                },
                Data =
                    metric.Values.OfType<MetricDataValue>()
                        .Select(x => new MetricDataValueViewModel {
                            Date = x.Date.ToUnixTimeMilliseconds(),
                            Value = x.Value
                        })
                        .OrderBy(x => x.Date)
                        .Cast<IMetricDataValueViewModel>()
                        .ToList(),
                Links = new List<Link> {
                    GetMetricLink(metric, systemId, groupName, parameters)
                }
            };
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Shared by the group details and metric list overloads; it does no argument checks of its
        /// own and relies on its public callers for them. A null metric throws
        /// NullReferenceException when Name is read.
        /// </summary>
        protected MetricViewModel Create(Metric metric, string systemId, string groupName, int? jobId = null) {
            // With a jobId the link targets job results: the "CPUbyWL" group (ordinal,
            // case-sensitive comparison) goes to the Cpu controller, and any other group goes to
            // Io, with the metric name as id. Without a jobId the link comes from GetMetricLink,
            // with no time range.
            return new MetricViewModel {
                       Id = metric.Name,
                       Links = new List<Link> {
                                   jobId.HasValue
                                       ? new Link(groupName == "CPUbyWL"
                                                      ? _urlHelper.Link("Predictor.GetCpuResults", new {
                                                                                                  controller = "Cpu",
                                                                                                  jobId,
                                                                                                  systemId,
                                                                                                  id = metric.Name
                                                                                              })
                                                      : _urlHelper.Link("Predictor.GetIoResults", new {
                                                                                               controller = "Io",
                                                                                               jobId,
                                                                                               systemId,
                                                                                               id = metric.Name
                                                                                           }), "self")
                                       : GetMetricLink(metric, systemId, groupName)
                               }
                   };
        }

        #endregion


        #region Methods

        /// <summary>
        /// Picks the route by metric type: Generic metrics go to GetMetricByName and Specific
        /// metrics go to GetAggregatedMetricByName. Both routes receive the same values, and
        /// metric.Name is passed under the property name Name. When parameters is null, which is
        /// the case for every call from the protected overload, startTime and endTime are set to
        /// null.
        /// </summary>
        protected Link GetMetricLink(IMetric metric, string systemId, string groupName,
                                     GetMetricDataParameters parameters = null) {
            // Handles only the two listed enum members. A new MetricType value has to be added
            // here, or every link for such a metric fails.
            switch (metric.Type) {
                case MetricType.Generic:
                    return new Link(_urlHelper.Link("Predictor.GetMetricByName",
                                                      new {
                                                          controller = "Metrics",
                                                          systemId,
                                                          groupName,
                                                          metric.Name,
                                                          startTime = parameters != null ? parameters.StartTime : null,
                                                          endTime = parameters != null ? parameters.EndTime : null
                                                      }), "self");
                case MetricType.Specific:
                    return new Link(_urlHelper.Link("Predictor.GetAggregatedMetricByName",
                                                      new {
                                                          controller = "Metrics",
                                                          systemId,
                                                          groupName,
                                                          metric.Name,
                                                          startTime = parameters != null ? parameters.StartTime : null,
                                                          endTime = parameters != null ? parameters.EndTime : null
                                                      }), "self");
                // Throws instead of returning a null link, so one unsupported metric makes the
                // entire response fail rather than producing an entry with no link.
                default:
                    throw new NotSupportedException($"Metric type '{metric.Type}' is not supported.");
            }
        }

        /// <summary>
        /// Builds one page of IO device results, each with its per-step busy series, plus paging
        /// links. Paging figures (Total, Page, PageSize and TotalPages) come from the paged list,
        /// and only Sort is taken from the request parameters. Every link reuses the GetIoResults
        /// route with id fixed to "Busy".
        /// </summary>
        public PagedResourceCollection<IoViewModel> Create(IPagedList<IoResult> ioResults, int jobId, string systemId,
                                                           IoResultParameters parameters) {
            if (ioResults == null) {
                throw new ArgumentNullException(nameof(ioResults));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            // Each device goes through the single IoResult overload, which checks its arguments
            // again and sorts its steps. Total, Page and PageSize are copied into the collection
            // unchanged.
            var resources = ioResults.Select(x => Create(x, jobId, systemId))
                                     .ToPagedResourceCollection(ioResults.Total, ioResults.Page, ioResults.PageSize, "Devices");
            // Assigning a new list replaces whatever Links ToPagedResourceCollection set up. The
            // list always has five entries in a fixed order: self, first, prev, next, last. prev
            // and next are created with a null href when there is no such page, instead of being
            // left out. For example, on page 3 of 5 with both flags true, the links point to pages
            // 3, 1, 2, 4 and 5.
            resources.Links = new List<Link> {
                                  new Link(_urlHelper.Link("Predictor.GetIoResults", new {
                                                                                 controller = "Io",
                                                                                 jobId,
                                                                                 systemId,
                                                                                 id = "Busy",
                                                                                 sort = parameters.Sort,
                                                                                 pageSize = ioResults.PageSize,
                                                                                 page = ioResults.Page
                                                                             }), "self"),
                                  new Link(_urlHelper.Link("Predictor.GetIoResults", new {
                                                                                 controller = "Io",
                                                                                 jobId,
                                                                                 systemId,
                                                                                 id = "Busy",
                                                                                 sort = parameters.Sort,
                                                                                 pageSize = ioResults.PageSize,
                                                                                 page = 1
                                                                             }), "first"),
                                  new Link(ioResults.HasPreviousPage ? _urlHelper.Link("Predictor.GetIoResults", new {
                                                                                          controller = "Io",
                                                                                          jobId,
                                                                                          systemId,
                                                                                          id = "Busy",
                                                                                          sort = parameters.Sort,
                                                                                          pageSize = ioResults.PageSize,
                                                                                          page = ioResults.Page - 1
                                                                                      })
                                                       : null, "prev"),
                                  new Link(ioResults.HasNextPage ? _urlHelper.Link("Predictor.GetIoResults", new {
                                                                                       controller = "Io",
                                                                                       jobId,
                                                                                       systemId,
                                                                                       id = "Busy",
                                                                                       sort = parameters.Sort,
                                                                                       pageSize = ioResults.PageSize,
                                                                                       page = ioResults.Page + 1
                                                                                   })
                                                   : null, "next"),
                                  new Link(_urlHelper.Link("Predictor.GetIoResults", new {
                                                                                 controller = "Io",
                                                                                 jobId,
                                                                                 systemId,
                                                                                 id = "Busy",
                                                                                 sort = parameters.Sort,
                                                                                 pageSize = ioResults.PageSize,
                                                                                 page =
                                                                                     (ioResults.TotalPages > 0
                                                                                         ? ioResults.TotalPages
                                                                                         : 1)
                                                                             }), "last")
                              };
            return resources;
        }

        /// <summary>
        /// Maps one IO device to its overall busy value and its busy value per step, linked by
        /// device name under the fixed id "Busy".
        /// </summary>
        public IoViewModel Create(IoResult ioResult, int jobId, string systemId) {
            if (ioResult == null) {
                throw new ArgumentNullException(nameof(ioResult));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            // Steps are projected first and then sorted on the view model's Step, which produces
            // the same ascending order as sorting the source by StepNumber.
            return new IoViewModel {
                       Name = ioResult.Name,
                       Busy = ioResult.Busy,
                       TotalSteps = ioResult.TotalSteps,
                       Steps =
                           ioResult.Steps.Select(x => new IoStepViewModel {
                                        Step = x.StepNumber,
                                        Busy = x.Busy
                                    })
                               .OrderBy(x => x.Step)
                               .ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetIoResultByName", new {
                                                                                            controller = "Io",
                                                                                            jobId,
                                                                                            systemId,
                                                                                            id = "Busy",
                                                                                            name = ioResult.Name
                                                                                        }), "self")
                               }
                   };
        }

        /// <summary>
        /// Unpaged device list that holds only names and self links; the per-step busy data is
        /// fetched through each entry's link. The collection self link uses GetIoResultDevices, not
        /// the paged GetIoResults route.
        /// </summary>
        public ResourceCollection<IoOverviewViewModel> Create(IEnumerable<IoResult> ioResults, int jobId,
                                                              string systemId) {
            if (ioResults == null) {
                throw new ArgumentNullException(nameof(ioResults));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            var resources = ioResults
                .Select(x => new IoOverviewViewModel {
                                 Name = x.Name,
                                 Links = new List<Link> {
                                             new Link(_urlHelper.Link("Predictor.GetIoResultByName", new {
                                                                                                      controller = "Io",
                                                                                                      jobId,
                                                                                                      systemId,
                                                                                                      id = "Busy",
                                                                                                      name = x.Name
                                                                                                  }), "self")
                                         }
                             })
                .ToResourceCollection("Devices");
            // Like the paged overload, this link fixes id to "Busy", so a request for devices
            // under any other id would not be reflected in the links.
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetIoResultDevices", new {
                                                                              controller = "Io",
                                                                              jobId,
                                                                              systemId,
                                                                              id = "Busy"
                                                                          }), "self"));
            return resources;
        }

        /// <summary>
        /// One page of the resources used by a single workload step, with the same five-link paging
        /// scheme as the IO overload. Every link also carries workloadName and stepNumber, so
        /// following a link stays on the same step.
        /// </summary>
        public PagedResourceCollection<WorkloadResourceViewModel> Create(IPagedList<Resource> resources, int jobId,
                                                                         string systemId, string workloadName, int stepNumber,
                                                                         WorkloadResourceParameters parameters) {
            if (resources == null) {
                throw new ArgumentNullException(nameof(resources));
            }
            if (string.IsNullOrEmpty(workloadName)) {
                throw new ArgumentNullException(nameof(workloadName));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            // Copies delay, service, name and type for each resource; the paging totals come from
            // the source list, not from counting the projected items.
            var resourceModels = resources.Select(x => new WorkloadResourceViewModel {
                                                                   Delay = x.Delay,
                                                                   Service = x.Service,
                                                                   Name = x.Name,
                                                                   Type = x.Type
                                                               })
                                          .ToPagedResourceCollection(resources.Total, resources.Page,
                                                                     resources.PageSize, "Resources");
            // The last link falls back to page 1 when TotalPages is 0. An empty result therefore
            // still gets a usable last link, equal to the first link, rather than page 0.
            resourceModels.Links = new List<Link> {
                                       new Link(_urlHelper.Link("Predictor.GetWorkloadResources", new {
                                                                                              controller = "Resources",
                                                                                              jobId,
                                                                                              systemId,
                                                                                              workloadName,
                                                                                              stepNumber,
                                                                                              sort = parameters.Sort,
                                                                                              pageSize = resources.PageSize,
                                                                                              page = resources.Page
                                                                                          }), "self"),
                                       new Link(_urlHelper.Link("Predictor.GetWorkloadResources", new {
                                                                                              controller = "Resources",
                                                                                              jobId,
                                                                                              systemId,
                                                                                              workloadName,
                                                                                              stepNumber,
                                                                                              sort = parameters.Sort,
                                                                                              pageSize = resources.PageSize,
                                                                                              page = 1
                                                                                          }), "first"),
                                       new Link(resources.HasPreviousPage
                                                    ? _urlHelper.Link("Predictor.GetWorkloadResources", new {
                                                                                                           controller =
                                                                                                               "Resources",
                                                                                                           jobId,
                                                                                                           systemId,
                                                                                                           workloadName,
                                                                                                           stepNumber,
                                                                                                           sort =
                                                                                                               parameters.
                                                                                                                   Sort,
                                                                                                           pageSize =
                                                                                                               resources.
                                                                                                                   PageSize,
                                                                                                           page =
                                                                                                               resources.
                                                                                                                   Page - 1
                                                                                                       })
                                                    : null, "prev"),
                                       new Link(resources.HasNextPage
                                                    ? _urlHelper.Link("Predictor.GetWorkloadResources", new {
                                                                                                           controller =
                                                                                                               "Resources",
                                                                                                           jobId,
                                                                                                           systemId,
                                                                                                           workloadName,
                                                                                                           stepNumber,
                                                                                                           sort =
                                                                                                               parameters.
                                                                                                                   Sort,
                                                                                                           pageSize =
                                                                                                               resources.
                                                                                                                   PageSize,
                                                                                                           page =
                                                                                                               resources.
                                                                                                                   Page + 1
                                                                                                       })
                                                    : null, "next"),
                                       new Link(_urlHelper.Link("Predictor.GetWorkloadResources", new {
                                                                                                 controller = "Resources",
                                                                                                 jobId,
                                                                                                 systemId,
                                                                                                 workloadName,
                                                                                                 stepNumber,
                                                                                                 sort = parameters.Sort,
                                                                                                 pageSize =
                                                                                                     resources.PageSize,
                                                                                                 page =
                                                                                                     (resources.TotalPages >
                                                                                                      0
                                                                                                          ? resources.
                                                                                                                TotalPages
                                                                                                          : 1)
                                                                                             }), "last")
                                   };
            return resourceModels;
        }

        /// <summary>
        /// Builds a CPU busy breakdown by step, each step listing every workload's busy value.
        /// Steps pass through the protected CpuStep overload and are then sorted by step number;
        /// the workload order within a step is left as given.
        /// </summary>
        public CpuResultViewModel Create(CpuResult result, int jobId, string systemId) {
            if (result == null) {
                throw new ArgumentNullException(nameof(result));
            }
            if (string.IsNullOrEmpty(systemId)) {
                throw new ArgumentNullException(nameof(systemId));
            }
            // Select(Create) binds by method group to the protected CpuStep overload, which does
            // no null check, so a null step throws NullReferenceException and not
            // ArgumentNullException.
            return new CpuResultViewModel {
                       TotalSteps = result.TotalSteps,
                       Steps =
                           result.Steps.Select(Create)
                               .OrderBy(x => x.Step)
                               .ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetCpuResults", new {
                                                                                            controller = "Cpu",
                                                                                            jobId,
                                                                                            systemId,
                                                                                            id = "Busy"
                                                                                        }), "self")
                               }
                   };
        }

        /// <summary>
        /// Expands one CPU step. Select(Create) here binds to the CpuWorkload overload, giving a
        /// name and busy pair per workload.
        /// </summary>
        protected CpuStepViewModel Create(CpuStep step) {
            return new CpuStepViewModel {
                       Step = step.StepNumber,
                       Workloads = step.Workloads.Select(Create).ToList()
                   };
        }

        /// <summary>
        /// Two-field copy with no links; these entries are reachable only inside their step.
        /// </summary>
        protected CpuStepWorkloadViewModel Create(CpuWorkload workload) {
            return new CpuStepWorkloadViewModel {
                       Name = workload.Name,
                       Busy = workload.Busy
                   };
        }

        /// <summary>
        /// Flattens advice from every system and workload of a job into one list. Workloads without
        /// advice are skipped. Each item is enriched with the workload name, the system's Id and
        /// Name, and the risk score of the step that the advice names as its problem step.
        /// </summary>
        public JobAdviceViewModel Create(IEnumerable<SystemResult> systemAdvice, int jobId) {
            if (systemAdvice == null) {
                throw new ArgumentNullException(nameof(systemAdvice));
            }
            return new JobAdviceViewModel {
                       Data = systemAdvice.SelectMany(x => x.WorkloadResults.Where(w => w.Advice != null).Select(w => {
                                                 // The base advice overload picks the concrete view
                                                 // model type; the assignments below fill fields that
                                                 // are shared by every advice type.
                                                 var advice = Create(w.Advice);
                                                 advice.Workload = w.Name;

                                                 // advice.Id receives the system's Id, so several
                                                 // advice items from one system share the same Id and
                                                 // are told apart by Workload.
                                                 advice.Id = x.Id;
                                                 advice.System = x.Name;

                                                 // Looks the problem step up among the workload's
                                                 // projections by StepNumber. If several projections
                                                 // share that number, the first one's risk score is
                                                 // used.
                                                 var step = w.Projections.FirstOrDefault(p => p.StepNumber == w.Advice.ProblemStep);
                                                 // A missing problem step throws a plain Exception
                                                 // while ToList runs, which fails the whole job's
                                                 // advice response instead of skipping one item. The
                                                 // message names the step, system id and workload to
                                                 // help track down the mismatch.
                                                 if (step == null) {
                                                     throw new Exception($"Problem step '{w.Advice.ProblemStep}' was not found for system '{x.Id}' and workload '{w.Name}'.");
                                                 }
                                                 // Risk is read from the matched projection rather
                                                 // than from the advice object, so it always agrees
                                                 // with what the risk endpoint reports for the same
                                                 // step.
                                                 advice.Risk = step.RiskScore;
                                                 advice.ProblemStep = w.Advice.ProblemStep;
                                                 advice.IssueStatus = w.Advice.Status;

                                                 return advice;
                                             })).ToList(),
                       Links = new List<Link> {
                                   new Link(_urlHelper.Link("Predictor.GetAdvice", new {
                                                                               controller = "Advice",
                                                                               jobId
                                                                           }), "self")
                               }
                   };
        }

        /// <summary>
        /// Maps an advice model to its view model by runtime type. Workload advice types carry CPU
        /// and IO fractions, an optional disk list and one delay or service figure;
        /// capacity-exceeded advice carries only devices. A null advice passes both type tests and
        /// then fails with NullReferenceException when Code is read; the job advice overload never
        /// passes null because it filters out workloads without advice.
        /// </summary>
        private AdviceViewModel Create(BaseAdvice advice) {
            // Only advice that is a WorkloadAdvice reaches the switch. A WorkloadAdvice subtype
            // with no matching case falls out of the switch to the NotSupportedException at the
            // end.
            if (advice is WorkloadAdvice) {
                switch (advice) {
                    // The first matching case wins, so a subtype has to be listed before any base
                    // type it shares with another case, and the compiler rejects a case already
                    // covered by an earlier one. Disks uses ?. so a null disk list becomes a null
                    // Disks value rather than an exception.
                    case CpuServiceAdvice cpuServiceAdvice:
                        return new CpuServiceAdviceViewModel {
                                   CpuService = cpuServiceAdvice.CpuService,
                                   CpuFraction = cpuServiceAdvice.CpuFraction,
                                   IoFraction = cpuServiceAdvice.IoFraction,
                                   Disks = cpuServiceAdvice.Disks?.Select(d => new AdviceDiskViewModel {Name = d.Name}).ToList()
                               };
                    case IoServiceAdvice ioServiceAdvice:
                        return new IoServiceAdviceViewModel {
                                   IoService = ioServiceAdvice.IoService,
                                   CpuFraction = ioServiceAdvice.CpuFraction,
                                   IoFraction = ioServiceAdvice.IoFraction,
                                   Disks = ioServiceAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    // The cloud-specific queuing cases sit ahead of the general CpuQueuingAdvice
                    // case. If they derive from it, moving them below would not compile; if they
                    // do not, the order has no effect.
                    case AwsCpuQueuingAdvice aCpuQueuingAdvice:
                        return new AwsCpuQueuingAdviceViewModel {
                                   CpuDelay = aCpuQueuingAdvice.CpuDelay,
                                   CpuFraction = aCpuQueuingAdvice.CpuFraction,
                                   IoFraction = aCpuQueuingAdvice.IoFraction,
                                   Disks = aCpuQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case AzureCpuQueuingAdvice azCpuQueuingAdvice:
                        return new AzureCpuQueuingAdviceViewModel {
                                   CpuDelay = azCpuQueuingAdvice.CpuDelay,
                                   CpuFraction = azCpuQueuingAdvice.CpuFraction,
                                   IoFraction = azCpuQueuingAdvice.IoFraction,
                                   Disks = azCpuQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case CpuQueuingAdvice cpuQueuingAdvice:
                        return new CpuQueuingAdviceViewModel {
                                   CpuDelay = cpuQueuingAdvice.CpuDelay,
                                   CpuFraction = cpuQueuingAdvice.CpuFraction,
                                   IoFraction = cpuQueuingAdvice.IoFraction,
                                   Disks = cpuQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case AwsIoBandwidthLimitAdvice aIoBandwidthLimitAdvice:
                        return new AwsIoBandwidthLimitAdviceViewModel {
                                   IoDelay = aIoBandwidthLimitAdvice.IoDelay,
                                   CpuFraction = aIoBandwidthLimitAdvice.CpuFraction,
                                   IoFraction = aIoBandwidthLimitAdvice.IoFraction,
                                   Disks = aIoBandwidthLimitAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case AzureIoBandwidthLimitAdvice azIoBandwidthLimitAdvice:
                        return new AzureIoBandwidthLimitAdviceViewModel {
                                   IoDelay = azIoBandwidthLimitAdvice.IoDelay,
                                   CpuFraction = azIoBandwidthLimitAdvice.CpuFraction,
                                   IoFraction = azIoBandwidthLimitAdvice.IoFraction,
                                   Disks = azIoBandwidthLimitAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case IoQueuingAdvice ioQueuingAdvice:
                        return new IoQueuingAdviceViewModel {
                                   IoDelay = ioQueuingAdvice.IoDelay,
                                   CpuFraction = ioQueuingAdvice.CpuFraction,
                                   IoFraction = ioQueuingAdvice.IoFraction,
                                   Disks = ioQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case VmWareVmCpuQueuingAdvice vmQueuingAdvice:
                        return new VmWareVmCpuQueuingAdviceViewModel {
                                   CpuDelay = vmQueuingAdvice.CpuDelay,
                                   CpuFraction = vmQueuingAdvice.CpuFraction,
                                   IoFraction = vmQueuingAdvice.IoFraction,
                                   Disks = vmQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case VmWareHostCpuQueuingAdvice hostQueuingAdvice:
                        return new VmWareHostCpuQueuingAdviceViewModel {
                                   CpuDelay = hostQueuingAdvice.CpuDelay,
                                   CpuFraction = hostQueuingAdvice.CpuFraction,
                                   IoFraction = hostQueuingAdvice.IoFraction,
                                   Disks = hostQueuingAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    case VmWareContentionAdvice contentionAdvice:
                        return new VmWareContentionAdviceViewModel {
                                   CpuDelay = contentionAdvice.CpuDelay,
                                   CpuFraction = contentionAdvice.CpuFraction,
                                   IoFraction = contentionAdvice.IoFraction,
                                   Disks = contentionAdvice.Disks?.Select(d => new AdviceDiskViewModel { Name = d.Name }).ToList()
                               };
                    // This is the only workload advice case that also maps Devices, and each
                    // device carries its VirtualMachines value. Both lists are null-tolerant
                    // through ?.
                    case VmWareIoQueuingAdvice ioQueuing:
                        return new VmWareIoQueuingAdviceViewModel {
                                   IoDelay = ioQueuing.IoDelay,
                                   CpuFraction = ioQueuing.CpuFraction,
                                   IoFraction = ioQueuing.IoFraction,
                                   Disks = ioQueuing.Disks?.Select(d => new AdviceDiskViewModel {Name = d.Name}).ToList(),
                                   Devices = ioQueuing.Devices?.Select(d => new VmWareDeviceViewModel {
                                                                                Name = d.Name,
                                                                                VirtualMachines = d.VirtualMachines
                                                                            }).ToList()
                               };
                }
            }
            else if (advice is CapacityExceededAdvice cAdvice) {
                // The devices list is mapped to names only. This branch is reached only when the
                // advice is not a WorkloadAdvice.
                return new CapacityExceededAdviceViewModel {
                           Devices = cAdvice.Devices.Select(d => new AdviceDeviceViewModel {Name = d.Name}).ToList()
                       };
            }

            // Reached both for unknown WorkloadAdvice subtypes and for any other BaseAdvice type.
            // The exception propagates out of the job advice overload and fails the whole advice
            // list.
            throw new NotSupportedException($"Advice Code '{advice.Code}' is not supported.");
        }

        /// <summary>
        /// Lists the available interval sizes with name, value and interval. Items get no links of
        /// their own; only the collection gets a self link to GetIntervals.
        /// </summary>
        public ResourceCollection<PointSizeViewModel> Create(IEnumerable<PointSize> pointSizes) {
            if (pointSizes == null) {
                throw new ArgumentNullException(nameof(pointSizes));
            }
            var resources = pointSizes.Select(x => new PointSizeViewModel {
                                                           Name = x.Name,
                                                           Value = x.Value,
                                                           Interval = x.Interval
                                                       })
                .ToResourceCollection("Intervals");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetIntervals", new {
                              controller = "Intervals"
                          }), "self"));
            return resources;
        }

        /// <summary>
        /// Turns a list of setting names into linked entries. Each name is used as the route id for
        /// GetSetting, so a name such as "Calibration" links to the same resource that the
        /// calibration overload below describes.
        /// </summary>
        public ResourceCollection<SettingsViewModel> CreateSettings(IEnumerable<string> settings) {
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }
            var resources = settings.Select(x => new SettingsViewModel {
                                            Name = x,
                                            Links = new List<Link> {
                                                        new Link(_urlHelper.Link("Predictor.GetSetting", new {
                                                                 controller = "Settings",
                                                                 id = x
                                                             }), "self")
                                                    }
                                        })
                .ToResourceCollection("Settings");
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetSettings", new {
                              controller = "Settings"
                          }), "self"));
            return resources;
        }

        /// <summary>
        /// Copies the seven calibration fields and links back to the settings route with id
        /// "Calibration". Parse below performs the reverse copy, so a field added to one mapping
        /// must be added to the other or it will be lost on a round trip.
        /// </summary>
        public CalibrationSettingsViewModel Create(Predictor.Models.Settings.CalibrationSettings settings) {
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }

            return new CalibrationSettingsViewModel {
                WallClockTime = settings.WallClockTime,
                UseWallClockTime = settings.UseWallClockTime,
                ActiveResourceUtil = settings.ActiveResourceUtil,
                UseActiveResourceUtil = settings.UseActiveResourceUtil,
                MaxNumberOfIterations = settings.MaxNumberOfIterations,
                UseMaxNumberOfIterations = settings.UseMaxNumberOfIterations,
                AutoTerminate = settings.AutoTerminate,
                Links = new List<Link> {
                    new Link(_urlHelper.Link("Predictor.GetSetting", new {
                        controller = "Settings",
                        id = "Calibration"
                    }), "self")
                }
            };
        }

        /// <summary>
        /// Inverse of the calibration Create overload: it copies the same seven fields from the
        /// view model into a new settings model and sets nothing else.
        /// </summary>
        public Predictor.Models.Settings.CalibrationSettings Parse(CalibrationSettingsViewModel viewModel) {
            if (viewModel == null) {
                throw new ArgumentNullException(nameof(viewModel));
            }

            return new Predictor.Models.Settings.CalibrationSettings {
                                       WallClockTime = viewModel.WallClockTime,
                                       UseWallClockTime = viewModel.UseWallClockTime,
                                       ActiveResourceUtil = viewModel.ActiveResourceUtil,
                                       UseActiveResourceUtil = viewModel.UseActiveResourceUtil,
                                       MaxNumberOfIterations = viewModel.MaxNumberOfIterations,
                                       UseMaxNumberOfIterations = viewModel.UseMaxNumberOfIterations,
                                       AutoTerminate = viewModel.AutoTerminate
                                   };
        }

        /// <summary>
        /// Hands the raw Filter text to the injected filter parser, which maps view-model property
        /// names to model properties. It is tied to the notes parameters; whatever the parser does
        /// with a null or empty filter passes through unchanged.
        /// </summary>
        public FilteringConstraints<TModel> Parse<TViewModel, TModel>(GetNotesParameters parameters) {
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            return _filterParser.Parse<TViewModel, TModel>(parameters.Filter);
        }

        /// <summary>
        /// Returns null instead of an empty constraint when no sort is requested, so callers must
        /// treat null as "no sorting".
        /// </summary>
        public SortingConstraints Parse(ISortParameters parameters) {
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            // Only the ends are trimmed; for example " name " becomes "name", and the inner text
            // is passed unchanged to SortingConstraints.
            return !string.IsNullOrEmpty(parameters.Sort) ? new SortingConstraints(parameters.Sort.Trim()) : null;
        }

        /// <summary>
        /// Maps a job's notes to message and severity pairs, with no per-note links. The self link
        /// echoes the request's filter and sort values and names the "Get" action explicitly along
        /// with the Notes controller.
        /// </summary>
        public IResourceCollection Create(IList<Note> notes, int jobId, GetNotesParameters parameters) {
            if (notes == null) {
                throw new ArgumentNullException(nameof(notes));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            var resources = notes.Select(x => new Predictor.Api.ViewModels.Results.NoteViewModel {
                                                          Message = x.Message,
                                                          Severity = x.Severity
                                                      })
                .ToResourceCollection("Notes");
            // Filter and Sort are taken from the request parameters, not from the returned notes,
            // so the link reproduces the query even when it matched nothing.
            resources.Links.Add(new Link(_urlHelper.Link("Predictor.GetNotes", new {
                                                               controller = "Notes",
                                                               action = "Get",
                                                               jobId,
                                                               filter = parameters.Filter,
                                                               sort = parameters.Sort
                                                           }), "self"));
            return resources;
        }

        /// <summary>
        /// Returns a group's default time window as Unix milliseconds. The self link repeats the
        /// earliest and latest allowed times and the interval size from the request, so following
        /// it recomputes the window under the same limits.
        /// </summary>
        public DefaultTimePeriodViewModel Create(DefaultTimePeriod time, string groupName, GetDefaultTimePeriodParameters parameters) {
            if (time == null) {
                throw new ArgumentNullException(nameof(time));
            }
            if (string.IsNullOrEmpty(groupName)) {
                throw new ArgumentNullException(nameof(groupName));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Both times use DateTimeOffset.ToUnixTimeMilliseconds, the same encoding as the
            // metric data endpoints, so a client can pass them straight back as a metric data
            // range.
            return new DefaultTimePeriodViewModel {
                StartTime = time.StartTime.ToUnixTimeMilliseconds(),
                EndTime = time.EndTime.ToUnixTimeMilliseconds(),
                Links = new List<Link> {
                    new Link(_urlHelper.Link("Predictor.GetDefaultTimePeriodForGroup", new {
                        controller = "Groups",
                        groupName,
                        earliestAllowedTime = parameters.EarliestAllowedTime,
                        latestAllowedTime = parameters.LatestAllowedTime,
                        intervalSize = parameters.IntervalSize
                    }), "self")
                }
            };
        }

        #endregion
    }
}
