/*
 * Keeps prediction-solving state in the Items dictionaries of AutoMapper's ResolutionContext and
 * DataAnnotations' ValidationContext, and gives typed access to it. On a ValidationContext, the
 * private Systems and PlanSystems readers fetch dictionaries keyed by system id from the item keys
 * "Systems" and "PlanSystems". The public lookups, AddSystem, RemoveSystem and
 * GetSolveModelContext all go through those two readers. Events are read from "Events" and the
 * validation mode from "ValidationType". Name lookups try systems before plan systems. The
 * remaining helpers check whether a single SolveModelContextSystem has a complete hardware profile
 * or any workloads.
 */
using AutoMapper;
using Extensions;
using Predictor.Models;
using Predictor.Models.Events;
using Predictor.Models.Profile;
using Predictor.Models.Validation;
using Predictor.Services.Solve;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Predictor.Extensions
{
	public static class ContextExtensions
	{
		/// <summary>
		/// Returns the SolveModelContext stored under the item key "Context". Gives null when the
		/// key is missing or holds another type, and throws only for a null source.
		/// </summary>
		public static SolveModelContext? Context(this ResolutionContext source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Items.GetValueOrDefault(nameof(Context)) as SolveModelContext;
		}

		public static string GetSystemDisplayNames(this ValidationContext source, IEnumerable<string> ids)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (ids is null)
			{
				throw new ArgumentNullException(nameof(ids));
			}

			// Each id becomes a system name, else a plan-system name, else the id itself, so
			// unknown ids still appear. Example: ids "a" and "x", where only "a" is a system named
			// "Web", give "[Web,x]". The id "a" alone gives "Web", and no ids give an empty
			// string.
			var names = ids.Select(id =>
				source.Systems().TryGetValue(id, out var contextSystem)
					? contextSystem.Name
					: (source.PlanSystems().TryGetValue(id, out var contextPlanSystem) ? contextPlanSystem.Name : id)).ToList();

			if (!names.Any())
			{
				return string.Empty;
			}

			// After the empty check this means exactly one name, which is returned without
			// brackets.
			if (names.Count <= 1)
			{
				return names.First();
			}

			return "[" + string.Join(",", names) + "]";
		}

		/// <summary>
		/// Uses the same systems-then-plan-systems order as GetSystemDisplayNames, but returns null
		/// instead of the id when neither dictionary has it.
		/// </summary>
		public static string? FindSystemName(this ValidationContext source, string id)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			if (source.Systems().TryGetValue(id, out var system))
			{
				return system.Name;
			}

			if (source.PlanSystems().TryGetValue(id, out var planSystem))
			{
				return planSystem.Name;
			}

			return null;
		}

		/// <summary>
		/// Only a List&lt;IPredictionEvent&gt; under "Events" is recognised. A missing key or any
		/// other type yields a new empty list, so RequiresSystemProfile then finds no matching
		/// events.
		/// </summary>
		private static IList<IPredictionEvent> Events(this ValidationContext source)
		{
			return source.Items.GetValueOrDefault(nameof(Events)) as List<IPredictionEvent>
				   ?? new List<IPredictionEvent>();
		}

		/// <summary>
		/// A solve model context over the systems and plan systems held in the validation items.
		/// </summary>
		public static SolveModelContext GetSolveModelContext(this ValidationContext source)
			=> new SolveModelContext { Systems = source.Systems(), PlanSystems = source.PlanSystems() };

		/// <summary>
		/// Reads the item "Systems", with a new empty dictionary as the default. The "as" cast
		/// gives null if the stored item has another type.
		/// </summary>
		private static IDictionary<string, SolveModelContextSystem> Systems(this ValidationContext source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Items.GetValueOrLoadDefault(
				nameof(Systems),
				new Dictionary<string, SolveModelContextSystem>()) as IDictionary<string, SolveModelContextSystem>;
		}

		private static IDictionary<string, SolveModelContextPlanSystem> PlanSystems(this ValidationContext source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Items.GetValueOrLoadDefault(
								   nameof(PlanSystems),
								   new Dictionary<string, SolveModelContextPlanSystem>()) as
							   IDictionary<string, SolveModelContextPlanSystem>;
		}

		public static bool AnySystem(this ValidationContext source, Func<SolveModelContextSystem, bool>? predicate = null)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return predicate is not null ? source.Systems().Values.Any(predicate) : source.Systems().Values.Any();
		}

		public static void AddSystem(this ValidationContext source, SolveModelContextSystem system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (system is null)
			{
				throw new ArgumentNullException(nameof(system));
			}

			// When a system with the same id is already present and has hosts, the incoming
			// system's hosts are merged with them before the entry is replaced, so earlier hosts
			// survive re-adding. Example: stored [h1, h2] and incoming [h3] give [h3, h1, h2];
			// incoming null hosts take [h1, h2]. The passed object itself is modified.
			if (source.Systems().TryGetValue(system.Id, out var found))
			{
				if (found.Hosts is not null)
				{
					system.Hosts = system.Hosts?.Union(found.Hosts).Distinct().ToList()
								   ?? found.Hosts;
				}
			}

			source.Systems()[system.Id] = system;
		}

		public static SolveModelContextSystem? FindSystem(this ValidationContext source, Shared.Models.ISystem system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (system is null)
			{
				throw new ArgumentNullException(nameof(system));
			}

			// A system without an id is matched by name, and only among systems flagged
			// IsNewSystem; the first match wins. With neither id nor name the call throws.
			if (string.IsNullOrEmpty(system.Id))
			{
				if (string.IsNullOrEmpty(system.Name))
				{
					throw new ArgumentNullException(nameof(system), "System must have Id or Name.");
				}

				return source.Systems().Values.FirstOrDefault(x => x.IsNewSystem && x.Name == system.Name);
			}

			return source.Systems().GetValueOrDefault(system.Id);
		}

		public static SolveModelContextSystem? FindSystem(this ValidationContext source, string system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (string.IsNullOrEmpty(system))
			{
				throw new ArgumentNullException(nameof(system));
			}

			return source.Systems().GetValueOrDefault(system);
		}

		public static Shared.Models.WorkloadSet? FindPlanWorkloadSet(this ValidationContext source, string system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (string.IsNullOrEmpty(system))
			{
				throw new ArgumentNullException(nameof(system));
			}

			return source.PlanSystems().GetValueOrDefault(system)?.WorkloadSet;
		}

		public static IList<SolveModelContextPlanSystem> FindPlanVirtualMachines(this ValidationContext source,
			string system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (string.IsNullOrEmpty(system))
			{
				throw new ArgumentNullException(nameof(system));
			}

			// Returns each plan system whose Hosts list contains the given id. Plan systems with
			// null Hosts are skipped, and an empty list means no match.
			return source.PlanSystems().Where(x => x.Value.Hosts is not null && x.Value.Hosts.Contains(system))
				.Select(x => x.Value).ToList();
		}

		public static IList<SolveModelContextSystem> FindSystems(this ValidationContext source,
			Func<SolveModelContextSystem, bool>? predicate = null)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return predicate is null ? source.Systems().Values.ToList() : source.Systems().Values.Where(predicate).ToList();
		}

		public static void RemoveSystem(this ValidationContext source, Shared.Models.ISystem system)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (system is null)
			{
				throw new ArgumentNullException(nameof(system));
			}

			// Lookup goes through FindSystem, so id-less systems are matched by name. An unmatched
			// system that has a name is ignored silently; an unmatched one with an id but no name
			// throws.
			var found = source.FindSystem(system);

			if (found is not null)
			{
				source.Systems().Remove(found.Id);
			}
			else if (string.IsNullOrEmpty(system.Name))
			{
				throw new ArgumentNullException(nameof(system), "System must have Id or Name.");
			}
		}

		public static bool RequiresSystemProfile(this ValidationContext source, string systemId)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (string.IsNullOrEmpty(systemId))
			{
				throw new ArgumentNullException(nameof(systemId));
			}

			// True for the Controllers and Disks modes, compared as whole values rather than
			// flags. Otherwise, when the Validation flag is set, it is true if any event involves
			// the system. That means a virtual machine move with a machine on that host or that
			// destination, a workload move to it or of one of its workloads, or a hardware change
			// on it. A missing "ValidationType" item counts as Validation here.
			return source.Type() is ValidationType.Controllers
				   || source.Type() is ValidationType.Disks
				   || source.Type().HasFlag(ValidationType.Validation) && source.Events().Any(x =>
					   x is MoveVirtualMachineEvent virtualMachineEvent &&
					   (virtualMachineEvent.Systems.Any(s => s.Host == systemId) ||
						virtualMachineEvent.Destination.Id == systemId) ||
					   x is MoveWorkloadEvent workloadEvent &&
					   (workloadEvent.Destination.Id == systemId ||
						workloadEvent.Workloads.Any(w => w.System.Id == systemId)) ||
					   x is IChangeHardwareEvent changeHardware && changeHardware.System.Id == systemId);
		}

		public static bool HasSystemProfile(this SolveModelContextSystem source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// Cloud systems need an instance definition, or AutoSize, plus a definition on every
			// disk; CPU and controllers are not checked.
			if (source.IsCloudSystem())
			{
				return (source.Instance?.Definition is not null || source.AutoSize)
					   && source.Disks?.All(x => x.Value.Definition is not null) is true;
			}

			// Other systems need a CPU definition and definitions on all controllers and disks. A
			// null collection fails the "is true" test, while an empty one passes because All is
			// true for no elements.
			return source.Cpu?.Definition is not null
				   && source.Controllers?.All(x => x.Value.Definition is not null) is true
				   && source.Disks?.All(x => x.Value.Definition is not null) is true;
		}

		public static bool HasWorkloads(this SolveModelContextSystem source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.WorkloadSet?.Workloads is not null && source.WorkloadSet.Workloads.Any();
		}

		public static bool IsSolveValidation(this ValidationContext source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// False when "ValidationType" is missing or is not a ValidationType. Otherwise the
			// Solve flag decides, so a value carrying both the Solve and Validation flags makes
			// this and IsValidation both true.
			return source.Items.TryGetValue("ValidationType", out var validationType) &&
				   validationType is ValidationType foundValidationType &&
				   foundValidationType.HasFlag(ValidationType.Solve);
		}

		public static bool IsValidation(this ValidationContext source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Items.TryGetValue("ValidationType", out var validationType) &&
				   validationType is ValidationType foundValidationType &&
				   foundValidationType.HasFlag(ValidationType.Validation);
		}

		public static bool IsValidationType(this ValidationContext source, ValidationType validType)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Items.TryGetValue("ValidationType", out var validationType) &&
				   validationType is ValidationType foundValidationType &&
				   foundValidationType.HasFlag(validType);
		}

		/// <summary>
		/// Unlike IsValidation, a missing or mistyped item defaults to ValidationType.Validation
		/// here, and RequiresSystemProfile relies on that default.
		/// </summary>
		private static ValidationType Type(this ValidationContext source)
		{
			return (source.Items.TryGetValue("ValidationType", out var validationType) &&
					validationType is ValidationType validType)
				? validType
				: ValidationType.Validation;
		}
	}
}
