/*
 * HAL resource exposing only a workload's name, marked with Sanitize.
 */
using Hal;
using Core.Attributes;

namespace Shared.Api.ViewModels
{
    public class WorkloadViewModel : Resource
    {
        [Sanitize]
        public string Name { get; set; }
    }
}
