using Newtonsoft.Json;
using Predictor.Api.Serialization;
using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// View model to hold a Plan Event.
    /// </summary>
    [JsonConverter(typeof(PlanEventViewModelJsonConverter))]
    public interface IPlanEventViewModel
    {
        /// <summary>
        /// Order of the events.
        /// </summary>
        ICollection<EventOrderViewModel> Order { get; set; }
        /// <summary>
        /// Name of the event.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Type of the event.
        /// </summary>
        string Type { get; set; }
        /// <summary>
        /// Step for the event.
        /// </summary>
        int Step { get; set; }
        /// <summary>
        /// The Unique Id of the event.
        /// </summary>
        int Id { get; set; }
    }
}
