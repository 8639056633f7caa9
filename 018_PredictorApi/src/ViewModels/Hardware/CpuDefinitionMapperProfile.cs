/*
 * Registers AutoMapper maps for CPU definitions: the full and overview view models each map to and
 * from the domain model, and edit input maps into the domain model.
 */
namespace Predictor.Api.ViewModels.Hardware
{
    using System.Linq.Expressions;

    using AutoMapper;

    using Hal;

    using Predictor.Models.Hardware;

    /// <summary>
    /// Automapper Profile for cpu definitions.
    /// </summary>
    public class CpuDefinitionMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CpuDefinitionMapperProfile"/> class.
        /// </summary>
        public CpuDefinitionMapperProfile()
        {
            // IsUserDefined and UserDefined are renamed into each other in both directions, and
            // Links is ignored, so this map never sets it.
            this.CreateMap<CpuDefinition, CpuDefinitionViewModel>()
                .ForMember(x => x.UserDefined, opt => opt.MapFrom(src => src.IsUserDefined))
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => src.UserDefined));

            // The overview view model has no SpeedupFactors, so the reverse map ignores that
            // member. An overview mapped back into a CpuDefinition leaves SpeedupFactors
            // untouched.
            this.CreateMap<CpuDefinition, CpuDefinitionOverviewViewModel>()
                .ForMember(x => x.UserDefined, opt => opt.MapFrom(src => src.IsUserDefined))
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.SpeedupFactors, opt => opt.Ignore())
                .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => src.UserDefined));

            // As with controllers, Id is left untouched and IsUserDefined is always set to true.
            this.CreateMap<EditCpuDefinitionInputViewModel, CpuDefinition>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => true));
        }
    }
}
