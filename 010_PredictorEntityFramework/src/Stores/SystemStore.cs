/*
 * Extends the shared system store with job-scoped system lookups, fixed per-platform thread
 * speedup tables and a reset of the system model input table. The job lookups query systems first,
 * then load the matching job/system link rows into the same context before mapping, so the mapped
 * models carry that job's data. The speedup tables are built once in the constructor, never change
 * afterwards, and are read by the three speedup getters. Every public method first checks disposal
 * and cancellation.
 */
using System.Collections.ObjectModel;
using AutoMapper;
using Core;
using Extensions.EntityFramework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Extensions;
using Predictor.Models.Hardware;
using Predictor.Stores;
using Shared.EntityFramework.Services;
using Shared.Extensions;
using Shared.Models;

namespace Predictor.EntityFramework.Stores;

/// <inheritdoc cref="ISystemStore" />
public class SystemStore : Shared.EntityFramework.Stores.SystemStore, ISystemStore
{
    /// <summary>
    /// Keyed by platform, then by threads per core; in every entry the list holds as many factors
    /// as its key, starting at 1.0.
    /// </summary>
    private readonly IReadOnlyDictionary<PlatformType, IReadOnlyDictionary<int, IReadOnlyList<decimal>>>
        _speedupFactors;

    /// <summary>
    /// Null when the base context is not a PredictorContext; the methods below dereference it with
    /// the null-forgiving operator.
    /// </summary>
    protected new PredictorContext? Context => base.Context as PredictorContext;

    /// <inheritdoc />
    public SystemStore(PredictorContext context, IMapper mapper, ILookupNormalizer normalizer,
        ILoggerFactory loggerFactory) : base(context, mapper, normalizer, loggerFactory)
    {
        // The three Intel-like platforms share this one instance, which has no entries for 4 or 8
        // threads per core.
        IReadOnlyDictionary<int, IReadOnlyList<decimal>> intelFactors = new ReadOnlyDictionary<int, IReadOnlyList<decimal>>(
            new Dictionary<int, IReadOnlyList<decimal>>
            {
                { 1, new List<decimal> { 1.0m }.AsReadOnly() },
                { 2, new List<decimal> { 1.0m, 1.2m }.AsReadOnly() }
            });
        IReadOnlyDictionary<int, IReadOnlyList<decimal>> amdFactors = new ReadOnlyDictionary<int, IReadOnlyList<decimal>>(
            new Dictionary<int, IReadOnlyList<decimal>>
            {
                { 1, new List<decimal> { 1.0m }.AsReadOnly() },
                { 2, new List<decimal> { 1.0m, 1.2m }.AsReadOnly() },
                { 4, new List<decimal> { 1.0m, 1.6m, 1.86m, 1.94m }.AsReadOnly() },
                { 8, new List<decimal> { 1.0m, 1.7m, 2.2m, 2.6m, 2.8m, 2.9m, 2.95m, 3.0m }.AsReadOnly() }
            });
        IReadOnlyDictionary<int, IReadOnlyList<decimal>> sparcFactors = new ReadOnlyDictionary<int, IReadOnlyList<decimal>>(
            new Dictionary<int, IReadOnlyList<decimal>>
            {
                { 1, new List<decimal> { 1.0m }.AsReadOnly() },
                { 2, new List<decimal> { 1.0m, 1.3m }.AsReadOnly() },
                { 4, new List<decimal> { 1.0m, 1.5m, 1.65m, 1.8m }.AsReadOnly() },
                { 8, new List<decimal> { 1.0m, 1.45m, 1.67m, 1.88m, 1.92m, 1.96m, 1.99m, 2.02m }.AsReadOnly() }
            });
        // Platforms missing here make both speedup getters return null.
        _speedupFactors = new ReadOnlyDictionary<PlatformType, IReadOnlyDictionary<int, IReadOnlyList<decimal>>>(
            new Dictionary<PlatformType, IReadOnlyDictionary<int, IReadOnlyList<decimal>>>
            {
                { PlatformType.UnknownIntel32, intelFactors },
                { PlatformType.UnknownIntel64, intelFactors },
                { PlatformType.UnknownGenericX86, intelFactors },
                { PlatformType.UnknownAmd64, amdFactors },
                { PlatformType.UnknownSparc64, sparcFactors }
            });
    }

    /// <inheritdoc />
    public async Task<IList<Shared.Models.System>> FindByJobIdAsync(int jobId,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();

        var systems = await DbSet.Where(r => r.JobSystemDatas.Any(jsd => jsd.JobId == jobId))
            .ToListAsync(cancellationToken);
        // Must run after the system query and before mapping: the context's relationship fixup
        // attaches these rows to the already loaded systems, limiting their JobSystemDatas to this
        // job when nothing else is tracked.
        await Context!.JobSystemDatas.Where(jsd => jsd.JobId == jobId).LoadAsync(cancellationToken);

        return Mapper.Map<IList<Shared.Models.System>>(systems);
    }

    /// <inheritdoc />
    public async Task<Shared.Models.System?> FindByIdForJobAsync(string systemId, int jobId,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();

        // Throws when more than one system has this id.
        var system = await DbSet.SingleOrDefaultAsync(r => r.Id == systemId, cancellationToken);
        // An unknown system returns before any link rows are loaded.
        if (system == null) return null;
        await Context!.JobSystemDatas.Where(jsd =>
            jsd.SystemId == systemId && jsd.JobId == jobId).LoadAsync(cancellationToken);

        return Mapper.Map<Shared.Models.System>(system);
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<decimal>?> GetThreadSpeedupFactorsAsync(PlatformType platform, int threadsPerCore,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();
        IReadOnlyList<decimal>? factors = null;
        // Example: UnknownAmd64 with 4 gives [1.0, 1.6, 1.86, 1.94]; UnknownIntel64 with 4 finds
        // the platform but no key 4, so the result is null.
        if (_speedupFactors.GetValueOrDefault(platform) is { } factorsByThreadsPerCore)
            factors = factorsByThreadsPerCore.GetValueOrDefault(threadsPerCore);

        // The lookup is synchronous, so the result is wrapped in an already completed task.
        return Task.FromResult(factors);
    }

    /// <inheritdoc />
    public Task<IReadOnlyDictionary<int, IReadOnlyList<decimal>>?> GetThreadSpeedupFactorsAsync(PlatformType platform,
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();
        // Returns the shared read-only table for the platform, or null when it has none.
        return Task.FromResult(_speedupFactors.GetValueOrDefault(platform));
    }

    /// <inheritdoc />
    public Task<IList<PlatformType>?> GetThreadSpeedupFactorPlatformsAsync(
        CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();
        // Copies the keys into a new list on each call, so the result is never null despite the
        // nullable type.
        return Task.FromResult<IList<PlatformType>?>(_speedupFactors.Keys.ToList());
    }

    /// <inheritdoc />
    public async Task<Result<int>> ClearSystemModelInputCache(CancellationToken cancellationToken = default)
    {
        ThrowIfDisposed();
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Any exception from the truncate, cancellation included, is caught below and returned
            // as a failed result instead of being thrown.
            var recordsRemoved = await Context!.TruncateTableAsync<SystemModelInput>(cancellationToken);
            Logger.LogDebug($"Removed {recordsRemoved} rows from system model input table.");
            // The count of removed rows is passed to the caller inside the successful result.
            return Result<int>.Success(recordsRemoved);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Failed to truncate system model input table.");
            return Result<int>.Failure(e);
        }
    }
}
