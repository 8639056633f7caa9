/*
 * Turns a controller definition model into one of two entity classes that share a base type. The
 * model's IsUserDefined flag picks the user-defined entity or the standard one, and the injected
 * mapper does the field copying.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Mappers.Converters.Hardware
{
    public class ControllerDefinitionConverter : ITypeConverter<Models.Hardware.ControllerDefinition, BaseControllerDefinition>
    {
        private readonly IMapper _mapper;

        public ControllerDefinitionConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public BaseControllerDefinition Convert(Models.Hardware.ControllerDefinition source, BaseControllerDefinition destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // A passed destination is reused only when it is already the chosen subclass. For
            // example, a standard entity passed with a user-defined model is ignored and a new
            // UserDefinedControllerDefinition is filled instead.
            return source.IsUserDefined
                ? _mapper.Map<Models.Hardware.ControllerDefinition, UserDefinedControllerDefinition>(source, destination as UserDefinedControllerDefinition ?? new UserDefinedControllerDefinition())
                : _mapper.Map<Models.Hardware.ControllerDefinition, Entities.Hardware.ControllerDefinition>(source, destination as Entities.Hardware.ControllerDefinition ?? new Entities.Hardware.ControllerDefinition());
        }
    }
}
