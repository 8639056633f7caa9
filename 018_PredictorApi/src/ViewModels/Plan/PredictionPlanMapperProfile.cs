/*
 * Registers AutoMapper maps between the plan view models and the PredictionPlan and DemandPlan
 * models. Flat created and modified fields are packed into Audit objects, and the view models'
 * SolverSystems and UiSystems correspond to the plan's Systems and BaselineSystems. Edit view
 * models skip member rules and go through EditPredictionPlanConverter.
 */
using AutoMapper;
using Predictor.Models.Plan;
using System.Collections.Generic;
using System.Linq;

namespace Predictor.Api.ViewModels.Plan
{
    /// <summary>
    /// The AutoMapper profile that handles conversions between delegated application types and VMs
    /// </summary>
    public class PredictionPlanMapperProfile : AutoMapper.Profile
	{
		public PredictionPlanMapperProfile()
		{
			// The view model holds one JobId while the plan holds a list: JobId 7 becomes JobIds
			// [7], JobIds [7, 9] maps back to JobId 7, and null stays null both ways.
			CreateMap<PredictionPlanViewModel, PredictionPlan>()
				.ForMember(x => x.JobIds, opt => opt.MapFrom(src => src.JobId != null ? new List<int> { src.JobId.Value } : null))
				.ForMember(x => x.Created, opt => opt.MapFrom(src => new Core.Models.Audit { By = src.CreatedBy, Date = src.CreatedDate }))
				.ForMember(x => x.Modified, opt => opt.MapFrom(src => new Core.Models.Audit { By = src.ModifiedBy, Date = src.ModifiedDate }))
				.ForMember(x => x.Systems, opt => opt.MapFrom(src => src.SolverSystems))
				.ForMember(x => x.BaselineSystems, opt => opt.MapFrom(src => src.UiSystems))
			.ReverseMap()
				.ForMember(x => x.SolverSystems, opt => opt.MapFrom(src => src.Systems))
				.ForMember(x => x.UiSystems, opt => opt.MapFrom(src => src.BaselineSystems))
				.ForMember(x => x.JobId, opt => opt.MapFrom(src => src.JobIds != null ? src.JobIds.FirstOrDefault() : (int?)null))
				.ForMember(x => x.Links, opt => opt.Ignore());

			// The overview has no job ids, steps, systems or events, so those plan members are
			// ignored rather than left for AutoMapper to match.
			CreateMap<PredictionPlanOverviewViewModel, PredictionPlan>()
				.ForMember(x => x.JobIds, opt => opt.Ignore())
				.ForMember(x => x.Steps, opt => opt.Ignore())
				.ForMember(x => x.Systems, opt => opt.Ignore())
				.ForMember(x => x.BaselineSystems, opt => opt.Ignore())
				.ForMember(x => x.Events, opt => opt.Ignore())
				.ForMember(x => x.Created, opt => opt.MapFrom(src => new Core.Models.Audit { By = src.CreatedBy, Date = src.CreatedDate }))
				.ForMember(x => x.Modified, opt => opt.MapFrom(src => new Core.Models.Audit { By = src.ModifiedBy, Date = src.ModifiedDate }))
			.ReverseMap()
				.ForMember(x => x.Links, opt => opt.Ignore());

			// Edits are converted as a whole by the custom converter.
			CreateMap<EditPredictionPlanViewModel, PredictionPlan>()
				.ConvertUsing<EditPredictionPlanConverter>();

			// Maps purely by matching member names.
			CreateMap<DemandPlanViewModel, DemandPlan>();
		}
	}
}
