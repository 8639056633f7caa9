/*
 * Turns a job id or a monitored job state into HAL-style view models for the jobs API. Create(int)
 * builds the response for a just-started job with a self link. Create(JobStatus) returns a failed
 * view model when the result is a prediction failure, and a general status view model otherwise;
 * only a success result gets Systems and Advice links as well. Both branches build their history
 * through CreateHistory, which turns creation time, state changes and processing steps into
 * entries with Unix millisecond dates that the caller then sorts by date. CreateDetail picks the
 * failure label and the detail shape.
 */
namespace Predictor.Api.ViewModels.Jobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Predictor.Api.ViewModels.Validation;
    using Predictor.Models;

    using global::Extensions;

    using Hal;

    using Hangfire.Monitoring.Api;
    using Hangfire.Monitoring.Api.Models;
    using Hangfire.Storage.Monitoring;

    using Microsoft.AspNetCore.Mvc;

    public class JobModelFactory : IJobModelFactory
    {
        /// <summary>
        /// Builds absolute URLs from route names, so each route name used below must match a
        /// registered route or the link has no usable URL.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        private readonly IValidationModelFactory _validationFactory;

        public JobModelFactory(IUrlHelper urlHelper, IValidationModelFactory validationFactory)
        {
            // Checking for null here lets every Create call use both fields without checks of its
            // own.
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
            _validationFactory = validationFactory ?? throw new ArgumentNullException(nameof(validationFactory));
        }

        /// <summary>
        /// Create a job started view model for the given job id.
        /// </summary>
        /// <param name="jobId">The job id of the job.</param>
        /// <returns>A job started view model.</returns>
        public JobStartedViewModel Create(int jobId)
        {
            return new JobStartedViewModel
            {
                JobId = jobId,
                Links = new List<Link>
                {
                    new Link(_urlHelper.Link("Predictor.GetJob", new { controller = "Jobs", id = jobId }), "self")
                }
            };
        }

        public JobStatusViewModel Create(JobStatus job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            // The failure check runs first, so a failed job returns the failed shape and never
            // gets the Systems or Advice links.
            if (job.Result is PredictionFailureResult result)
            {
                var (type, detail) = this.CreateDetail(result);

                return new FailedJobStatusViewModel
                {
                    Id = int.Parse(job.Id),
                    Status = "Failed",
                    FailureType = type,
                    History = this.CreateHistory(job).OrderBy(x => x.Date).ToList(),
                    Reason = result.Reason,
                    Detail = detail,
                    Links = new List<Link>
                    {
                        new Link(_urlHelper.Link("Predictor.GetJob", new { controller = "Jobs", id = job.Id }), "self")
                    }
                };
            }

            var viewModel = new JobStatusViewModel
            {
                Id = int.Parse(job.Id),
                Status = job.Status,
                Reason = job.Reason,
                History = this.CreateHistory(job).OrderBy(x => x.Date).ToList(),
                Links = new List<Link>()
                {
                    new Link(_urlHelper.Link("Predictor.GetJob", new { controller = "Jobs", id = job.Id }), "self")
                }
            };

            // Only a success result adds these links; any other result, including null, leaves
            // just the self link.
            if (job.Result is PredictionSuccessResult)
            {
                viewModel.Links.Add(new Link(_urlHelper.Link("Predictor.GetSystemsByJobId", new { controller = "Systems", jobId = job.Id }), "Systems"));
                viewModel.Links.Add(new Link(_urlHelper.Link("Predictor.GetAdvice", new { controller = "Advice", jobId = job.Id }), "Advice"));
            }

            return viewModel;
        }

        private (string, IFailedJobReasonViewModel) CreateDetail(PredictionFailureResult result)
        {
            switch (result)
            {
                // Validation failures carry validation results that become error view models;
                // every other failure subtype falls to the Solver label without errors.
                case InvalidModelPredictionFailureResult detail:
                    return ("Validation", new FailedBuildModelJobReasonViewModel
                    {
                        Status = result.Status,
                        Step = result.Step,
                        Reason = result.Reason,
                        Errors = this._validationFactory.Create(detail.Results)
                    });

                default:
                    return ("Solver", new FailedPredictionJobReasonViewModel
                    {
                        Status = result.Status,
                        Step = result.Step,
                        Reason = result.Reason
                    });
            }
        }

        private IList<JobStatusHistoryViewModel> CreateHistory(JobStatus job)
        {
            // A null History gives an empty list, so the Created entry is dropped even when
            // CreatedAt has a value.
            if (job.History == null)
            {
                return new List<JobStatusHistoryViewModel>();
            }

            var history = new List<JobStatusHistoryViewModel>();
            // The Created entry uses the job's creation time, e.g. a time 1.5 seconds after the
            // Unix epoch gives Date 1500.
            if (job.CreatedAt.HasValue)
            {
                history.Add(new JobStatusHistoryViewModel
                {
                    Date = job.CreatedAt.Value.ToUnixTimeMilliseconds(),
                    Status = "Created",
                });
            }

            foreach (var entry in job.History.OrderBy(x => x.CreatedAt))
            {
                history.Add(new JobStatusHistoryViewModel
                {
                    Date = entry.CreatedAt.ToUnixTimeMilliseconds(),
                    Status = entry.StateName,
                    Reason = entry.Reason
                });
                // A processing state may carry nested steps, which are added unsorted after the
                // state's own entry, relying on the caller's sort by Date.
                if (entry is ProcessingStateHistoryDto processState &&
                    processState.ProcessingHistory != null)
                {
                    history.AddRange(processState.ProcessingHistory.Select(processingHistory => new JobStatusHistoryViewModel
                    {
                        Date = processingHistory.Time.ToUnixTimeMilliseconds(),
                        Status = processingHistory.Status,
                    }));
                }
            }

            return history;
        }
    }
}
