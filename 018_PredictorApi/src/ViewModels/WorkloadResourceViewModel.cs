/*
 * Describes one resource used by a workload: its type, decimal service and delay values, and a
 * Name marked with SanitizeAttribute.
 */
using System;
using Predictor.Models.Results.Workload;
using Core.Attributes;

namespace Predictor.Api.ViewModels
{
    public class WorkloadResourceViewModel
    {
        [SanitizeAttribute]
        public string Name { get; set; }

        public ResourceType Type { get; set; }

        public decimal Service { get; set; }
        
        public decimal Delay { get; set; }
    }
}
