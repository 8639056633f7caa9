/*
 * Base for system profiles. The id, the linked shared System record and the last-modified time are
 * excluded from JSON, so only Disks and subclass members are written.
 */
using System;
using System.Collections.Generic;
using Shared.Models;
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public abstract class SystemProfile : Core.Models.IModel<int>
    {
        [JsonIgnore]
        public int Id { get; set; }

        [JsonIgnore]
        public Shared.Models.System System { get; set; }

        [JsonIgnore]
        public DateTimeOffset? LastModified { get; set; }

        public IList<DiskProfile> Disks { get; set; }
    }
}
