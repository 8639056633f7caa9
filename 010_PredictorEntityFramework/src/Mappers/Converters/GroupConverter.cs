/*
 * Maps a group model to its entity, filling a supplied entity or a new one. The Id is derived from
 * the name through the injected lookup normalizer.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using AutoMapper;
using Shared.EntityFramework.Services;

public class GroupConverter : ITypeConverter<Models.Group, Entities.Group> {
    private readonly ILookupNormalizer _normalizer;

    public GroupConverter(ILookupNormalizer normalizer) {
        _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    public Entities.Group Convert(Models.Group source, Entities.Group destination, ResolutionContext context) {
        if (source is null)
            return null;

        var group = destination ?? new Entities.Group();
        group.Name = source.Name;
        // The Id is recomputed from Name on every conversion, so renaming a group changes its Id.
        group.Id = _normalizer.Normalize(source.Name);
        return group;
    }
}
