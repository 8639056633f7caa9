/*
 * Validation result that can also carry the number of the step it refers to, so an error can point
 * at a step.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Validation
{
    public class SolveModelStepValidationResult : ValidationResult
    {
        /// <summary>
        /// Copies the message and member names via the base copy constructor. Step carries over
        /// only when the source is also a step result; otherwise it stays null.
        /// </summary>
        protected SolveModelStepValidationResult(ValidationResult validationResult)
            : base(validationResult)
        {
            if (validationResult is SolveModelStepValidationResult result)
            {
                this.Step = result.Step;
            }
        }

        public SolveModelStepValidationResult(string errorMessage)
            : base(errorMessage)
        {
        }

        public SolveModelStepValidationResult(int step, string errorMessage)
            : base(errorMessage)
        {
            this.Step = step;
        }

        public SolveModelStepValidationResult(string errorMessage, IEnumerable<string> memberNames)
            : base(errorMessage, memberNames)
        {
        }

        public SolveModelStepValidationResult(int step, string errorMessage, IEnumerable<string> memberNames)
            : base(errorMessage, memberNames)
        {
            this.Step = step;
        }

        /// <summary>
        /// Null for results built without a step number.
        /// </summary>
        public int? Step { get; set; }
    }
}
