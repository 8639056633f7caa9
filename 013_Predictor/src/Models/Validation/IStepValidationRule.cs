using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Validation {

    /// <summary>
    /// Validation specification for steps.
    /// </summary>
    public interface IStepValidationRule {
        /// <summary>
        /// Validates the step collection to see if any of the systems or workloads are invalid.
        /// </summary>
        /// <param name="step">The step to target for validiation.</param>
        /// <param name="context">Base context from the step collection.</param>
        /// <returns>An enumeration of the all of the validation results.</returns>
        IEnumerable<ValidationResult> Validate(PredictionStep step, ValidationContext context);
    }

    /// <summary>
    /// Flag values: Local is 512, Full is 1024, Validation is 1023 and Solve is 2047.
    /// </summary>
    [Flags]
    public enum ValidationType {
        Systems = 1,
        Vms = 2,
        Workloads = 4,
        Controllers = 8,
        Disks = 16,
        Local = 512,
        Full = Local << 1,
        /// <summary>
        /// Validation covers every bit below Full, so a new flag must stay under 1024 to be
        /// included in Validation and Solve.
        /// </summary>
        Validation = Full - 1,
        Solve = Validation | Full
    }
}
