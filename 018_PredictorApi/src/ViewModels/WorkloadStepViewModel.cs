/*
 * Identifies a single step by its number as a HAL Resource.
 */
using Core.Extensions;
using Hal;
using Shared.Extensions;

namespace Predictor.Api.ViewModels
{
	public class WorkloadStepViewModel : Resource
    {
        public int Step { get; set; }
    }
}
