/*
 * Builds a PredictionModel from a PredictionPlan by mapping the plan's systems and step events
 * through AutoMapper, then checks the result with data-annotation validators. Public methods
 * either build and validate the whole plan, or build up to a step and event position and return
 * per-system data (systems, hosted VMs, controllers, disks, workloads) from the SolveModelContext
 * the build fills. The mapper and the validators share one SolveModelContext. The mapper reads it
 * through the "Context" item, with CurrentStep and CurrentEvent set before each event is mapped,
 * and the validators read its systems through an items dictionary. Validation always runs after
 * the build, so it sees the mapped systems.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using Predictor.Models;
using Predictor.Models.Events;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using Predictor.Models.Profile;
using Predictor.Models.Validation;
using Predictor.Services.Solve;
using Shared.Extensions;
using Shared.Models;
using Core.Exceptions;
using Predictor.Extensions;

namespace Predictor.Services
{
    public class SolveModelService : ISolveModelService
    {
        private readonly IMapper _mapper;
        private readonly IDataAnnotationsValidator _validator;
        public SolveModelService(IMapper mapper, IDataAnnotationsValidator validator)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        /// <summary>
        /// Builds every step with all of its events. ValidateModel gets no constraints here, so it
        /// throws InvalidModelException itself as soon as it has collected any result, and a model
        /// is returned only when nothing was found.
        /// </summary>
        public Task<PredictionModel> BuildModelAsync(PredictionPlan plan, ValidationType type = ValidationType.Validation)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));

            var context = new SolveModelContext()
            {
                Plan = plan,
                ValidationType = type
            };

            // First build full model
            var model = Build(plan, context);

            // Second validate built model
            var validationResult = ValidateModel(model, context);
            if (validationResult.Any())
            {
                throw new InvalidModelException(validationResult);
            }

            return Task.FromResult(model);
        }

        public Task<IList<IExtendedSystem>> BuildModelSystemsAsync(PredictionPlan plan, int step, int @event)
        {
            // Systems are reduced to the first one per Id before being returned as
            // IExtendedSystem.
            return Task.FromResult<IList<IExtendedSystem>>(
                BuildContext(plan, step, @event, ValidationType.Systems).Systems.Values.DistinctBy(x => x.Id).Cast<IExtendedSystem>().ToList());
        }

        public Task<IList<IExtendedSystem>> BuildModelVirtualMachinesForHostAsync(PredictionPlan plan, int step, int @event, string hostId)
        {
            if (string.IsNullOrEmpty(hostId))
            {
                throw new ArgumentNullException(nameof(hostId));
            }

            var context = BuildContext(plan, step, @event, ValidationType.Vms);
            if (!context.Systems.ContainsKey(hostId))
            {
                throw new NotFoundException($"Host system '{hostId}' was not found.");
            }

            if (!context.Systems[hostId].IsHostSystem())
            {
                throw new NotSupportedException($"System '{hostId}' is not a virtual host.");
            }

            // A virtual system that appears under several hosts carries all of them in Hosts, so
            // it is returned for each of those hosts.
            return Task.FromResult<IList<IExtendedSystem>>(
                    context.Systems.Values.Where(x => x.Hosts != null && x.Hosts.Contains(hostId)).Cast<IExtendedSystem>().ToList());
        }

        public Task<IList<ControllerProfile>> BuildControllersAsync(PredictionPlan plan, string systemId, int step, int @event)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var context = BuildContext(plan, step, @event, ValidationType.Controllers);
            if (context.Systems.TryGetValue(systemId, out var system))
            {
                // The result is null, not an empty list, when the system has no Controllers
                // dictionary.
                return Task.FromResult<IList<ControllerProfile>>(system.Controllers?.Values.ToList());
            }

            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        public Task<IList<DiskProfile>> BuildDisksAsync(PredictionPlan plan, string systemId, int step, int @event)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var context = BuildContext(plan, step, @event, ValidationType.Disks);
            if (context.Systems.TryGetValue(systemId, out var system))
            {
                // The result is null when the system has no Disks dictionary.
                return Task.FromResult<IList<DiskProfile>>(system.Disks?.Values.ToList());
            }

            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        public Task<WorkloadSet> BuildWorkloadsAsync(PredictionPlan plan, string systemId, int step, int @event)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var context = BuildContext(plan, step, @event, ValidationType.Workloads);
            if (context.Systems.TryGetValue(systemId, out var system))
            {
                return Task.FromResult(system.WorkloadSet);
            }

            throw new NotFoundException($"System '{systemId}' was not found.");
        }

        public IDictionary<string, SolveModelContextSystem> BuildContextSystems(PredictionPlan plan, int step, int @event, ValidationType type = ValidationType.Validation)
        {
            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            var context = BuildContext(plan, step, @event, ValidationType.Workloads);

            return context.Systems;
        }

        /// <summary>
        /// Marks the position where validation stops: the first event of a later step, or event
        /// position Event within step Step.
        /// </summary>
        private class BuildConstraints
        {
            public int Step { get; set; }
            public int Event { get; set; }
        }

        private SolveModelContext BuildContext(PredictionPlan plan, int step, int @event, ValidationType type = ValidationType.Validation)
        {
            if (plan == null)
            {
                throw new ArgumentNullException(nameof(plan));
            }

            // Step 0 is the baseline and needs event 0, and any other step needs event 1 or more.
            // Event k means the state before the k-th event of that step, and events + 1 means the
            // state after all of them.
            if (step != 0 && @event <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(@event), "Event value must be greater than 0 when step is not baseline.");
            }

            if (step == 0 && @event != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(@event), "Event value can only be 0 with baseline step.");
            }

            var context = new SolveModelContext()
            {
                Plan = plan,
                ValidationType = type
            };

            // First build full model
            var model = Build(plan, context, step, @event);

            // The check uses the built model, whose steps run from 1 to the requested step, plus
            // whatever the mapper put into Steps.
            if (step > model.Steps.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(step), $"Step value cannot be greater than number of steps: {model.Steps.Count}.");
            }

            if (step != 0)
            {
                // Counts only the events kept by Build. For example, a step whose events have
                // orders 1, 2 and 3, asked for event 5, keeps all 3; 5 is greater than 4, so the
                // call throws, while event 4 passes.
                var events = model.Steps.OrderBy(x => x.Number).ToList()[step - 1].Events.Count;
                if (@event > events + 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(@event), $"Event value cannot be greater than '{events + 1}' for step number '{step}'.");
                }
            }

            // Second validate built model
            var validationResult = ValidateModel(model, context, new BuildConstraints()
            {
                Step = step,
                Event = @event
            });
            // ValidateModel returns partial results without throwing when it stops at the
            // requested position. In that case errors are raised here only if the build produced
            // no systems; otherwise the context is returned despite the collected errors.
            if (!context.Systems.Any() && validationResult.Any())
            {
                throw new InvalidModelException(validationResult);
            }
            return context;
        }

        private PredictionModel Build(PredictionPlan plan, SolveModelContext context, int? step = null, int? @event = null)
        {
            // Without a step, all plan steps are built, and because @event stays null no event is
            // filtered out.
            if (!step.HasValue)
            {
                step = plan.Steps.Count;
            }
            // The mapper reads the shared context from the "Context" item while it maps each
            // event.
            Action<IMappingOperationOptions<object, IPredictionEvent>> opt = (opts) =>
            {
                opts.Items["Context"] = context;
            };
            // Each plan event lists (Order, Step) pairs, so one event can occur in several steps.
            // The lookup groups these pairs by step, and a step with no events yields an empty
            // sequence.
            var validEvents = plan.Events.SelectMany(x => x.Order.Select(o => new { Event = x, o.Order, o.Step })).ToLookup(x => x.Step, x => new { Event = x.Event, Order = x.Order });

            // Joins the top-level plan systems with every host's virtual systems, each virtual
            // copy getting Hosts set to that host's Id. Copies sharing an Id are merged: the first
            // is kept and each other copy's first host is appended, so VM "v1" listed under hosts
            // "h1" and "h2" becomes one entry with Hosts ["h1", "h2"].
            context.PlanSystems = _mapper.Map<List<SolveModelContextPlanSystem>>(plan.Systems)
                .Union(plan.Systems.SelectMany(x => x.VirtualSystems.Select(v => _mapper.Map<PlanBaseSystem, SolveModelContextPlanSystem>(v, opts =>
                {
                    opts.AfterMap((src, dst) =>
                    {
                        dst.Hosts = new List<string>() { x.Id };
                    });
                })))).GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.Count() == 1 ? x.First() : x.Aggregate((SolveModelContextPlanSystem sys, SolveModelContextPlanSystem s) =>
                {
                    if (sys == null)
                    {
                        return s;
                    }
                    sys.Hosts.Add(s.Hosts.First());
                    return sys;
                }));

            var result = _mapper.Map<PredictionModel>(plan);
            for (var i = 1; i <= step; i++)
            {
                // Must be set before the events are mapped, because the mapper reads CurrentStep
                // and CurrentEvent from the context.
                context.CurrentStep = i;
                // In the requested step only events with an Order below @event are kept, giving
                // the state before that event. For example, event 3 keeps orders 1 and 2.
                var predictionStep = new PredictionStep()
                {
                    Number = i,
                    Events = validEvents[i]
                        .Where(x => i != step || !@event.HasValue || x.Order < @event.Value)
                        .OrderBy(x => x.Order)
                        .Select((x, index) =>
                        {
                            // CurrentEvent is the 1-based position after filtering and sorting,
                            // not the Order value. It is set inside the Select, so it holds the
                            // right value at the moment ToList maps that event.
                            context.CurrentEvent = index + 1;
                            return _mapper.Map<IPredictionEvent>(x.Event, opt);
                        }).ToList()
                };
                result.Steps.Add(predictionStep);
            }

            // Steps are added in ascending order; sorting by Number also places any steps the
            // mapper put in first.
            result.Steps = result.Steps.OrderBy(x => x.Number).ToList();
            return result;
        }

        private IList<ValidationResult> ValidateModel(PredictionModel model, SolveModelContext context, BuildConstraints constraints = null)
        {
            // Every validator call shares this dictionary, so rules can look up systems, plan
            // systems and all events; Validate also stores a "Name" entry in it.
            var items = new Dictionary<object, object>
            {
                { "Systems", context.Systems },
                { "PlanSystems", context.PlanSystems },
                { "ValidationType", context.ValidationType },
                { "Events", model.Steps.SelectMany(x => x.Events).ToList() }
            };

            var results = new List<ValidationResult>();
            foreach (var system in model.Systems)
            {
                results.AddRange(_validator.Validate(system, items));
            }

            // Step and event positions are 1-based and follow Number and Order order, which
            // matches the positions Build assigned.
            var stepIndex = 1;
            foreach (var step in model.Steps.OrderBy(x => x.Number))
            {
                var innerStepIndex = stepIndex;
                var eventIndex = 0;
                foreach (var @event in step.Events.OrderBy(x => x.Order))
                {
                    var innerEventIndex = eventIndex + 1;
                    if (constraints != null)
                    {
                        // With Step 2 and Event 2, step 1 is validated completely, event 1 of step
                        // 2 is validated, and the method returns on reaching event 2. With
                        // baseline constraints (0, 0), it returns at the first event of any step.
                        if (constraints.Step < stepIndex ||
                            (constraints.Step <= stepIndex && constraints.Event <= innerEventIndex))
                        {
                            // Returns partial results without checking the remaining events, the
                            // current step or the model, and without throwing.
                            return results;
                        }
                    }
                    // Event errors are wrapped with their step and event positions so that callers
                    // can locate them.
                    results.AddRange(Validate(@event, items).Select(x => new SolveModelEventValidationResult(innerStepIndex, innerEventIndex, x.ErrorMessage, x.MemberNames)));
                    eventIndex++;
                }

                // Step-level rules run only after all of that step's events have been validated.
                results.AddRange(_validator.Validate(step, items).Select(x => new SolveModelStepValidationResult(innerStepIndex, x.ErrorMessage, x.MemberNames)));
                stepIndex++;
            }

            results.AddRange(_validator.Validate(model, items));

            // Reached only when no early return happened, so unconstrained and complete
            // validations throw on any error.
            if (results.Any())
            {
                throw new InvalidModelException(results);
            }

            return results;
        }

        /// <summary>
        /// Validates the object's complex-typed properties recursively, then the object itself,
        /// prefixing member names with the property path. A null object yields no results.
        /// </summary>
        private IList<ValidationResult> Validate(object obj, Dictionary<object, object> validationItems)
        {
            if (obj == null) return new List<ValidationResult>();
            // The value read here is written back unchanged, so it stays whatever was set before
            // (empty when absent). The member path is built by the prefixes each caller adds.
            var baseName = global::Extensions.IDictionaryExtensions.GetValueOrDefault<object, object>(validationItems, "Name", string.Empty);
            var results = new List<ValidationResult>();

            foreach (var property in obj.GetType().GetProperties().Where(x => x.CanRead && x.PropertyType.IsComplexType()).ToList())
            {
                var value = property.GetValue(obj);
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                {
                    var values = (System.Collections.IEnumerable)value;
                    if (values != null)
                    {
                        var index = 0;
                        foreach (var innerValue in values)
                        {
                            // An error on "Size" of the first element of a Disks list becomes
                            // "Disks[0].Size" at this level.
                            var prefix = baseName + property.Name + $"[{index}].";
                            if (innerValue.GetType().IsComplexType())
                            {
                                results.AddRange(Validate(innerValue, validationItems).Select(x => new ValidationResult(x.ErrorMessage, x.MemberNames.Select(m => prefix + m))));
                            }

                            index++;
                        }
                    }
                }
                else
                {
                    results.AddRange(Validate(value, validationItems).Select(x => new ValidationResult(x.ErrorMessage, x.MemberNames.Select(m => baseName + property.Name + "." + m))));
                }
            }

            validationItems["Name"] = baseName;
            // The object's own rules run after its nested properties have been checked, and the
            // results are appended to theirs.
            results.AddRange(_validator.Validate(obj, validationItems).Select(x => new ValidationResult(x.ErrorMessage, x.MemberNames.Select(m => baseName + m))));

            return results;
        }
    }
}
