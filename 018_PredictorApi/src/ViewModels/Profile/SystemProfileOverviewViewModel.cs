/*
 * Summary of a system profile as a HAL resource, with its id, its name and an optional
 * last-modified number.
 */
using Hal;
using Hal.Attributes;

namespace Predictor.Api.ViewModels.Profile
{
    public class SystemProfileOverviewViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long? LastModified { get; set; }
    }
}
