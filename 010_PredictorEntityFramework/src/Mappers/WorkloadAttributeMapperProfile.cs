/*
 * Maps workload attributes between model and entity both ways, qualifying each type because both
 * imported namespaces share the name.
 */
using AutoMapper;

using Predictor.EntityFramework.Entities;
using Predictor.Models;

namespace Predictor.EntityFramework.Mappers;

public class WorkloadAttributeMapperProfile : Profile
{
    public WorkloadAttributeMapperProfile()
    {
        CreateMap<Models.WorkloadAttribute, Entities.WorkloadAttribute>()
            .ReverseMap();
    }
}
