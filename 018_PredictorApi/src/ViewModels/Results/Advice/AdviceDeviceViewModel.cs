using Core;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for a device in the advice analysis.
    /// </summary>
    public class AdviceDeviceViewModel
    {
        /// <summary>
        /// The name of the device.
        /// </summary>
        [Core.Attributes.Sanitize]
        public string Name { get; set; }
    }
}
