using Core.EntityFramework.Entities;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Entities.Hardware.Keys
{
    /// <summary>
    /// The comparer matches instance keys on name and platform only; Id is ignored.
    /// </summary>
    public class InstanceDefinitionKey : GenericEntity<long>, IDefinitionKey
    {
        public string Name { get; set; }
        public PlatformType Platform { get; set; }
    }
}
