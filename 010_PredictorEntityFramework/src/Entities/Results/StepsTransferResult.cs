using System.ComponentModel.DataAnnotations.Schema;
using Predictor.EntityFramework.Entities.Results.Workload;

namespace Predictor.EntityFramework.Entities.Results
{
    /// <summary>
    /// Pairs a step result with a step count read separately from it.
    /// </summary>
    internal class StepsTransferResult<T> where T : class, IStepResult
    {
        public T Result { get; set; }
        public int? TotalSteps { get; set; }

        public T ToResult()
        {
            if (Result == null)
            {
                return null;
            }

            // A null count becomes 0; the same Result instance is changed and returned.
            Result.TotalSteps = TotalSteps ?? 0;
            return Result;
        }
    }
}
