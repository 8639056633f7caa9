/*
 * Turns Hangfire monitoring DTOs into HAL view models for the monitoring API. Each single-item
 * Create overload maps one DTO kind to a view model. Each collection overload runs its elements
 * through the matching single-item overload, then wraps the results in a resource or paged
 * resource collection. Most view models and every collection get a "self" link that the shared
 * IUrlHelper builds from a named route and route values. Timestamps go through
 * ToUnixTimeMilliseconds, and job names come from GetJobName. Every public overload rejects null
 * or empty arguments with ArgumentNullException before mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Extensions;
using Hal;
using Hal.Extensions;
using Hangfire.Common;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
using Microsoft.AspNetCore.Mvc;
// The project's own type, not Hangfire.Storage.Monitoring.AwaitingJobDto.
using AwaitingJobDto = Hangfire.Monitoring.Api.Models.AwaitingJobDto;

namespace Hangfire.Monitoring.Api.ViewModels;

/// <summary>
/// Holds no state except the URL helper, so each Create call depends only on its arguments and that
/// helper.
/// </summary>
public class ModelFactory : IModelFactory
{
    /// <summary>
    /// Every Link call reads this field, so it is set once in the constructor and never replaced.
    /// IUrlHelper is created for an action context, so the links it builds are resolved against
    /// that context.
    /// </summary>
    private readonly IUrlHelper _urlHelper;

    public ModelFactory(IUrlHelper urlHelper)
    {
        // Failing here, at construction, lets every Create method call _urlHelper.Link without its
        // own null check.
        if (urlHelper == null)
        {
            throw new ArgumentNullException("urlHelper");
        }

        _urlHelper = urlHelper;
    }

    /// <summary>
    /// Builds the queue list resource. Each queue passes through
    /// Create(QueueWithTopEnqueuedJobsDto), so one null element throws there and aborts the whole
    /// collection.
    /// </summary>
    public ResourceCollection<QueueViewModel> Create(IEnumerable<QueueWithTopEnqueuedJobsDto> models)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        // "Queues" is passed as the collection's name. The server list below passes "servers" in
        // lower case, so names are not normalised between resources.
        ResourceCollection<QueueViewModel> c =
            models.Select(Create)
                .ToResourceCollection("Queues");
        // The self link is added after the collection is built. Link resolves the route named
        // "queues" and returns null if no route by that name matches these values.
        c.Links.Add(new Link(_urlHelper.Link("queues", new { controller = "queues" }), "self"));

        return c;
    }

    /// <summary>
    /// Maps one queue, with its top enqueued jobs, to a view model linked to the GetQueueByName
    /// route for the queue's name.
    /// </summary>
    public QueueViewModel Create(QueueWithTopEnqueuedJobsDto model)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        // FirstJobs uses the null-conditional operator. A null FirstJobs gives a null EnqueuedJobs
        // rather than an empty list, while each present pair goes through Create(string,
        // EnqueuedJobDto), which throws on an empty key or null value.
        QueueViewModel result = new QueueViewModel
        {
            Fetched = model.Fetched,
            Length = model.Length,
            Name = model.Name,
            EnqueuedJobs = model.FirstJobs?.Select(x => Create(x.Key, x.Value)).ToList(),
            Links =
            [
                new Link(_urlHelper.Link("GetQueueByName", new
                {
                    controller = "queues",
                    name = model.Name
                }), "self")
            ]
        };
        return result;
    }

    /// <summary>
    /// Maps full job details for a single job. The id comes from the caller rather than the DTO,
    /// and it is used both as Id and as the route value for the self link.
    /// </summary>
    public JobViewModel Create(string id, JobDetailsDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        // History elements are statically StateHistoryDto, so Select binds to
        // Create(StateHistoryDto), which routes processing entries at runtime. A null History
        // makes Select throw. Properties is copied into a new dictionary, so the view model never
        // shares the DTO's dictionary, and a null source becomes an empty one.
        return new JobViewModel
        {
            Name = GetJobName(model.Job),
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            ExpireAt = model.ExpireAt.ToUnixTimeMilliseconds(),
            Id = id,
            History = model.History.Select(Create).ToList(),
            Properties = model.Properties == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(model.Properties),
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// The entry point for one history entry. It has no null check, so a null element fails at the
    /// first property read.
    /// </summary>
    protected JobStateHistoryViewModel Create(StateHistoryDto model)
    {
        // The pattern match is what sends processing entries to the richer overload. Without it,
        // Select would only ever call this method, because the element type is StateHistoryDto,
        // and Statuses would be lost.
        if (model is ProcessingStateHistoryDto processingModel)
        {
            return Create(processingModel);
        }

        // Data gets the same treatment as Properties above: copied when present, empty when null.
        return new JobStateHistoryViewModel
        {
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            Reason = model.Reason,
            StateName = model.StateName,
            Data = model.Data == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(model.Data)
        };
    }

    /// <summary>
    /// Produces the processing-state variant. It carries the same base fields as the plain history
    /// entry plus one status view per ProcessingHistory item, in source order. Its return value is
    /// handed back through the base-typed overload above.
    /// </summary>
    protected JobProcessingStateHistoryViewModel Create(ProcessingStateHistoryDto model)
    {
        return new JobProcessingStateHistoryViewModel
        {
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            Reason = model.Reason,
            StateName = model.StateName,
            Data = model.Data == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(model.Data),
            Statuses = model.ProcessingHistory.Select(Create).ToList()
        };
    }

    /// <summary>
    /// Copies the status and converts Time to Unix milliseconds. No link is added, since statuses
    /// are embedded inside a history entry.
    /// </summary>
    protected JobProcessingStatusViewModel Create(JobProcessingStatus model)
    {
        return new JobProcessingStatusViewModel
        {
            Status = model.Status,
            Timestamp = model.Time.ToUnixTimeMilliseconds()
        };
    }

    /// <summary>
    /// Resolves a display name for a job. A null job gives "(Unknown)". Without a usable
    /// DisplayNameAttribute on the method, it falls back to job.ToString(). Otherwise the attribute
    /// text is used as a composite format filled with the job's arguments.
    /// </summary>
    protected string GetJobName(Job job)
    {
        if (job == null)
        {
            return "(Unknown)";
        }

        // The attribute is System.ComponentModel.DisplayNameAttribute, read from job.Method. The
        // "as" cast leaves displayNameAttribute null when the method has no such attribute.
        DisplayNameAttribute displayNameAttribute = job.Method.GetCustomAttribute(typeof(DisplayNameAttribute))
            as DisplayNameAttribute;

        // The null-conditional read folds two cases into one test: a missing attribute and an
        // attribute whose DisplayName is null or empty.
        if (String.IsNullOrEmpty(displayNameAttribute?.DisplayName))
        {
            return job.ToString();
        }
        try
        {
            // Each placeholder is replaced by the matching job argument. For example, "Send mail
            // to {0}" with args ["a@b"] gives "Send mail to a@b". Arguments that no placeholder
            // refers to are ignored.
            return String.Format(displayNameAttribute.DisplayName, job.Args.ToArray());
        }
        catch (FormatException)
        {
            // String.Format throws FormatException when a placeholder index is beyond the argument
            // count or the braces are malformed. For example, "Run {1}" with a single argument
            // lands here and returns "Run {1}" unformatted.
            return displayNameAttribute.DisplayName;
        }
    }

    /// <summary>
    /// Copies each counter straight from StatisticsDto and adds one self link to the "statistics"
    /// route. No values are derived.
    /// </summary>
    public StatisticsViewModel Create(StatisticsDto model)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        StatisticsViewModel result = new StatisticsViewModel
        {
            Deleted = model.Deleted,
            Enqueued = model.Enqueued,
            Failed = model.Failed,
            Processing = model.Processing,
            Queues = model.Queues,
            Recurring = model.Recurring,
            Scheduled = model.Scheduled,
            Servers = model.Servers,
            Succeeded = model.Succeeded,
            Links =
            [
                new Link(_urlHelper.Link("statistics", new { controller = "statistics" }), "self")
            ]
        };
        return result;
    }

    /// <summary>
    /// Each paged overload has the same shape: map every pair through the single-item overload,
    /// wrap the results with total, from and perPage, then add a self link. The self link carries
    /// from and perPage, so for from=20 and perPage=10 it points back at the same page.
    /// </summary>
    public IPagedResource Create(JobList<SucceededJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        // ToPagedResourceCollection takes total first, then from and perPage. Keep the argument
        // order in step with that call, because all three are numeric and a swap would still
        // compile.
        PagedResourceCollection<SucceededJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        // Route values that are not part of the route template are appended as query string
        // parameters by URL generation, so from and perPage can appear in the link even if the
        // route has no segments for them.
        c.Links.Add(new Link(_urlHelper.Link("SucceededJobs", new { controller = "Jobs", from, perPage }), "self"));

        return c;
    }

    /// <summary>
    /// InSucceededState, Result and TotalDuration are copied unchanged. Only SucceededAt is
    /// converted to Unix milliseconds.
    /// </summary>
    public SucceededJobViewModel Create(string id, SucceededJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new SucceededJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            Duration = model.TotalDuration,
            InSucceededState = model.InSucceededState,
            Result = model.Result,
            SucceededAt = model.SucceededAt.ToUnixTimeMilliseconds(),
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Scheduled jobs follow the paged pattern, with the self link on the ScheduledJobs route.
    /// </summary>
    public IPagedResource Create(JobList<ScheduledJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<ScheduledJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("ScheduledJobs", new { controller = "Jobs", from, perPage }), "self"));

        return c;
    }

    /// <summary>
    /// The DTO's EnqueueAt fills the view model's EnqueuedAt. Both EnqueueAt and ScheduledAt are
    /// converted to Unix milliseconds.
    /// </summary>
    public ScheduledJobViewModel Create(string id, ScheduledJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new ScheduledJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            InScheduledState = model.InScheduledState,
            EnqueuedAt = model.EnqueueAt.ToUnixTimeMilliseconds(),
            ScheduledAt = model.ScheduledAt.ToUnixTimeMilliseconds(),
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Failed jobs follow the paged pattern, with the self link on the FailedJobs route.
    /// </summary>
    public IPagedResource Create(JobList<FailedJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<FailedJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");

        c.Links.Add(new Link(_urlHelper.Link("FailedJobs", new
        {
            controller = "Jobs",
            from,
            perPage
        }), "self"));

        return c;
    }

    /// <summary>
    /// All exception fields are passed through as stored. Only FailedAt is converted.
    /// </summary>
    public FailedJobViewModel Create(string id, FailedJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new FailedJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            ExceptionDetails = model.ExceptionDetails,
            ExceptionMessage = model.ExceptionMessage,
            ExceptionType = model.ExceptionType,
            FailedAt = model.FailedAt.ToUnixTimeMilliseconds(),
            InFailedState = model.InFailedState,
            Reason = model.Reason,
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Deleted jobs follow the paged pattern, with the self link on the DeletedJobs route.
    /// </summary>
    public IPagedResource Create(JobList<DeletedJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<DeletedJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("DeletedJobs", new { controller = "Jobs", from, perPage }), "self"));

        return c;
    }

    /// <summary>
    /// Maps a deleted job to its id, name, conversion of DeletedAt and state flag, plus the job's
    /// self link.
    /// </summary>
    public DeletedJobViewModel Create(string id, DeletedJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new DeletedJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            DeletedAt = model.DeletedAt.ToUnixTimeMilliseconds(),
            InDeletedState = model.InDeletedState,
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Processing jobs follow the paged pattern, with the self link on the ProcessingJobs route.
    /// </summary>
    public IPagedResource Create(JobList<ProcessingJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<ProcessingJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("ProcessingJobs", new
        {
            controller = "Jobs",
            from,
            perPage
        }), "self"));

        return c;
    }

    /// <summary>
    /// The DTO's ServerId is exposed as Server and left unchanged. It is not linked to the server
    /// resource.
    /// </summary>
    public ProcessingJobViewModel Create(string id, ProcessingJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new ProcessingJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            InProcessingState = model.InProcessingState,
            StartedAt = model.StartedAt.ToUnixTimeMilliseconds(),
            Server = model.ServerId,
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Uses the project's AwaitingJobDto selected by the alias at the top, so the Create(string,
    /// AwaitingJobDto) overload below is the one chosen for each pair.
    /// </summary>
    public IPagedResource Create(JobList<AwaitingJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<AwaitingJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("AwaitingJobs", new
        {
            controller = "Jobs",
            from,
            perPage
        }), "self"));

        return c;
    }

    /// <summary>
    /// The only job view here that embeds a second resource: the parent job that this job waits on.
    /// </summary>
    public AwaitingJobViewModel Create(string id, AwaitingJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        // The parent gets its own GetJobById link built from ParentId. The job itself gets a
        // second GetJobById link built from its own id, so the response holds two self links at
        // different nesting levels.
        return new AwaitingJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            InAwaitingState = model.InAwaitingState,
            Options = model.Options,
            Parent = new ParentJobViewModel
            {
                Id = model.ParentId,
                State = model.ParentState,
                Links =
                [
                    new Link(_urlHelper.Link("GetJobById", new
                    {
                        controller = "Jobs",
                        id = model.ParentId
                    }), "self")
                ]
            },
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Fetched jobs belong to one queue, so the queue name is required and is also carried in the
    /// self link's route values.
    /// </summary>
    public IPagedResource Create(JobList<FetchedJobDto> models, string queue, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        // An empty queue name is rejected the same way as a null one, because the link built below
        // could not name the queue.
        if (string.IsNullOrEmpty(queue))
        {
            throw new ArgumentNullException("queue");
        }

        PagedResourceCollection<FetchedJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        // The route values include queue along with from and perPage, so the link points to the
        // same page of the same queue's fetched jobs.
        c.Links.Add(new Link(_urlHelper.Link("FetchedJobs", new { controller = "Jobs", queue, from, perPage }),
            "self"));

        return c;
    }

    /// <summary>
    /// Maps a fetched job's FetchedAt, converted to Unix milliseconds, and its State text, plus the
    /// job's self link.
    /// </summary>
    public FetchedJobViewModel Create(string id, FetchedJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new FetchedJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            FetchedAt = model.FetchedAt.ToUnixTimeMilliseconds(),
            State = model.State,
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Used both by the enqueued-jobs page and by the queue view's top jobs list, so both paths
    /// build identical job entries.
    /// </summary>
    public EnqueuedJobViewModel Create(string id, EnqueuedJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new EnqueuedJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            EnqueuedAt = model.EnqueuedAt.ToUnixTimeMilliseconds(),
            InEnqueuedState = model.InEnqueuedState,
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Same as the fetched-jobs overload, but pages enqueued jobs on the EnqueuedJobs route.
    /// </summary>
    public IPagedResource Create(JobList<EnqueuedJobDto> models, string queue, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        if (string.IsNullOrEmpty(queue))
        {
            throw new ArgumentNullException("queue");
        }

        PagedResourceCollection<EnqueuedJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("EnqueuedJobs", new { controller = "Jobs", queue, from, perPage }),
            "self"));

        return c;
    }

    /// <summary>
    /// Retry jobs follow the paged pattern, with the self link on the RetryJobs route.
    /// </summary>
    public IPagedResource Create(JobList<RetryJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        PagedResourceCollection<RetryJobViewModel> c =
            models.Select(x =>
                    Create(x.Key, x.Value))
                .ToPagedResourceCollection(total, from, perPage, "jobs");
        c.Links.Add(new Link(_urlHelper.Link("RetryJobs", new { controller = "Jobs", from, perPage }), "self"));

        return c;
    }

    /// <summary>
    /// Both CreatedAt and RetryAt are converted to Unix milliseconds. State and Reason are copied
    /// unchanged.
    /// </summary>
    public RetryJobViewModel Create(string id, RetryJobDto model)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        return new RetryJobViewModel
        {
            Id = id,
            Name = GetJobName(model.Job),
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            State = model.State,
            Reason = model.Reason,
            RetryAt = model.RetryAt.ToUnixTimeMilliseconds(),
            Links =
            [
                new Link(_urlHelper.Link("GetJobById", new
                {
                    controller = "Jobs",
                    id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Takes a plain IEnumerable rather than a JobList, because recurring jobs carry their id
    /// inside the DTO. The method group Create therefore binds to the one-argument RecurringJobDto
    /// overload.
    /// </summary>
    public IPagedResource Create(IEnumerable<RecurringJobDto> models, int from, int perPage, long total)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        // The same order of total, from and perPage as the other paged overloads is passed here.
        PagedResourceCollection<RecurringJobViewModel> c =
            models.Select(Create)
                .ToPagedResourceCollection(total, from, perPage, "jobs");

        c.Links.Add(new Link(_urlHelper.Link("RecurringJobs", new
        {
            controller = "Jobs",
            from,
            perPage
        }), "self"));

        return c;
    }

    /// <summary>
    /// Id comes from model.Id rather than a caller-supplied key, and there is no emptiness check on
    /// it. The link uses the GetRecurringJobById route instead of GetJobById.
    /// </summary>
    public RecurringJobViewModel Create(RecurringJobDto model)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        // TimeZoneId is exposed as TimeZone. LastExecution, NextExecution and CreatedAt each go
        // through ToUnixTimeMilliseconds, and Cron, Queue and LastJobState are copied as text.
        return new RecurringJobViewModel
        {
            Id = model.Id,
            Name = GetJobName(model.Job),
            CreatedAt = model.CreatedAt.ToUnixTimeMilliseconds(),
            Cron = model.Cron,
            LastExecution = model.LastExecution.ToUnixTimeMilliseconds(),
            LastJobId = model.LastJobId,
            LastJobState = model.LastJobState,
            NextExecution = model.NextExecution.ToUnixTimeMilliseconds(),
            Queue = model.Queue,
            Removed = model.Removed,
            TimeZone = model.TimeZoneId,
            Links =
            [
                new Link(_urlHelper.Link("GetRecurringJobById", new
                {
                    controller = "Jobs",
                    id = model.Id
                }), "self")
            ]
        };
    }

    /// <summary>
    /// Builds the server list. Each server passes through Create(ServerDto), and the collection is
    /// named "servers" with a self link on the Servers route.
    /// </summary>
    public ResourceCollection<ServerViewModel> Create(IEnumerable<ServerDto> models)
    {
        if (models == null)
        {
            throw new ArgumentNullException("models");
        }

        ResourceCollection<ServerViewModel> c =
            models.Select(Create)
                .ToResourceCollection("servers");
        c.Links.Add(new Link(_urlHelper.Link("Servers", new { controller = "Servers" }), "self"));

        return c;
    }

    /// <summary>
    /// Maps one server. The full name becomes the id, and each queue it listens on becomes an
    /// embedded queue entry with its own link.
    /// </summary>
    public ServerViewModel Create(ServerDto model)
    {
        if (model == null)
        {
            throw new ArgumentNullException("model");
        }

        // Id keeps the whole server name, while Name keeps only the text before the first colon.
        // For example, "web1:4242:abc" gives Id "web1:4242:abc" and Name "web1", and a name
        // without a colon appears unchanged in both. The self link uses the full name, so the
        // server can be looked up again by its exact id.
        return new ServerViewModel
        {
            Heartbeat = model.Heartbeat.ToUnixTimeMilliseconds(),
            Id = model.Name,
            Name = model.Name.Split(':').FirstOrDefault() ?? model.Name,
            StartedAt = model.StartedAt.ToUnixTimeMilliseconds(),
            WorkersCount = model.WorkersCount,
            Queues = model.Queues.Select(x => new EmbeddedQueueViewModel
            {
                Name = x,
                Links =
                [
                    new Link(_urlHelper.Link("GetQueueByName", new
                    {
                        controller = "Queues",
                        name = x
                    }), "self")
                ]
            }).ToList(),
            Links =
            [
                new Link(_urlHelper.Link("GetServerById", new
                {
                    controller = "Servers",
                    id = model.Name
                }), "self")
            ]
        };
    }
}
