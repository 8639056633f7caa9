/*
 * Base HAL resource for I/O data, holding only a name.
 */
using Core.Attributes;
using HalApi = Hal;

namespace Predictor.Api.ViewModels
{
    public class IoOverviewViewModel : HalApi.Resource
    {
        [Sanitize]
        public string Name { get; set; }
    }
}
