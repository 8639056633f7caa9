/*
 * Abstract base for a system entity, keyed by a string Id that the constructor fills with a new
 * GUID string. SystemConverter fills its fields from a model system, and the mapper profile reads
 * them back.
 */
using Core.EntityFramework.Entities;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Shared.EntityFramework.Entities
{
    public abstract class BaseSystem : GenericEntity<string>
    {
        protected BaseSystem() : base()
        {
            Id = Guid.NewGuid().ToString();
        }

        [Required]
        public string Name { get; set; }
        public string NormalizedName { get; set; }
        public SystemType Type { get; set; }
        public string Platform { get; set; }
        public bool CapacityPlansSupported { get; set; }
        public bool PerformanceMonitorSupported { get; set; }

        public virtual ICollection<SystemVirtualType> VirtualTypes { get; set; }
        /// <summary>
        /// SystemConverter copies the model's Id here, because the entity keeps its own GUID Id.
        /// </summary>
        public string SecondaryId { get; set; }
    }
}
