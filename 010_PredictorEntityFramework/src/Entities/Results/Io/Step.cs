/*
 * Busy value of one numbered step of an IO result, linked by IoResultId.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities.Results.Io
{
    public class Step : GenericEntity<int>
    {
        public int StepNumber { get; set; }
        public decimal Busy { get; set; }

        public int IoResultId { get; set; }
    }
}
