/*
 * Carries a group name, which JSON reads and writes under the key "Group".
 */
namespace Hre.Models
{
    using Newtonsoft.Json;

    public class Group
    {
        [JsonProperty("Group")]
        public string Name { get; set; }
    }
}
