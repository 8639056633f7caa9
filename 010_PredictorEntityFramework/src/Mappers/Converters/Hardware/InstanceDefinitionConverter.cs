/*
 * AutoMapper converter that turns an instance definition model into one of two entity types. The
 * model's IsUserDefined flag picks the type, and the injected mapper copies the members.
 */
using System;
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using HardwareDefinition = Predictor.Models.Hardware.HardwareDefinition;
using InstanceDefinitionModel = Predictor.Models.Hardware.InstanceDefinition;
using UserDefinedInstanceDefinition = Predictor.EntityFramework.Entities.Hardware.UserDefinedInstanceDefinition;

namespace Predictor.EntityFramework.Mappers.Converters.Hardware
{
    public class InstanceDefinitionConverter : ITypeConverter<InstanceDefinitionModel, BaseInstanceDefinition>
    {
        private readonly IMapper _mapper;

        public InstanceDefinitionConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public BaseInstanceDefinition Convert(InstanceDefinitionModel source, BaseInstanceDefinition destination, ResolutionContext context)
        {
            // A null model maps to null, whatever the destination holds.
            if (source == null)
            {
                return null;
            }

            // The destination is reused only when it casts to the chosen type; otherwise a new
            // entity is mapped and the old destination is dropped. For example, a user-defined
            // model whose destination is not a UserDefinedInstanceDefinition yields a new
            // UserDefinedInstanceDefinition.
            return source.IsUserDefined
                ? _mapper.Map<InstanceDefinitionModel, UserDefinedInstanceDefinition>(source,
                        destination as UserDefinedInstanceDefinition ?? new UserDefinedInstanceDefinition())
                : _mapper.Map<InstanceDefinitionModel, InstanceDefinition>(source,
                    destination as InstanceDefinition ?? new InstanceDefinition());
        }
    }
}
