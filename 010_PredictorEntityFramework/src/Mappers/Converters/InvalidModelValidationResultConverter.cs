/*
 * Stores a list of data-annotation validation results as one serialized string and reads it back,
 * using the injected serializer both ways. Only reading adds a custom converter for
 * ValidationResult.
 */
namespace Predictor.EntityFramework.Mappers.Converters;

using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Core.Serialization;
using Newtonsoft.Json;
using Serialization;
using ComponentModel = System.ComponentModel.DataAnnotations;

public class InvalidModelValidationResultConverter
    : ITypeConverter<IList<ComponentModel.ValidationResult>, string>,
        ITypeConverter<string, IList<ComponentModel.ValidationResult>>
{
    private readonly ISerializer _serializer;

    public InvalidModelValidationResultConverter(ISerializer serializer) {
        _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
    }

    public string Convert(
        IList<ComponentModel.ValidationResult> source,
        string destination,
        ResolutionContext context)
    {
        // A null or empty list is stored as null rather than as serialized empty text, so reading
        // it back gives null instead of an empty list.
        if (source is null || !source.Any())
            return null;

        return _serializer.Serialize(source);
    }

    public IList<ComponentModel.ValidationResult> Convert(
        string source,
        IList<ComponentModel.ValidationResult> destination,
        ResolutionContext context)
    {
        // Null or empty stored text gives a null list.
        if (string.IsNullOrEmpty(source))
            return null;

        // The ValidationResult converter is supplied only for reading. Writing calls Serialize
        // without any settings.
        var settings = new JsonSerializerSettings {
            Converters = new List<JsonConverter> { new ValidationResultJsonConverter() }
        };

        return _serializer.Deserialize<IList<ComponentModel.ValidationResult>>(source, settings);
    }
}
