/*
 * AutoMapper converter that writes an edit view model onto a PredictionPlan, either updating the
 * given plan or creating a new one. It copies the plain fields and maps steps, systems and
 * baseline systems through the injected mapper. It then rebuilds the event list, reusing any
 * matching existing event. Finally it stamps audit data and rewrites copy-system events whose
 * source is a host. That last pass must run after Events is assigned, because the solve model
 * service reads the updated plan to build each event's context.
 */
using AutoMapper;
using Core.Models;
using Predictor.Api.ViewModels.Plan.Events;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using Predictor.Models.Validation;
using Predictor.Services;
using Predictor.Services.Solve;
using Shared.Extensions;
using Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Api.ViewModels.Plan
{
    public class EditPredictionPlanConverter : ITypeConverter<EditPredictionPlanViewModel, PredictionPlan>
    {
        private readonly IMapper _mapper;
        private readonly ISolveModelService _solveModelService;

        public EditPredictionPlanConverter(IMapper mapper,
                                           ISolveModelService solveModelService)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _solveModelService = solveModelService ?? throw new ArgumentNullException(nameof(solveModelService));
        }

        public PredictionPlan Convert(EditPredictionPlanViewModel source, PredictionPlan destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Captured before the null replacement below, so Created is only set on plans built
            // here.
            var isNew = destination == null;

            if (destination == null)
            {
                destination = new PredictionPlan();
            }

            destination.Name = source.Name;
            destination.Description = source.Description;
            destination.Status = source.Status;
            destination.Steps = _mapper.Map<PlanStepViewModel, PlanStep>(source.Steps, destination.Steps);
            destination.Systems = _mapper.Map<IList<PlanSystemViewModel>, IList<PlanSystem>>(source.Systems, destination.Systems);
            destination.BaselineSystems = _mapper.Map<IList<PlanBaseSystemViewModel>, IList<PlanBaseSystem>>(source.BaselineSystems, destination.BaselineSystems);

            var eventList = new List<IPlanEvent>();

            if (source.Events != null)
            foreach (var @event in source.Events)
            {
                // An event matches on type, id, step and name. A match is updated in place by the
                // mapper, and anything else is mapped into a new event. Stored events absent from
                // the source are dropped, because the list is replaced wholesale.
                var existingEvent = destination.Events.FirstOrDefault(x => x.Type == @event.Type && x.Id == @event.Id && x.Step == @event.Step && x.Name == @event.Name);

                if (existingEvent != null)
                {
                    eventList.Add(_mapper.Map(@event, existingEvent));
                }
                else
                {
                    eventList.Add(_mapper.Map<IPlanEvent>(@event));
                }
            }

            destination.Events = eventList;

            destination.Modified = new Audit
            {
                By = source.ModifiedBy,
                Date = DateTimeOffset.UtcNow,
            };

            if (isNew)
            {
                // Created and Modified share one Audit instance on new plans.
                destination.Created = destination.Modified;
            }

            // The method only ever returns a completed task, so this wait returns straight away.
            ApplyCopyHostSystemAsync(destination).GetAwaiter().GetResult();

            return destination;
        }

        private Task ApplyCopyHostSystemAsync(PredictionPlan destination)
        {
            // Copy system event arguments are provided in order (step + event order):
            // there is no interdependency of copied system between copy system events
            foreach (var copyEvent in destination.Events.OfType<CopySystemEvent>().OrderBy(x => x.Step).ThenBy(x => x.Order.First(o => o.Step == x.Step).Order))
            {
                // Builds the systems in effect at this event's step and at its order within that
                // step. First throws if Order has no entry for the event's step.
                var contextSystems = _solveModelService.BuildContextSystems(destination, copyEvent.Step, copyEvent.Order.First(o => o.Step == copyEvent.Step).Order, ValidationType.Validation);

                // If the copied system is missing from the context or is not a host, the submitted
                // NewSystems are kept as given.
                if (!contextSystems.TryGetValue(copyEvent.System, out var srcSystem) || !srcSystem.IsHostSystem())
                {
                    continue;
                }

                // The virtual machines to replicate are the context systems whose Hosts list
                // contains the source host's id.
                var vms = contextSystems
                    .Where(x => x.Value.Hosts != null && x.Value.Hosts.Contains(srcSystem.Id))
                    .Select(x => x.Value)
                    .ToList();

                var newSystems = new List<IPlanEventSystem>();
                foreach (var s in copyEvent.NewSystems)
                {
                    var newHostSys = s as PlanEventHostSystem;
                    var newSystem = new PlanEventHostSystem
                    {
                        Id = s.Id,
                        Name = s.Name,
                        Platform = s.Platform,
                        Type = s.Type,
                        VirtualMachines = vms.Select(x => new PlanEventSystem
                        {
                            Id = newHostSys?.VirtualMachines.FirstOrDefault(v => v.Name == x.Name)?.Id ?? Guid.NewGuid().ToString(),
                            Name = x.Name,
                            Platform = x.Platform,
                            Type = x.Type.ToString()
                        }).ToList()
                    };
                    newSystems.Add(newSystem);
                }

                // Submitted VMs whose names match no hosted VM are dropped here.
                copyEvent.NewSystems = newSystems;
            }

            return Task.CompletedTask;
        }
    }
}
