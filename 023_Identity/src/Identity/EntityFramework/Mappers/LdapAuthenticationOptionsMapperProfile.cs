/*
 * Maps between LDAP server options and flat LDAP authentication options in both directions; the
 * server-side type keeps the bind DN and password in a nested Credentials object.
 */
namespace Identity.EntityFramework.Mappers
{
    using AutoMapper;
    using Identity.EntityFramework.Entities.Ldap;
    using Identity.Models.Ldap;

    /// <summary>
    /// Configures the LdapAuthenticationOptions mapper.
    /// </summary>
    public class LdapAuthenticationOptionsMapperProfile : Profile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LdapAuthenticationOptionsMapperProfile"/> class.
        /// </summary>
        public LdapAuthenticationOptionsMapperProfile()
        {
            // Going forward, the credentials are flattened and Order is left untouched. In
            // reverse, Attributes are left unset and Credentials is built from the whole options
            // object through the map below.
            this.CreateMap<LdapServerOptions, LdapAuthenticationOptions>()
                .ForMember(x => x.BindDn, opt => opt.MapFrom(src => src.Credentials.BindDn))
                .ForMember(x => x.Password, opt => opt.MapFrom(src => src.Credentials.Password))
                .ForMember(x => x.Order, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.Attributes, opt => opt.Ignore())
                .ForMember(x => x.Credentials, opt => opt.MapFrom(src => src));
            // Supplies the conversion used by the reverse Credentials mapping above; without it,
            // that MapFrom has no map to run.
            this.CreateMap<LdapAuthenticationOptions, LdapServerCredentials>()
                .ForMember(x => x.BindDn, opt => opt.MapFrom(src => src.BindDn))
                .ForMember(x => x.Password, opt => opt.MapFrom(src => src.Password));
        }
    }
}
