/*
 * Turns a disk definition model into one of two entity classes that share a base type. The model's
 * IsUserDefined flag picks which one, and the injected mapper does the field copying.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Mappers.Converters.Hardware
{
    public class DiskDefinitionConverter : ITypeConverter<Models.Hardware.DiskDefinition, BaseDiskDefinition>
    {
        private readonly IMapper _mapper;

        public DiskDefinitionConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public BaseDiskDefinition Convert(Models.Hardware.DiskDefinition source, BaseDiskDefinition destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // A destination of the other subclass is not converted. It is ignored, and a fresh
            // entity of the chosen class receives the mapped values.
            return source.IsUserDefined
                ? _mapper.Map<Models.Hardware.DiskDefinition, UserDefinedDiskDefinition>(source, destination as UserDefinedDiskDefinition ?? new UserDefinedDiskDefinition())
                : _mapper.Map<Models.Hardware.DiskDefinition, Entities.Hardware.DiskDefinition>(source, destination as Entities.Hardware.DiskDefinition ?? new Entities.Hardware.DiskDefinition());
        }
    }
}
