/*
 * Registers AutoMapper maps between metric entities and domain models. Metrics convert back
 * through MetricConverter. Mapping entities reduce their navigation objects to foreign-key ids,
 * and a mapping entity can be flattened into a domain metric.
 */
using System;
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Mappers.Converters;
using DomainModels = Predictor.Models;

namespace Predictor.EntityFramework.Mappers
{
    public class MetricMapperProfile : Profile
    {
        public MetricMapperProfile()
        {
            // When reading an entity, Type and Units stay unset. The reverse direction is handled
            // entirely by MetricConverter.
            this.CreateMap<Metric, DomainModels.Metric>()
                .ForMember(x => x.Type, opt => opt.Ignore())
                .ForMember(x => x.Units, opt => opt.Ignore())
                .ReverseMap()
                .ConvertUsing<MetricConverter>();

            this.CreateMap<MetricMapping, DomainModels.MetricMapping>()
                .ReverseMap()
                    .ForMember(x => x.MetricId, opt => opt.Ignore())
                    .ForMember(x => x.GroupId, opt => opt.Ignore())
                    .AfterMap((src, dst) =>
                    {
                        // After the reverse map, the Metric and Group objects are replaced by
                        // their ids, so the resulting entity carries only foreign keys.
                        if (dst != null)
                        {
                            dst.MetricId = dst.Metric?.Id;
                            dst.Metric = null;
                            dst.GroupId = dst.Group?.Id;
                            dst.Group = null;
                        }
                    });

            // Id and Name come from the linked Metric and Type from the mapping itself, so Metric
            // must not be null here.
            this.CreateMap<MetricMapping, DomainModels.Metric>()
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Metric.Id))
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Metric.Name))
                .ForMember(x => x.Units, opt => opt.Ignore())
                .ForMember(x => x.Type, opt => opt.MapFrom(src => src.Type));
        }
    }
}
