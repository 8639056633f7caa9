/*
 * Carries one breakdown entry, pairing a BreakdownType with decimal service and delay amounts.
 */
using System;
using Predictor.Models.Results.Workload;

namespace Predictor.Api.ViewModels
{
    public class BreakdownViewModel
    {
        public BreakdownType Type { get; set; }
        public decimal Service { get; set; }
        public decimal Delay { get; set; }

    }
}
