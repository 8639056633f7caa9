/*
 * Describes a stored plan event with its name, step, id and order entries, which Newtonsoft.Json
 * serializes through PlanEventJsonConverter.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Predictor.EntityFramework.Entities.Plan.Events;
using Predictor.EntityFramework.Serialization;

namespace Predictor.EntityFramework.Entities.Plan
{
    [JsonConverter(typeof(PlanEventJsonConverter))]

    public interface IPlanEvent
    {
        string Name { get; set; }
        /// <summary>
        /// Has no setter here, so code holding this interface cannot change it.
        /// </summary>
        string Type { get; }
        int Step { get; set; }
        int Id { get; set; }
        ICollection<PlanEventOrder> Order { get; set; }
    }
}
