/*
 * Maps prediction results between entity and model forms. Entities become one of three model
 * result classes chosen from the stored status text, and only success results map back to
 * entities. The reverse direction rebuilds the systems list but reuses existing SystemResult
 * objects that match, so their other state survives the update.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Results;
using Predictor.Models;

namespace Predictor.EntityFramework.Mappers.Converters
{
    public class PredictionResultConverter : ITypeConverter<Entities.PredictionResult, Models.PredictionResult>, ITypeConverter<Models.PredictionSuccessResult, Entities.PredictionResult>
    {
        private readonly IMapper _mapper;

        public PredictionResultConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Models.PredictionResult Convert(Entities.PredictionResult source, Models.PredictionResult destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Status matching ignores case, so "SUCCESS" gives a success result and "invalid
            // model" gives the invalid-model failure. Any other status, including null, falls
            // through to the generic failure result.
            if (string.Equals("success", source.Status, StringComparison.OrdinalIgnoreCase))
            {
                return _mapper.Map<PredictionSuccessResult>(source);
            }

            if (string.Equals("Invalid Model", source.Status, StringComparison.OrdinalIgnoreCase))
            {
                return _mapper.Map<InvalidModelPredictionFailureResult>(source);
            }

            return _mapper.Map<PredictionFailureResult>(source);
        }

        public Entities.PredictionResult Convert(PredictionSuccessResult source, Entities.PredictionResult destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            destination ??= new Entities.PredictionResult
            {
                Id = source.Id,
                Systems = new List<SystemResult>()
            };

            destination.Status = source.Status;
            // A success result has no failure data, so any reason or step left on this entity from
            // an earlier failed run is cleared.
            destination.FailureReason = null;
            destination.FailureStep = null;
            destination.TotalSteps = source.TotalSteps;
            destination.Notes = _mapper.Map<List<Note>>(source.Notes);
            
            // The current systems are copied before Clear so they can still be matched. Systems
            // not present in the source are dropped from the result.
            var oldSystems = destination.Systems.ToList();
            destination.Systems.Clear();

            foreach (var system in source.Systems)
            {
                SystemResult item = system.Id == null 
                    ? oldSystems.FirstOrDefault(x => x.System.NormalizedName == _mapper.Map<Shared.EntityFramework.Entities.System>(system).NormalizedName) // New system, match on name only
                    : oldSystems.FirstOrDefault(x => x.SystemId == system.Id);

                if (item == null)
                {
                    // New item, just map it
                    var model = _mapper.Map<SystemResult>(system);
                    destination.Systems.Add(model);
                }
                else
                {
                    // Existing item, do a partial update
                    destination.Systems.Add(_mapper.Map(system, item));
                }
            }

            return destination;
        }
    }
}
