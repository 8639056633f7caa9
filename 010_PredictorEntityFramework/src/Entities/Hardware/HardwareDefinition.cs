/*
 * Describes hardware definitions for controllers, CPUs, disks and cloud instances as Entity
 * Framework entities. Each definition has a long id and points to a separate key entity through
 * KeyId and the Key navigation. Each kind has an abstract base with the measured values and two
 * concrete classes that differ only in the constant they return from IsUserDefined. CPU and
 * instance definitions keep their speedup factors in a collection that is not mapped, and a string
 * property converts it through an ISerializer, so only the string form reaches the database. Each
 * abstract base names a custom JSON converter.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Core.EntityFramework.Entities;
using Core.Serialization;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Serialization;
using Predictor.Models.Hardware;
using Newtonsoft.Json;

namespace Predictor.EntityFramework.Entities.Hardware
{
    /// <summary>
    /// TKey is limited to IDefinitionKey, so each kind of definition is tied to its own key class.
    /// </summary>
    public abstract class HardwareDefinition<TKey> : GenericEntity<long> where TKey : IDefinitionKey
    {
        /// <summary>
        /// Abstract, and every concrete class returns a constant, so the value comes from the
        /// runtime class and is never stored as a settable field.
        /// </summary>
        public abstract bool IsUserDefined { get; }
        
        /// <summary>
        /// Foreign key value for Key; it and the navigation must point to the same key row.
        /// </summary>
        public long KeyId { get; set; }
        /// <summary>
        /// Virtual, which lets Entity Framework proxies load the key lazily when lazy loading is
        /// turned on.
        /// </summary>
        public virtual TKey Key { get; set; }
    }
    
    [JsonConverter(typeof(ControllerDefinitionJsonConverter))]
    public abstract class BaseControllerDefinition : HardwareDefinition<ControllerDefinitionKey>
    {
        public decimal Overhead { get; set; }
        
        public decimal TransferRate { get; set; }
    }

    public class UserDefinedControllerDefinition : BaseControllerDefinition
    {
        public override bool IsUserDefined => true;
    }

    public class ControllerDefinition : BaseControllerDefinition
    {
        public override bool IsUserDefined => false;

    }

    [JsonConverter(typeof(CpuDefinitionJsonConverter))]
    public abstract class BaseCpuDefinition : HardwareDefinition<CpuDefinitionKey>
    {
        private readonly ISerializer _serializer;
        /// <summary>
        /// Entity Framework and Newtonsoft need a parameterless constructor; this one passes null,
        /// which selects the default serializer.
        /// </summary>
        protected BaseCpuDefinition() : this(null)
        {
                
        }
        protected BaseCpuDefinition(ISerializer serializer)
        {
            // Any null serializer falls back to a new Core JsonSerializer, so _serializer is never
            // null after construction.
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public decimal RelativePerformance { get; set; }
        
        /// <summary>
        /// Not mapped because Entity Framework cannot store a decimal collection as a column;
        /// SerializedSpeedupFactors carries it instead.
        /// </summary>
        [NotMapped]
        public ICollection<decimal> SpeedupFactors { get; set; }
        
        /// <summary>
        /// Hidden from JSON so the factors appear only once in JSON output, through SpeedupFactors.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string SerializedSpeedupFactors
        {
            // Serializes the current collection on every read, so the stored string always follows
            // the latest SpeedupFactors.
            get => _serializer.Serialize(SpeedupFactors);
            // Setting the string replaces the whole collection with a new List<decimal>; it does
            // not merge into the old one.
            set => SpeedupFactors = _serializer.Deserialize<List<decimal>>(value);
        }
    }

    public class UserDefinedCpuDefinition : BaseCpuDefinition
    {
        public UserDefinedCpuDefinition()
        {
        }

        public UserDefinedCpuDefinition(ISerializer serializer):base(serializer)
        {
        }
        public override bool IsUserDefined => true;
    }

    public class CpuDefinition : BaseCpuDefinition
    {
        public CpuDefinition()
        {
        }

        public CpuDefinition(ISerializer serializer):base(serializer)
        {
        }
        public override bool IsUserDefined => false;
    }

    [JsonConverter(typeof(DiskDefinitionJsonConverter))]
    public abstract class BaseDiskDefinition : HardwareDefinition<DiskDefinitionKey>
    {
        public DiskType Type { get; set; }
        public decimal SeekTime { get; set; }
        public decimal TransferRate { get; set; }
        /// <summary>
        /// Nullable, so a disk definition can leave rpm, cache hit rate and both flags unset.
        /// </summary>
        public decimal? Rpm { get; set; }
        public decimal? CacheHitRate { get; set; }
        public bool? Slip { get; set; }
        public bool? UserChangeCache { get; set; }
    }
    
    public class UserDefinedDiskDefinition : BaseDiskDefinition
    {
        public override bool IsUserDefined => true;
    }
    
    public class DiskDefinition : BaseDiskDefinition
    {
        public override bool IsUserDefined => false;
        
    }
    
    
    [JsonConverter(typeof(InstanceDefinitionJsonConverter))]
    public abstract class BaseInstanceDefinition : HardwareDefinition<InstanceDefinitionKey>
    {
        private readonly ISerializer _serializer;
        /// <summary>
        /// Same null-to-default serializer chain as BaseCpuDefinition.
        /// </summary>
        protected BaseInstanceDefinition() : this(null)
        {
                
        }
        protected BaseInstanceDefinition(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }
        public int VCpus { get; set; }
        public int ThreadsPerCore { get; set; }
        public decimal TransferRate { get; set; }
        
        public decimal RelativePerformance { get; set; }
        
        public bool IsCurrent { get; set; }

        public decimal Memory { get; set; }
        /// <summary>
        /// Stored through SerializedSpeedupFactors, exactly as in BaseCpuDefinition.
        /// </summary>
        [NotMapped]
        public ICollection<decimal> SpeedupFactors { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public string SerializedSpeedupFactors
        {
            get => _serializer.Serialize(SpeedupFactors);
            set => SpeedupFactors = _serializer.Deserialize<List<decimal>>(value);
        }
    }

    public class UserDefinedInstanceDefinition : BaseInstanceDefinition
    {
        public UserDefinedInstanceDefinition()
        {
        }

        public UserDefinedInstanceDefinition(ISerializer serializer) : base(serializer)
        {
        }
        public override bool IsUserDefined => true;
    }
    
    public class InstanceDefinition : BaseInstanceDefinition
    {
        public InstanceDefinition()
        {
        }

        public InstanceDefinition(ISerializer serializer) : base(serializer)
        {
        }
        public override bool IsUserDefined => false;
    }
}
