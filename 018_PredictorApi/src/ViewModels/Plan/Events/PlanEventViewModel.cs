namespace Predictor.Api.ViewModels.Plan.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// View model for basic information about an event.
    /// </summary>
    public class PlanEventViewModel : IPlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Order model.
        /// </summary>
        public ICollection<EventOrderViewModel> Order { get; set; }

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the type of this event.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets the step that this event occurs in.
        /// </summary>
        public int Step { get; set; }

        /// <summary>
        /// Gets the unique id of this event.
        /// </summary>
        public int Id { get; set; }
    }
}
