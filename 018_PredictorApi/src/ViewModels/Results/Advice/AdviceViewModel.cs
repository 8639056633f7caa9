using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for advice.
    /// Derived from this class are many advice view models for the different types of advice.
    /// </summary>
    public abstract class AdviceViewModel
    {
        /// <summary>
        /// The type of advice.
        /// </summary>
        public abstract AdviceCode AdviceCode { get; }
        /// <summary>
        /// The system.
        /// </summary>
        public string System { get; set; }
        /// <summary>
        /// The identifier for the advice.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// The workload with advice.
        /// </summary>
        public string Workload { get; set; }
        /// <summary>
        /// The issue status of the advice.
        /// </summary>
        public IssueStatus IssueStatus { get; set; }
        /// <summary>
        /// The problem step.
        /// </summary>
        public int ProblemStep { get; set; }
        /// <summary>
        /// The risk.
        /// </summary>
        public decimal? Risk { get; set; }
    }
}
