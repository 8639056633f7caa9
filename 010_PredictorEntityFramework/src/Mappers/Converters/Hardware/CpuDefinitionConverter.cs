/*
 * Turns a CPU definition model into one of two entity classes that share a base type. The model's
 * IsUserDefined flag picks which one, and the injected mapper does the field copying.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Mappers.Converters.Hardware
{
    public class CpuDefinitionConverter : ITypeConverter<Models.Hardware.CpuDefinition, BaseCpuDefinition>
    {
        private readonly IMapper _mapper;

        public CpuDefinitionConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public BaseCpuDefinition Convert(Models.Hardware.CpuDefinition source, BaseCpuDefinition destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // The destination is filled in place only if it already has the chosen class.
            // Otherwise, including when it is null, a new instance of that class is created and
            // mapped.
            return source.IsUserDefined
                ? _mapper.Map<Models.Hardware.CpuDefinition, UserDefinedCpuDefinition>(source, destination as UserDefinedCpuDefinition ?? new UserDefinedCpuDefinition())
                : _mapper.Map<Models.Hardware.CpuDefinition, Entities.Hardware.CpuDefinition>(source, destination as Entities.Hardware.CpuDefinition ?? new Entities.Hardware.CpuDefinition());
        }
    }
}
