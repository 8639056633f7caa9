/*
 * Converts plan event systems between model and entity forms in both directions. Each direction
 * splits on whether the source is the host variant or the plain variant, and the injected mapper
 * maps it onto the matching class on the other side. The passed destination is filled in place
 * only when it already has the matching class.
 */
using AutoMapper;
using Predictor.Models.Plan;

namespace Predictor.EntityFramework.Mappers.Converters.Plan
{
    public class PlanEventSystemConverter : ITypeConverter<Models.Plan.IPlanEventSystem, EntityFramework.Entities.Plan.IPlanEventSystem>, ITypeConverter<EntityFramework.Entities.Plan.IPlanEventSystem, Models.Plan.IPlanEventSystem>
    {
        private readonly IMapper _mapper;

        public PlanEventSystemConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public EntityFramework.Entities.Plan.IPlanEventSystem Convert(Models.Plan.IPlanEventSystem source, EntityFramework.Entities.Plan.IPlanEventSystem destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            if (source is PlanEventHostSystem host)
            {
                return destination is EntityFramework.Entities.Plan.PlanEventHostSystem hostDest
                    ? _mapper.Map(host, hostDest)
                    : _mapper.Map<EntityFramework.Entities.Plan.PlanEventHostSystem>(host);
            }

            // Any source that is not a host system is cast to PlanEventSystem, so another
            // implementation of the interface would throw InvalidCastException. A host destination
            // is not reused for a plain source; a new PlanEventSystem is mapped instead.
            return destination == null || destination is EntityFramework.Entities.Plan.PlanEventHostSystem
                ? _mapper.Map<EntityFramework.Entities.Plan.PlanEventSystem>((PlanEventSystem)source)
                : _mapper.Map((PlanEventSystem)source, (EntityFramework.Entities.Plan.PlanEventSystem)destination);
        }

        public Models.Plan.IPlanEventSystem Convert(EntityFramework.Entities.Plan.IPlanEventSystem source, Models.Plan.IPlanEventSystem destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            if (source is EntityFramework.Entities.Plan.PlanEventHostSystem host)
            {
                return destination is PlanEventHostSystem hostDest
                    ? _mapper.Map(host, hostDest)
                    : _mapper.Map<PlanEventHostSystem>(host);
            }

            // Mirrors the model-to-entity rules. A host destination or none gives a fresh model
            // PlanEventSystem; otherwise the destination is cast and filled in place.
            return destination == null || destination is PlanEventHostSystem
                ? _mapper.Map<PlanEventSystem>((EntityFramework.Entities.Plan.PlanEventSystem)source)
                : _mapper.Map((EntityFramework.Entities.Plan.PlanEventSystem)source, (PlanEventSystem)destination);
        }
    }
}
