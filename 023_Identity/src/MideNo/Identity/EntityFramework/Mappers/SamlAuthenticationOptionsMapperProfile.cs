/*
 * Converts SAML settings in both directions between the configuration model and the stored entity.
 * Going to the entity, the two metadata fields get new names, the clock-skew TimeSpan is cut down
 * to whole seconds, and the attribute dictionary is joined into text. The JSON fields and the
 * timestamps are ignored in that direction. Going back, the seconds become a TimeSpan again and
 * ParseAttributeMapping rebuilds the dictionary.
 */
using AutoMapper;
using MideNo.Identity.EntityFramework.Entities.Saml;

namespace MideNo.Identity.EntityFramework.Mappers;

/// <summary>
/// Mapper profile for SAML authentication options.
/// </summary>
public class SamlAuthenticationOptionsMapperProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SamlAuthenticationOptionsMapperProfile"/> class.
    /// </summary>
    public SamlAuthenticationOptionsMapperProfile()
    {
        // The int cast truncates, so a skew of 2.7 seconds is stored as 2 and read back as 2
        // seconds. The attribute mapping {email: mail, name: cn} is stored as
        // "email=mail;name=cn".
        CreateMap<Configuration.SamlAuthenticationOptions, SamlAuthenticationOptions>()
            .ForMember(dest => dest.MetadataUrl, opt => opt.MapFrom(src => src.IdpMetadataUrl))
            .ForMember(dest => dest.MetadataXml, opt => opt.MapFrom(src => src.IdpMetadataXml))
            .ForMember(dest => dest.ClockSkewToleranceSeconds, opt => opt.MapFrom(src => (int)src.ClockSkewTolerance.TotalSeconds))
            .ForMember(dest => dest.AttributeMapping, opt => opt.MapFrom(src => 
                src.AttributeMapping != null 
                    ? string.Join(";", src.AttributeMapping.Select(kvp => $"{kvp.Key}={kvp.Value}")) 
                    : null))
            .ForMember(dest => dest.RequiredAttributesJson, opt => opt.Ignore())
            .ForMember(dest => dest.RequestedAuthnContextsJson, opt => opt.Ignore())
            .ForMember(dest => dest.Created, opt => opt.Ignore())
            .ForMember(dest => dest.LastModified, opt => opt.Ignore())
            .ReverseMap()
            .ForMember(dest => dest.IdpMetadataUrl, opt => opt.MapFrom(src => src.MetadataUrl))
            .ForMember(dest => dest.IdpMetadataXml, opt => opt.MapFrom(src => src.MetadataXml))
            .ForMember(dest => dest.ClockSkewTolerance, opt => opt.MapFrom(src => TimeSpan.FromSeconds(src.ClockSkewToleranceSeconds)))
            .ForMember(dest => dest.AttributeMapping, opt => opt.MapFrom(src => 
                ParseAttributeMapping(src.AttributeMapping)));
    }

    /// <summary>
    /// Splits the text on ';' and drops empty pieces, then splits each piece on '=' and keeps only
    /// exact key/value pairs, trimming both sides. For example, "email=mail; name = cn;bad;a=b=c"
    /// gives {email: mail, name: cn}. A repeated key makes ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string>? ParseAttributeMapping(string? attributeMapping)
    {
        // Null or empty text gives an empty dictionary rather than null.
        if (string.IsNullOrEmpty(attributeMapping))
            return new Dictionary<string, string>();

        return attributeMapping
            .Split(';', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Split('='))
            .Where(x => x.Length == 2)
            .ToDictionary(x => x[0].Trim(), x => x[1].Trim());
    }
}
