/*
 * Extends the I/O overview's name with an overall busy value, a step total and per-step entries.
 */
using System.Collections.Generic;
using Core.Attributes;
using HalApi = Hal;
using Predictor.Models.Results.Workload;

namespace Predictor.Api.ViewModels
{
    public class IoViewModel : IoOverviewViewModel
    {
        public decimal Busy { get; set; }

        public int TotalSteps { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public ICollection<IoStepViewModel> Steps { get; set; } = new List<IoStepViewModel>();
    }
}
