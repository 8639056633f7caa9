/*
 * Summary of a plan as a HAL resource, without its steps, systems or events.
 */
using System;
using Hal;
using Newtonsoft.Json;
using Predictor.Models.Plan;

namespace Predictor.Api.ViewModels.Plan
{
	public class PredictionPlanOverviewViewModel : Resource
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string CreatedBy { get; set; }

		public string ModifiedBy { get; set; }

		public StatusType Status { get; set; }

		/// <summary>
		/// Serialized as epoch time, and set to the current UTC time when the object is
		/// constructed.
		/// </summary>
		[JsonConverter(typeof(Core.Serialization.EpochTimeConverter))]
		public DateTimeOffset CreatedDate { get; set; } = DateTimeOffset.UtcNow;

		[JsonConverter(typeof(Core.Serialization.EpochTimeConverter))]
		public DateTimeOffset ModifiedDate { get; set; } = DateTimeOffset.UtcNow;
	}
}
