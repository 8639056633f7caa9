/*
 * Turns a stored system profile into the model profile subclass that matches the system's type,
 * and hands the field copying back to the injected mapper. A destination of the right subclass is
 * filled in place; otherwise a new object is made.
 */
using AutoMapper;
using Shared.Models;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.Converters.Profile
{
    public class SystemProfileConverter : ITypeConverter<EntityFramework.Entities.Profile.SystemProfile, Models.Profile.SystemProfile>
    {
        private readonly IMapper _mapper;

        public SystemProfileConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public Models.Profile.SystemProfile Convert(EntityFramework.Entities.Profile.SystemProfile source, Models.Profile.SystemProfile destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // The source's System is read without a null check, so a profile with no System throws
            // here.
            if (source.System.Type is SystemType.Cloud or SystemType.Instance)
            {
                // A null or physical destination fails this test, so a fresh cloud profile is
                // built instead of reusing it.
                return destination is CloudSystemProfile
                    ? _mapper.Map(source, (CloudSystemProfile)destination)
                    : _mapper.Map<CloudSystemProfile>(source);
            }

            // Every other type maps to a physical profile. A cloud destination can't hold one,
            // so it is replaced.
            return destination == null || destination is CloudSystemProfile
                ? _mapper.Map<PhysicalSystemProfile>(source)
                : _mapper.Map(source, (PhysicalSystemProfile)destination);
        }
    }
}
