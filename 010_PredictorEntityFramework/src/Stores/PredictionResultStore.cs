/*
 * Reads prediction results, their notes, and the groups and metrics of a system from the Entity
 * Framework context, always keyed by a job id reached through the prediction a result belongs to.
 * Entities are turned into models with AutoMapper. Groups are not stored: a CPU and an IO group
 * are built in memory when the system has matching results, and metrics come from a fixed switch
 * on the group name. When a note or group lookup finds nothing, Context.VerifyAsync checks the job
 * before an empty list is returned.
 */
using System.Linq.Expressions;

using AutoMapper;

using Core.EntityFramework.Stores;
using Core.Exceptions;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Predictor.EntityFramework.Extensions;
using Predictor.Models;
using Predictor.Models.Results;
using Predictor.Stores;

using Shared.EntityFramework.Services;

namespace Predictor.EntityFramework.Stores
{
    public class PredictionResultStore : GenericEntityStore<Entities.PredictionResult, int, Models.PredictionResult, PredictorContext>, IPredictionResultStore
    {
        private readonly ILookupNormalizer _normalizer;

        /// <summary>
        /// The base store receives the mapper, a logger typed to this class and the Systems
        /// expression; the normalizer is kept here for group and metric Ids.
        /// </summary>
        public PredictionResultStore(PredictorContext context, ILookupNormalizer normalizer, IMapper mapper,
            ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory.CreateLogger<PredictionResultStore>(),
            x=>x.Systems)
        {
            _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        protected override Task<Entities.PredictionResult?> InternalFindByEntity(
            Entities.PredictionResult entity,
            CancellationToken cancellationToken = default)
        {
            // Matches only on Id; no other column of the given entity takes part.
            return DbSet.FirstOrDefaultAsync(x => x.Id.Equals(entity.Id), cancellationToken);
        }


        public async Task<Models.PredictionResult?> FindByJobIdAsync(int jobId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // Results hold no job id, so they are joined to Predictions on PredictionId to filter
            // by JobId. Systems and their WorkloadResults are loaded so the mapped model carries
            // them. SingleOrDefaultAsync throws if the job has more than one result.
            var entity = await Context.Set<Entities.PredictionResult>()
                .Join(Context.Predictions, r=>r.PredictionId, pid=>pid.Id, (r,pid)=>new {r, pid})
                .Where(x=>x.pid.JobId != null && x.pid.JobId == jobId)
                .Select(x=>x.r)
                .Include(x => x.Systems)
                .ThenInclude(x => x.WorkloadResults)
                .SingleOrDefaultAsync(cancellationToken);

            var result = Mapper.Map<Models.PredictionResult>(entity);
            return result;
        }

        public async Task<IList<Note>> FindNotesByJobIdAsync(int jobId, Expression<Func<IQueryable<Note>, IQueryable<Note>>>? query=null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // Two joins: notes to their result on ResultId, then results to this job's predictions
            // on PredictionId, keeping only the Note entities.
            var notesQuery = Context.PredictionResults
                .Join(Context.Notes, pr=>pr.Id, n=>n.ResultId,
                    (pr, n)=>new {pr,n})
                .Join(Context.Predictions.Where(x=>x.JobId!=null && x.JobId==jobId), q=>q.pr.PredictionId,
                     p=>p.Id, (q,p)=>q.n);

            // The caller's query over model Notes is mapped to one over entity Notes. Compiling it
            // and running it on the IQueryable still builds query operators, so its filters run in
            // the database before ToListAsync.
            var results = await (query != null
                    ? Mapper.Map<Expression<Func<IQueryable<Entities.Results.Note>, IQueryable<Entities.Results.Note>>>>(query)
                        .Compile()
                        .Invoke(notesQuery)
                    : notesQuery)
                .ToListAsync(cancellationToken);

            // No notes is not an error by itself; the context checks the job first, and if that
            // returns, an empty list is mapped.
            if (results is null || !results.Any())
            {
                await Context.VerifyAsync(jobId);
            }

            var notes = Mapper.Map<List<Note>>(results);
            return notes;
        }

        public async Task<IList<Group>> FindGroupsBySystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // An empty string throws ArgumentNullException just as null does.
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var groups = new List<Group>();

            // Example: the system has CPU results in some prediction of the job but no IO results,
            // so the list holds only CPUbyWL.
            var hasCpu = await Context.Predictions
                .Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .AnyAsync(x => x.CpuResults.Count > 0, cancellationToken);

            if (hasCpu)
            {
                groups.Add(InvokeCreateCpuGroup());
            }

            var hasIo = await Context.Predictions
                .Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .AnyAsync(x => x.IoResults.Count > 0, cancellationToken);

            if (hasIo)
            {
                groups.Add(InvokeCreateIoGroup());
            }

            // When neither group applies, the context checks the job and system pair before the
            // empty list is returned.
            if (!groups.Any())
            {
                await Context.VerifyAsync(jobId, systemId);
            }

            return groups;

        }

        public async Task<Group?> FindGroupByNameAsync(int jobId, string systemId, string name, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Groups are rebuilt on every call. Matching ignores case, so "io" finds the IO group.
            return (await FindGroupsBySystemAsync(jobId, systemId, cancellationToken))
                .FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<IList<Metric>> GetAllMetricsForGroupAsync(int jobId, string systemId, string groupName,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            var group = await FindGroupByNameAsync(jobId, systemId, groupName, cancellationToken);
            if (group is null)
            {
                // A missing group is an error here, unlike FindGroupByNameAsync, which returns
                // null.
                throw new NotFoundException($"Group '{groupName}' for system '{systemId}' and job '{jobId}' was not found.");
            }

            // The group's own Name is passed, not groupName, because the switch is case-sensitive:
            // "cpubywl" resolves to "CPUbyWL" and gets its metrics.
            return GetMetricsForGroup(group.Name);
        }


        /// <summary>
        /// The group Id is the normalized form of its display name.
        /// </summary>
        protected Group InvokeCreateCpuGroup()
        {
            var group = new Group
            {
                Id = _normalizer.Normalize("CPUbyWL"), Name = "CPUbyWL"
            };
            return group;
        }

        /// <summary>
        /// A new single-item list, holding only the Busy metric, is built on each call.
        /// </summary>
        protected IList<Metric> InvokeGetCpuMetrics()
        {
            return new List<Metric>
            {
                new()
                {
                    Id = _normalizer.Normalize("Busy"),
                    Name = "Busy"
                }
            };
        }

        protected Group InvokeCreateIoGroup()
        {
            var group = new Group()
            {
                Id = _normalizer.Normalize("IO"),
                Name = "IO"
            };
            return group;
        }

        /// <summary>
        /// The IO group uses the same single Busy metric as the CPU group.
        /// </summary>
        protected IList<Metric> InvokeGetIoMetrics()
        {
            return new List<Metric>()
            {
                new()
                {
                    Id = _normalizer.Normalize("Busy"),
                    Name = "Busy"
                }
            };
        }

        protected IList<Metric> GetMetricsForGroup(string name)
        {
            // Needs the exact case of a group name; any other name gives an empty list rather than
            // an error.
            return name switch
            {
                "CPUbyWL" => InvokeGetCpuMetrics(),
                "IO" => InvokeGetIoMetrics(),
                _ => new List<Metric>()
            };
        }
    }
}
