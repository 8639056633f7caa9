/*
 * Registers AutoMapper maps that convert controller definitions between the domain model and the
 * API view model in both directions, and turn edit input into a domain model.
 */
namespace Predictor.Api.ViewModels.Hardware
{
    using System.Linq.Expressions;

    using AutoMapper;

    using Hal;

    using Predictor.Models.Hardware;

    /// <summary>
    /// Automapper Profile for controller definitions.
    /// </summary>
    public class ControllerDefinitionMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerDefinitionMapperProfile"/> class.
        /// </summary>
        public ControllerDefinitionMapperProfile()
        {
            // IsUserDefined and UserDefined are renamed into each other in both directions, and
            // Links is ignored, so this map never sets it.
            this.CreateMap<ControllerDefinition, ControllerDefinitionViewModel>()
                .ForMember(x => x.UserDefined, opt => opt.MapFrom(src => src.IsUserDefined))
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => src.UserDefined));

            // The map leaves Id untouched and always sets IsUserDefined to true, whatever the
            // input holds.
            this.CreateMap<EditControllerDefinitionInputViewModel, ControllerDefinition>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => true));
        }
    }
}
