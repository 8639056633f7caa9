using System;
using AutoMapper;
using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile
{
    /// <summary>
    /// Converts system profile between both object and view model respectively.
    /// </summary>
    public class SystemProfileConverter : ITypeConverter<SystemProfile, SystemProfileViewModel>, ITypeConverter<SystemProfileViewModel, SystemProfile>
    {
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemProfileConverter"/> class.
        /// </summary>
        /// <param name="mapper">The mapper used to map object model to view model properties.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="mapper"/> is <c>null</c>.</exception>
        public SystemProfileConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <summary>
        /// Performs conversion from source object to destination object.
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="destination">Destination value, if available</param>
        /// <returns>Destination object</returns>
        public SystemProfileViewModel Convert(SystemProfile source, SystemProfileViewModel destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Only the cloud type is tested, and every other SystemProfile is treated as physical.
            // A given destination is reused and updated in place only when its type matches.
            // Otherwise a new view model is created.
            if (source is CloudSystemProfile cloud)
            {
                if (destination is CloudSystemProfileViewModel dest)
                {
                    return _mapper.Map(cloud, dest);
                }

                return _mapper.Map<CloudSystemProfileViewModel>(cloud);
            }

            // Assume physical view model by default
            if (destination != null && !(destination is CloudSystemProfileViewModel))
            {
                // Both casts throw InvalidCastException if the source is a SystemProfile subtype
                // other than physical, or the destination is neither cloud nor physical.
                return _mapper.Map((PhysicalSystemProfile)source, (PhysicalSystemProfileViewModel)destination);
            }

            return _mapper.Map<PhysicalSystemProfileViewModel>(source);
        }

        /// <summary>
        /// Performs conversion from source to destination type
        /// </summary>
        /// <param name="source">Source to map from</param>
        /// <param name="destination">Destination to map to, if available</param>
        /// <returns>Destination mapped object</returns>
        public SystemProfile Convert(SystemProfileViewModel source, SystemProfile destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // This mirrors the conversion above, from view model back to object model, with the
            // same type rules and the same reuse of a matching destination.
            if (source is CloudSystemProfileViewModel cloud)
            {
                if (destination is CloudSystemProfile dest)
                {
                    return _mapper.Map(cloud, dest);
                }

                return _mapper.Map<CloudSystemProfile>(cloud);
            }

            // Assume physical view model by default
            if (destination != null && !(destination is CloudSystemProfile))
            {
                return _mapper.Map((PhysicalSystemProfileViewModel)source, (PhysicalSystemProfile)destination);
            }

            return _mapper.Map<PhysicalSystemProfile>(source);
        }
    }
}
