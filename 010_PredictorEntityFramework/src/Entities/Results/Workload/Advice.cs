/*
 * Int-keyed advice tied to a result by ResultId, holding a status, an advice code and the step
 * where the problem shows. It also holds CPU and IO fractions with service and delay values,
 * stored disk rows and unmapped devices. Devices travel as text through SerializedDevices, whose
 * setter reads Code to choose which device type to build.
 */
using Newtonsoft.Json;
using Core.Attributes;
using Core.EntityFramework.Entities;
using Core.Serialization;
using Predictor.Models.Results.Workload;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Predictor.Models.Results.Workload.Advice;

namespace Predictor.EntityFramework.Entities.Results.Workload
{
    public class Advice : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public Advice() : this(null)
        { }

        public Advice(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public IssueStatus Status { get; set; }
        public AdviceCode Code { get; set; }
        /// <summary>
        /// Defaults to step 1 when not set.
        /// </summary>
        public int ProblemStep { get; set; } = 1;

        public decimal? CpuFraction { get; set; }
        public decimal? IoFraction { get; set; }

        public decimal? CpuDelay { get; set; }
        public decimal? CpuService { get; set; }

        public decimal? IoService { get; set; }
        public decimal? IoDelay { get; set; }

        public ICollection<AdviceDisk> Disks { get; set; }

        [NotMapped]
        public ICollection<AdviceDevice> Devices { get; set; }

        public int ResultId { get; set; }

        [JsonIgnore]
        [Ignore]
        public string SerializedDevices
        {
            get => _serializer.Serialize(Devices);
            set
            {
                // Null text yields null Devices without calling the serializer.
                if (value == null)
                {
                    Devices = null;
                    return;
                }

                // Code is read when this runs, so it must already be set. With
                // UnsupportedPlatform, items are read as VmWareDevice, keeping their virtual
                // machine lists, then cast to AdviceDevice. Any other code reads plain
                // AdviceDevice items.
                Devices = Code == AdviceCode.UnsupportedPlatform ? _serializer.Deserialize<List<VmWareDevice>>(value)?.Cast<AdviceDevice>().ToList() : _serializer.Deserialize<List<AdviceDevice>>(value);
            }
        }
    }

    public class AdviceDisk : GenericEntity<int>
    {
        public string Name { get; set; }
    }

    public class AdviceDevice
    {
        public string Name { get; set; }
    }
}
