/*
 * Maps a metric model to its entity, filling a supplied entity or a new one. The Id is derived
 * from the name by the injected lookup normalizer.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using AutoMapper;
using Shared.EntityFramework.Services;

public class MetricConverter : ITypeConverter<Models.Metric, Entities.Metric> {
    private readonly ILookupNormalizer _normalizer;

    public MetricConverter(ILookupNormalizer normalizer) {
        _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    public Entities.Metric Convert(Models.Metric source, Entities.Metric destination, ResolutionContext context) {
        if (source is null)
            return null;

        var metric = destination ?? new Entities.Metric();
        metric.Name = source.Name;
        // The Id follows the normalized Name, so two metrics whose names normalize alike get the
        // same Id.
        metric.Id = _normalizer.Normalize(source.Name);
        return metric;
    }
}
