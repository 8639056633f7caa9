/*
 * Key entity for CPU definitions: name and platform, plus core count, thread count and clock speed
 * in MHz.
 */
using Core.EntityFramework.Entities;
using Predictor.Models.Hardware;

namespace Predictor.EntityFramework.Entities.Hardware.Keys
{
    public class CpuDefinitionKey : GenericEntity<long>, IDefinitionKey
    {
        public string Name { get; set; }
        public PlatformType Platform { get; set; }

        public int Cores { get; set; }
        public int Threads { get; set; }
        public int MHz { get; set; }
    }
}
