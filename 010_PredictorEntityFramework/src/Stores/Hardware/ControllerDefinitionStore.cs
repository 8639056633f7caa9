/*
 * Persists and looks up controller definitions through the shared hardware definition store, which
 * drives the work while this type supplies only the controller-specific queries. It answers
 * whether a key id is still referenced and finds an existing key by its identifying fields, both
 * against the same PredictorContext handed to the base.
 */
using AutoMapper;
using Core.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Extensions;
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
    public class ControllerDefinitionStore : HardwareDefinitionStore<PredictorModels.Hardware.ControllerDefinition, DiscoveredController, BaseControllerDefinition, Entities.Hardware.ControllerDefinition, UserDefinedControllerDefinition, Entities.Hardware.Keys.ControllerDefinitionKey, PredictorContext>, IControllerDefinitionStore
    {
        /// <summary>
        /// A null loggerFactory passes a null logger to the base rather than failing here.
        /// </summary>
        public ControllerDefinitionStore(PredictorContext context, IMapper mapper, IEqualityComparer<Entities.Hardware.Keys.ControllerDefinitionKey> comparer, IHardwareCache<Entities.Hardware.Keys.ControllerDefinitionKey, Entities.Hardware.ControllerDefinition> cache, IOptionsSnapshot<StoreOptions> optionsAccessor, ILoggerFactory loggerFactory) : base(context, mapper, comparer, cache, optionsAccessor, loggerFactory?.CreateLogger<ControllerDefinitionStore>())
        { }
        
        /// <summary>
        /// The key counts as in use when any controller definition points at it. Failing that, it
        /// counts as in use when a system controller profile's ControllerDefinitionId equals the
        /// id. The first query short-circuits, so the profile table is read only when no definition
        /// matches.
        /// </summary>
        protected override async Task<bool> IsKeyInUse(long keyId, CancellationToken cancellationToken = default)
        {
            if (await Context.AllControllerDefinitions.AnyAsync(x => x.KeyId == keyId, cancellationToken))
                return true;

            return await Context.Set<Entities.Profile.SystemControllerProfile>()
                .AnyAsync(x => x.ControllerDefinitionId != null && x.ControllerDefinitionId == keyId, cancellationToken);
        }
        
        /// <summary>
        /// A controller key is identified by Name plus Platform together. This returns null when no
        /// stored key has both, and the first match when several do.
        /// </summary>
        protected override Task<Entities.Hardware.Keys.ControllerDefinitionKey> InternalFindKey(Entities.Hardware.Keys.ControllerDefinitionKey entity, CancellationToken cancellationToken = default) =>
            Context.ControllerDefinitionKeys.FirstOrDefaultAsync(x => x.Name == entity.Name && x.Platform == entity.Platform, cancellationToken);
    }
}
