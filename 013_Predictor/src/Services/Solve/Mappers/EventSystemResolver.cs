/*
 * AutoMapper value resolver that turns a plan event's system list into prediction event systems.
 * The injected mapper maps each element, and the resolver returns null when the list is missing or
 * marked as all systems.
 */
using AutoMapper;
using Predictor.Models;
using Predictor.Models.Events;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Predictor.Services.Solve.Mappers
{
    public class EventSystemResolver
        : IValueResolver<IPlanSystemsEvent, ISystemsEvent, IList<PredictionEventSystem>>
    {
        readonly IMapper _mapper;
        public EventSystemResolver(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IList<PredictionEventSystem> Resolve(IPlanSystemsEvent source, ISystemsEvent destination, IList<PredictionEventSystem> destMember, ResolutionContext context)
        {
            // Only the first entry is checked: if it is named "All systems", the rest of the list
            // is ignored and null is returned. An empty list gets past this check and maps to an
            // empty list.
            if(source.Systems == null || source.Systems.FirstOrDefault()?.Name == "All systems")
            {
                return null;
            }
            else
            {
                return _mapper.Map<List<PredictionEventSystem>>(source.Systems);
            }
        }
    }
}
