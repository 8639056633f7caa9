using Newtonsoft.Json;
using Predictor.Api.Serialization;

namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// View model to hold a create systems plan event.
    /// </summary>
    public interface ICreateSystemsPlanEventViewModel : IPlanEventViewModel
    {
        /// <summary>
        /// Name for the systems. Used as a prefix and appended with the system number (e.g. 01, 02, 03) when more than one.
        /// </summary>
        string NamePrefix { get; set; }
        /// <summary>
        /// Number of copies of the system to create for the plan.
        /// </summary>
        int NumberOfCopies { get; set; }
    }
}
