using Hal.Attributes;

namespace Predictor.Api.ViewModels.Profile
{
    /// <summary>
    /// Profile of a cloud system whose instance is embedded in HAL output.
    /// </summary>
    public class CloudSystemProfileViewModel : SystemProfileViewModel
    {
        /// <summary>
        /// The instance used for the workload projections in the Cloud System.
        /// </summary>
        [Embedded]
        public InstanceProfileViewModel Instance { get; set; }
    }
}
