/*
 * Registers an AutoMapper map from the entity Group to the domain Group, converting back through
 * GroupConverter.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Mappers.Converters;
using DomainModels = Predictor.Models;

namespace Predictor.EntityFramework.Mappers
{
    public class GroupMapperProfile : Profile
    {
        public GroupMapperProfile()
        {
            this.CreateMap<Group, DomainModels.Group>()
                .ReverseMap()
                .ConvertUsing<GroupConverter>();
        }
    }
}
