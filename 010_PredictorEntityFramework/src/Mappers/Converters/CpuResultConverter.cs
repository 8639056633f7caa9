/*
 * Bridges a single CPU result model and a collection of CPU result entities, in which only the
 * first entity is used. Model to collection updates the first existing entity in place, or else
 * builds a one-element list. Collection to model reads only the first entity and ignores any
 * others.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using EntityType = Entities.Results.CpuResult;
using ModelType = Models.Results.CpuResult;
using ICpuResultCollection = System.Collections.Generic.ICollection<Entities.Results.CpuResult>;
using ITypeConverter = AutoMapper.ITypeConverter<
    Models.Results.CpuResult,
    System.Collections.Generic.ICollection<Entities.Results.CpuResult>>;
using ITypeConverterInverted = AutoMapper.ITypeConverter<
    System.Collections.Generic.ICollection<Entities.Results.CpuResult>,
    Models.Results.CpuResult>;

public class CpuResultConverter : ITypeConverter, ITypeConverterInverted {
    private readonly IMapper _mapper;

    public CpuResultConverter(IMapper mapper) {
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public ICpuResultCollection Convert(ModelType source, ICpuResultCollection destination, ResolutionContext context) {
        if (source is null)
            return new List<EntityType>();

        if (destination is not null && destination.Any()) {
            // Only the first element is updated. Any further entities stay as they were, and the
            // same collection instance is returned.
            _mapper.Map(source, destination.First());
        } else {
            destination = new List<EntityType> { _mapper.Map<EntityType>(source) };
        }

        return destination;
    }

    public ModelType Convert(ICpuResultCollection source, ModelType destination, ResolutionContext context) {
        // A null or empty collection yields a null model.
        if (source is null || !source.Any())
            return null;

        return destination is not null
            ? _mapper.Map(source.First(), destination)
            : _mapper.Map<ModelType>(source.First());
    }
}
