/*
 * Defines AutoMapper maps that turn an authentication mode or a boolean into a Global Setting row,
 * which is the shape the settings readers in the context extensions query and parse.
 */
namespace Identity.EntityFramework.Mappers
{
    using AutoMapper;
    using System;
    using System.Linq.Expressions;
    using Identity;
    using Identity.Configuration;
    using MideNo.Identity.EntityFramework.Entities;

    /// <summary>
    /// Configures the AuthenticationMode mapper.
    /// </summary>
    public class AuthenticationModeMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationModeMapperProfile"/> class.
        /// </summary>
        public AuthenticationModeMapperProfile()
        {
            // The enum is stored as its short number, so GetAuthenticationModeAsync's
            // short.TryParse can read it back.
            this.CreateMap<AuthenticationMode, Setting>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => SettingType.Global))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => nameof(AuthenticationMode)))
                .ForMember(x => x.Value, opt => opt.MapFrom(src => (short)src));
            // Every boolean mapped to a Setting is named DisplayLdapErrors, whatever that boolean
            // represents.
            this.CreateMap<Boolean, Setting>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => SettingType.Global))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => "DisplayLdapErrors"))
                .ForMember(x => x.Value, opt => opt.MapFrom(src => src));
        }
    }
}
