/*
 * Base for per-system health views whose Type is fixed by each subclass. Newtonsoft calls
 * ShouldSerializeGroup, so Group is written only when IsDetail is true, and IsDetail itself is
 * never serialized.
 */
using Newtonsoft.Json;
using Core.Attributes;
using Core.Serialization;
using Hre.Models;
using Shared.Api.ViewModels.Systems;

namespace Hre.Api.ViewModels
{
    public abstract class SystemHealthViewModel : BaseSystemViewModel
    {
        public abstract HealthType Type { get; }
        [Sanitize]
        public string Group { get; set; }

        [JsonIgnore]
        public bool IsDetail { get; set; } = false;

        public bool ShouldSerializeGroup()
        {
            return IsDetail;
        }
    }
}
