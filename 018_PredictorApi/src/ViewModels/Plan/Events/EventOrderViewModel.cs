namespace Predictor.Api.ViewModels.Plan.Events
{
    using System;
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Data container for event order information for the REST API.
    /// </summary>
    public class EventOrderViewModel
    {
        /// <summary>
        /// Gets or sets the step in which this event will take place.
        /// </summary>
        [Required, Range(1, Int32.MaxValue)]
        public int Step { get; set; } = 1;

        /// <summary>
        /// Gets or sets the order in which this event will take place in the given step.
        /// </summary>
        [Required, Range(1, Int32.MaxValue)]
        public int Order { get; set; } = 1;
    }
}
