/*
 * Picks the concrete PredictionResult type from the Status property, which is found
 * case-insensitively. The string "Success" in any case yields PredictionSuccessResult, and every
 * other value yields PredictionFailureResult. An object without Status throws a
 * JsonSerializationException.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Models;

namespace Predictor.Serialization
{
    public class PredictionResultJsonConverter : JsonCustomConverter<PredictionResult>
    {
        protected override PredictionResult Create(Type objectType, JObject jsonObject)
        {
            if (jsonObject.TryGetValue(nameof(PredictionResult.Status), StringComparison.OrdinalIgnoreCase, out var jToken))
            {
                if (jToken.Value<string>().Equals("Success", StringComparison.OrdinalIgnoreCase))
                {
                    return new PredictionSuccessResult();
                }
                return new PredictionFailureResult();
            }
            throw new JsonSerializationException($"Object did not have '{nameof(PredictionResult.Status)}' property.");
        }
    }
}
