// Stand-in for AutoMapper 8's IMapperConfigurationExpression.AllowAdditiveTypeMapCreation: the
// served AutoMapper versions that run on this framework keep the setting only in their internal
// configuration API, where this property hands it on.
using AutoMapper;
using AutoMapper.Internal;

// In the namespace of AddAutoMapper, whose configuration callback sets it.
namespace Microsoft.Extensions.DependencyInjection;

public static class LegacyConfigurationExtensions
{
    extension(IMapperConfigurationExpression configuration)
    {
        /// <summary>
        /// Lets several profiles add to the same type map.
        /// </summary>
        public bool AllowAdditiveTypeMapCreation
        {
            get => configuration.Internal().AllowAdditiveTypeMapCreation;
            set => configuration.Internal().AllowAdditiveTypeMapCreation = value;
        }
    }
}
