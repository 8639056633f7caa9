/*
 * Step validation result that can also record an event number. Each constructor mirrors one in the
 * step result and sets Event only when an event is given.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Validation
{
    public class SolveModelEventValidationResult : SolveModelStepValidationResult
    {
        /// <summary>
        /// Copies the message and member names through the base, where Step carries over. Event
        /// carries over only when the source is itself an event result, so copying a step result
        /// for step 2 gives Step 2 and Event null.
        /// </summary>
        protected SolveModelEventValidationResult(ValidationResult validationResult)
            : base(validationResult)
        {
            if (validationResult is SolveModelEventValidationResult result)
            {
                this.Event = result.Event;
            }
        }

        public SolveModelEventValidationResult(string errorMessage)
            : base(errorMessage)
        {
        }

        public SolveModelEventValidationResult(int step, int @event, string errorMessage)
            : base(step, errorMessage)
        {
            this.Event = @event;
        }

        public SolveModelEventValidationResult(string errorMessage, IEnumerable<string> memberNames)
            : base(errorMessage, memberNames)
        {
        }

        public SolveModelEventValidationResult(int step, int @event, string errorMessage, IEnumerable<string> memberNames)
            : base(step, errorMessage, memberNames)
        {
            this.Event = @event;
        }

        public int? Event { get; set; }
    }
}
