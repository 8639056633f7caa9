/*
 * Builds or updates a prediction plan system entity from a system result. It copies the id and
 * name and stores a normalized form of the name produced by the injected lookup normalizer.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Shared.EntityFramework.Services;
using Predictor.Models.Results;

namespace Predictor.EntityFramework.Mappers.Converters
{
    public class SystemConverter : ITypeConverter<SystemResult, PredictionPlanSystem>
    {
        private readonly ILookupNormalizer _normalizer;

        public SystemConverter(ILookupNormalizer normalizer)
        {
            _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        public PredictionPlanSystem Convert(SystemResult source, PredictionPlanSystem destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }
                        
            destination ??= new PredictionPlanSystem();
            // An empty id is stored as null, the same as a missing one; for example, Id "" becomes
            // null.
            destination.Id = !string.IsNullOrEmpty(source.Id) ? source.Id : null; // This will let us create IDs for new systems
            destination.Name = source.Name;
            destination.NormalizedName = _normalizer.Normalize(source.Name);

            return destination;
        }
    }
}
