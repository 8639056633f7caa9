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
    /// <summary>
    /// AutoMapper value resolver that turns a plan event's virtual machine list into prediction
    /// event systems, using the injected mapper for the elements. It returns null when the list is
    /// missing or marked as all virtual machines.
    /// </summary>
    public class EventVirtualMachinesResolver
        : IValueResolver<IPlanVirtualMachinesEvent, IVirtualMachinesEvent, IList<PredictionEventSystem>>
    {
        readonly IMapper _mapper;
        public EventVirtualMachinesResolver(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IList<PredictionEventSystem> Resolve(IPlanVirtualMachinesEvent source, IVirtualMachinesEvent destination, IList<PredictionEventSystem> destMember, ResolutionContext context)
        {
            // Only the first entry's name is compared, so a list that begins with "All virtual
            // machines" yields null whatever else it holds. An empty list maps to an empty list.
            if (source.VirtualMachines == null || source.VirtualMachines.FirstOrDefault()?.Name == "All virtual machines")
            {
                return null;
            }
            else
            {
                return _mapper.Map<List<PredictionEventSystem>>(source.VirtualMachines);
            }
        }
    }
}
