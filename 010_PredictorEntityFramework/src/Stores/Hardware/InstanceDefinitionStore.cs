/*
 * Hardware definition store for cloud instance definitions. It adds two things to the shared base:
 * how to tell whether a definition key is still referenced, and how to find an existing key by
 * Name and Platform. The base's comparer, cache and options are passed through unchanged, and the
 * logger is created only when a factory is given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Entities.Profile;
using Models = Predictor.Models;

#nullable disable

namespace Predictor.EntityFramework.Stores.Hardware
{
  public class InstanceDefinitionStore : HardwareDefinitionStore<Models.Hardware.InstanceDefinition, Models.Profile.DiscoveredInstance, BaseInstanceDefinition, Predictor.EntityFramework.Entities.Hardware.InstanceDefinition, UserDefinedInstanceDefinition, InstanceDefinitionKey, PredictorContext>, Predictor.Stores.Hardware.IInstanceDefinitionStore
  {
    public InstanceDefinitionStore(PredictorContext context, IMapper mapper, IEqualityComparer<InstanceDefinitionKey> comparer, IHardwareCache<InstanceDefinitionKey, Predictor.EntityFramework.Entities.Hardware.InstanceDefinition> cache, IOptionsSnapshot<StoreOptions> optionsAccessor, ILoggerFactory loggerFactory)
      : base(context, mapper, comparer, cache, optionsAccessor, loggerFactory?.CreateLogger<InstanceDefinitionStore>())
    {
    }

    /// <summary>
    /// A key counts as in use if any instance definition, standard or user-defined, points at it
    /// through KeyId. It also counts if a system instance profile stores it as
    /// InstanceDefinitionId. The profile query runs only when the first check finds nothing.
    /// </summary>
    protected override async Task<bool> IsKeyInUse(long keyId, CancellationToken cancellationToken = default)
    {
      var anyPropertyInUseResult = await Context.AllInstanceDefinitions
        .AnyAsync(x => x.KeyId == keyId, cancellationToken);

      if (!anyPropertyInUseResult)
      {
        anyPropertyInUseResult = await Context
          .Set<Predictor.EntityFramework.Entities.Profile.SystemInstanceProfile>()
          .AnyAsync(x => x.InstanceDefinitionId != null && x.InstanceDefinitionId == keyId,
            cancellationToken);
      }

      return anyPropertyInUseResult;
    }
    
    /// <summary>
    /// Looks up an existing key with the same Name and Platform and returns null when none exists.
    /// If several keys match, FirstOrDefaultAsync returns just one of them.
    /// </summary>
    protected override Task<InstanceDefinitionKey> InternalFindKey(InstanceDefinitionKey entity, CancellationToken cancellationToken = default)
    {
      return Context.InstanceDefinitionKeys
        .FirstOrDefaultAsync(x => x.Name == entity.Name && x.Platform == entity.Platform, cancellationToken);
    }
  }
}
