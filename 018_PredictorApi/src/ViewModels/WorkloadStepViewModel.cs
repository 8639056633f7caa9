using Core.Extensions;
using Hal;
using Shared.Extensions;
using Shared.Models.Trend;

namespace Predictor.Api.ViewModels
{
	/// <summary>
	/// Step is the only member this adds to the Resource base.
	/// </summary>
	public class WorkloadStepViewModel : Resource
    {
        public int Step { get; set; }
    }
}
