/*
 * AutoMapper value resolver that reduces a plan event's workloads to their names. It needs no
 * mapper and returns null when the list is missing or marked as all workloads.
 */
using AutoMapper;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using System.Collections.Generic;
using System.Linq;

namespace Predictor.Services.Solve.Mappers
{
    public class EventWorkloadResolver
        : IValueResolver<IPlanWorkloadsEvent, Models.Events.IWorkloadEvent, IList<string>>
    {
        public IList<string> Resolve(IPlanWorkloadsEvent source, Models.Events.IWorkloadEvent destination, IList<string> destMember, ResolutionContext context)
        {
            if (source.Workloads == null || source.Workloads.FirstOrDefault()?.Name == "All workloads")
            {
                return null;
            }
            else
            {
                // Only the names are kept, in source order, and duplicates stay. An empty list
                // gives an empty list, because only a first entry named "All workloads" leads to
                // null.
                return source.Workloads.Select(x => x.Name).ToList();
            }
        }
    }
}
