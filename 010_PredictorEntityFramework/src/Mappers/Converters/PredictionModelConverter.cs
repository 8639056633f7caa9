/*
 * Copies a prediction model between its model and entity forms. The step list is replaced
 * outright, but the systems collection is merged so existing system objects are updated in place
 * rather than recreated. Systems are matched by id, using Key.SystemId on the entity side and Id
 * on the model side. When no destination is given, a new one with an empty systems list is created
 * first.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Predictor.Models;

namespace Predictor.EntityFramework.Mappers.Converters
{
    public class PredictionModelConverter : ITypeConverter<Models.PredictionModel, Entities.PredictionModel>, ITypeConverter<Entities.PredictionModel, Models.PredictionModel>
    {
        private readonly IMapper _mapper;

        public PredictionModelConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Entities.PredictionModel Convert(Models.PredictionModel source, Entities.PredictionModel destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            destination ??= new Entities.PredictionModel
            {
                Systems = new List<Entities.PredictionModelSystem>()
            };

            destination.Steps = source.Steps.Select(x => _mapper.Map<Entities.PredictionStep>(x)).ToList();
            destination.StepLabel = source.StepLabel;

            // Remove items that are no longer in the collection
            foreach (var existing in destination.Systems.Where(x => source.Systems.All(s => s.Id != x.Key.SystemId)).ToArray())
            {
                destination.Systems.Remove(existing);
            }

            // Add or update items from the generic collection
            foreach (var system in source.Systems)
            {
                var item = destination.Systems.FirstOrDefault(x => x.Key.SystemId == system.Id);

                if (item == null)
                {
                    // New item, just map it
                    var entity = _mapper.Map<Entities.PredictionModelSystem>(system);
                    // Links the new row to its parent model. If the destination was just created
                    // above, its Id is still the default value at this point.
                    entity.PredictionModelId = destination.Id;
                    destination.Systems.Add(entity);
                }
                else
                {
                    // Existing item, do a partial update
                    _mapper.Map(system, item);
                }
            }

            return destination;
        }

        public Models.PredictionModel Convert(Entities.PredictionModel source, Models.PredictionModel destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            destination ??= new Models.PredictionModel
            {
                Systems = new List<Models.PredictionModelSystem>()
            };

            destination.Steps = source.Steps.Select(x => _mapper.Map<Models.PredictionStep>(x)).ToList();
            destination.StepLabel = source.StepLabel;

            // Add or update items from the generic collection
            foreach (var system in source.Systems)
            {
                // This direction has no removal pass. Systems already in the destination but
                // absent from the source stay in the list.
                var item = destination.Systems.FirstOrDefault(x => x.Id == system.Key.SystemId);

                if (item == null)
                {
                    // New item, just map it
                    var model = _mapper.Map<Models.PredictionModelSystem>(system);
                    destination.Systems.Add(model);
                }
                else
                {
                    // Existing item, do a partial update
                    _mapper.Map(system, item);
                }
            }

            return destination;
        }
    }
}
