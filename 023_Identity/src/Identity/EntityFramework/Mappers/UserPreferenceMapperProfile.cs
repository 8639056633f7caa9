namespace Identity.EntityFramework.Mappers
{
    using AutoMapper;
    using Identity;
    using Identity.EntityFramework.Entities;
    using Identity.Models;

    /// <summary>
    /// Configures the Preference mapper.
    /// </summary>
    public class UserPreferenceMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserPreferenceMapperProfile"/> class.
        /// </summary>
        public UserPreferenceMapperProfile()
        {
            // UserId and User stay unset after mapping, so the owning user has to be assigned
            // separately; the reverse map copies the remaining members back.
            this.CreateMap<Preference, UserPreference>()
                .ForMember(x => x.UserId, opt => opt.Ignore())
                .ForMember(x => x.User, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
