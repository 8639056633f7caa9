/*
 * Supplies the disk-specific parts of a generic hardware definition store. The constructor passes
 * the context, mapper, key comparer, cache and options to the base class, plus a logger only when
 * a logger factory is given. The two overrides below find stored keys by name and platform and
 * report whether a key is still referenced.
 */
using AutoMapper;
using Core.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Stores.Hardware;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.EntityFramework.Stores.Hardware;

public class DiskDefinitionStore(
    PredictorContext context,
    IMapper mapper,
    IEqualityComparer<DiskDefinitionKey> comparer,
    IHardwareCache<DiskDefinitionKey, Predictor.EntityFramework.Entities.Hardware.DiskDefinition> cache,
    IOptionsSnapshot<StoreOptions> optionsAccessor,
    ILoggerFactory? loggerFactory
    )
    : HardwareDefinitionStore<Predictor.Models.Hardware.DiskDefinition, DiscoveredDisk, BaseDiskDefinition, Predictor.EntityFramework.Entities.Hardware.DiskDefinition, UserDefinedDiskDefinition, DiskDefinitionKey, PredictorContext>(
        context,
        mapper,
        comparer,
        cache,
        optionsAccessor,
        loggerFactory?.CreateLogger<DiskDefinitionStore>()
    ),
      IDiskDefinitionStore
{
    /// <summary>
    /// Returns the first stored key with the same name and platform as the given key, or null when
    /// none exists; any other fields of the given key play no part in the match.
    /// </summary>
    protected override Task<DiskDefinitionKey?> InternalFindKey(DiskDefinitionKey entity, CancellationToken cancellationToken = default)
    {
        return Context
            .DiskDefinitionKeys
            .FirstOrDefaultAsync(x => x.Name == entity.Name && (int)x.Platform == (int)entity.Platform, cancellationToken);
    }

    /// <summary>
    /// A key counts as in use while any disk definition or system disk profile refers to its id.
    /// </summary>
    protected override async Task<bool> IsKeyInUse(long keyId, CancellationToken cancellationToken = default)
    {
        var isInUse = await Context
            .AllDiskDefinitions
            .AnyAsync(x => x.KeyId == keyId, cancellationToken);

        // The profile table is queried only when no disk definition uses the key, so an answer of
        // true from the first query skips the second round trip.
        if (!isInUse)
        {
            // Profiles without a disk definition have a null id and are excluded before the
            // comparison.
            isInUse = await Context
                .Set<SystemDiskProfile>()
                .AnyAsync(x => x.DiskDefinitionId != null && x.DiskDefinitionId == keyId, cancellationToken);
        }

        return isInUse;
    }
}
