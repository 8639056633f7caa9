using Hal;
using Predictor.Api.ViewModels.Hardware;
using Core.Attributes;
using Predictor.Models.Profile;

namespace Predictor.Api.ViewModels.Profile
{
    /// <summary>
    /// HAL resource for a controller profile. Servers defaults to 1 when it is not set, and its
    /// links are added outside the mapping.
    /// </summary>
    public class ControllerProfileViewModel : Resource
    {
        /// <summary>
        /// The name of the Controller Profile.
        /// </summary>
        [Sanitize]
        public string Name { get; set; }
        /// <summary>
        /// The number of servers grouped by this Controller Profile.
        /// </summary>
        public int Servers { get; set; } = 1;
        /// <summary>
        /// The associated Controller Definition, if there is one. If not provided, then it's an Unknown Controller.
        /// </summary>
        public ControllerDefinitionViewModel Definition { get; set; }
        /// <summary>
        /// The discovery style of the controller.
        /// </summary>
        public DiscoveredControllerTypeViewModel DiscoveredType { get; set; }
    }
}
