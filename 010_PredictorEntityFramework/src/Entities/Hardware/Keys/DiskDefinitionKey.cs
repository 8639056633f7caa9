using Core.EntityFramework.Entities;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Entities.Hardware.Keys
{
    /// <summary>
    /// The comparer matches disk keys on name and platform only; Id is ignored.
    /// </summary>
    public class DiskDefinitionKey : GenericEntity<long>, IDefinitionKey
    {
        public string Name { get; set; }
        public PlatformType Platform { get; set; }
    }
}
