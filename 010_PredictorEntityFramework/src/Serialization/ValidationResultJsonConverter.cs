/*
 * Rebuilds validation results from JSON through their constructors, using whichever of
 * MemberNames, ErrorMessage, Event and Step are present. Event is checked first, so an object that
 * has both Event and Step becomes the event form.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Models.Validation;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class ValidationResultJsonConverter : JsonCustomConverter<ValidationResult>
  {
    protected override ValidationResult Create(Type objectType, JObject jsonObject)
    {
      // TryGetValue leaves the token null when the key is absent; the results are not checked, and
      // the tokens are passed straight to the constructors below.
      jsonObject.TryGetValue(nameof(ValidationResult.MemberNames), StringComparison.OrdinalIgnoreCase,
        out JToken memberNames);
      jsonObject.TryGetValue(nameof(ValidationResult.ErrorMessage), StringComparison.OrdinalIgnoreCase,
        out JToken errorMessage);
      var isEvent =
        jsonObject.TryGetValue(nameof(SolveModelEventValidationResult.Event), StringComparison.OrdinalIgnoreCase,
          out JToken eventId);
      var isStep =
        jsonObject.TryGetValue(nameof(SolveModelStepValidationResult.Step), StringComparison.OrdinalIgnoreCase,
          out JToken stepId);

      if (isEvent)
      {
        // The event form takes the step id as well as the event id, in that order, followed by the
        // message and member names.
        return new SolveModelEventValidationResult(stepId.Value<int>(), eventId.Value<int>(),
          errorMessage.Value<string>(), memberNames.Values<string>());
      }

      if (isStep)
      {
        return new SolveModelStepValidationResult(stepId.Value<int>(), errorMessage.Value<string>(),
          memberNames.Values<string>());
      }

      // Reached when neither Event nor Step is present.
      return new ValidationResult(errorMessage.Value<string>(), memberNames.Values<string>());
    }
  }
}
