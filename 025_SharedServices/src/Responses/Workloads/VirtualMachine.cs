/*
 * Machine name, read from JSON "VM", with its system.
 */
using Newtonsoft.Json;

namespace Shared.Services.Responses.Workloads
{
    public class VirtualMachine
    {
        public string System { get; set; }

        [JsonProperty("VM")]
        public string Name { get; set; }
    }
}
