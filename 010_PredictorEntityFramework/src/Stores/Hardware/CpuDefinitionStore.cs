/*
 * Persists and looks up CPU definitions on top of the shared hardware definition store, adding the
 * CPU-specific queries. Unlike a controller key, a CPU key is identified by five fields: Name,
 * Platform, Cores, Threads and MHz. Both the discovered-key lookup and the key lookup compare all
 * five. Key usage is checked against CPU definitions first and system CPU profiles second.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Extensions;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Stores.Hardware;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using PredictorModels = Predictor.Models;

namespace Predictor.EntityFramework.Stores.Hardware
{
    public class CpuDefinitionStore : HardwareDefinitionStore<PredictorModels.Hardware.CpuDefinition, DiscoveredCpu, BaseCpuDefinition, Entities.Hardware.CpuDefinition, UserDefinedCpuDefinition, Entities.Hardware.Keys.CpuDefinitionKey, PredictorContext>, ICpuDefinitionStore
    {
        /// <summary>
        /// loggerFactory may be null, in which case the base receives a null logger.
        /// </summary>
        public CpuDefinitionStore(PredictorContext context, IMapper mapper, IEqualityComparer<CpuDefinitionKey> comparer, IHardwareCache<CpuDefinitionKey, Entities.Hardware.CpuDefinition> cache, IOptionsSnapshot<StoreOptions> optionsAccessor, ILoggerFactory loggerFactory) : base(context, mapper, comparer, cache, optionsAccessor, loggerFactory?.CreateLogger<CpuDefinitionStore>())
        { }

        /// <summary>
        /// True as soon as any CPU definition uses the key. Otherwise it is true only if a system
        /// CPU profile's CpuDefinitionId equals keyId, so a key with neither reference counts as
        /// free.
        /// </summary>
        protected override async Task<bool> IsKeyInUse(long keyId, CancellationToken cancellationToken = default)
        {
            if (await Context.AllCpuDefinitions.AnyAsync(x => x.KeyId == keyId, cancellationToken))
                return true;

            return await Context.Set<Entities.Profile.SystemCpuProfile>()
                .AnyAsync(x => x.CpuDefinitionId != null && x.CpuDefinitionId == keyId, cancellationToken);
        }

        /// <summary>
        /// Builds, without running, a query over every BaseCpuDefinition whose key matches the
        /// discovered key on all five fields, and Include loads each result's Key with it. A CPU
        /// discovered with 8 cores but stored with 16 matches nothing.
        /// </summary>
        protected override IQueryable<BaseCpuDefinition> FindByDiscoveredKeyQuery(CpuDefinitionKey discoveredKey) =>
                Context.Set<BaseCpuDefinition>()
                    .Include(x => x.Key)
                    .Where(x => x.Key.Name == discoveredKey.Name && x.Key.Platform == discoveredKey.Platform
                                                                 && x.Key.Cores == discoveredKey.Cores &&
                                                                 x.Key.Threads == discoveredKey.Threads &&
                                                                 x.Key.MHz == discoveredKey.MHz);

        /// <summary>
        /// Uses the same five-field match as the discovered-key query, but against the key table
        /// itself, and resolves to null when no key matches.
        /// </summary>
        protected override Task<CpuDefinitionKey> InternalFindKey(CpuDefinitionKey entity, CancellationToken cancellationToken = default) =>
                Context.CpuDefinitionKeys.FirstOrDefaultAsync(
                    x => x.Name == entity.Name && x.Platform == entity.Platform && x.Cores == entity.Cores &&
                         x.Threads == entity.Threads && x.MHz == entity.MHz, cancellationToken);
    }
}
