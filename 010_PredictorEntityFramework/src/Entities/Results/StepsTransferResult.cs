using System.ComponentModel.DataAnnotations.Schema;
using Predictor.EntityFramework.Entities.Results.Workload;

namespace Predictor.EntityFramework.Entities.Results
{
    /// <summary>
    /// Pairs a step result with a step count read separately from it.
    /// </summary>
    internal class StepsTransferResult<T> where T : class, IStepResult
    {
        public StepsTransferResult() { }

        /// <summary>
        /// A result read on its own: its step count is the number of steps it holds. None tells
        /// that the reader takes no breakdowns of the steps; the steps are read whole either way.
        /// </summary>
        public StepsTransferResult(T result, Steps steps = Steps.All)
        {
            Result = result;
            TotalSteps = result.StepCount;
        }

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

    public enum Steps
    {
        All,
        None
    }
}
