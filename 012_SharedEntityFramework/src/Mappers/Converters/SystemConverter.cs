/*
 * Builds or updates a system entity from a model system for AutoMapper, storing the name in
 * normalized form for lookups. When a destination entity is passed, it is changed in place.
 * Otherwise a new entity with a fresh GUID Id is created, and the model's Id goes to SecondaryId.
 */
using AutoMapper;
using Shared.Models;
using Shared.EntityFramework.Entities;
using Shared.EntityFramework.Services;
using System;
using System.Linq;

namespace Shared.EntityFramework.Mappers.Converters
{
    public class SystemConverter : ITypeConverter<Models.System, Entities.System>
    {
        private readonly ILookupNormalizer _normalizer;

        public SystemConverter(ILookupNormalizer normalizer)
        {
            _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }
        public Entities.System Convert(Models.System source, Entities.System destination, ResolutionContext context)
        {
            if (source == null) return null;

            var result = destination ?? new Entities.System();

            result.Name = source.Name;
            result.NormalizedName = _normalizer.Normalize(source.Name);
            result.Type = source.Type;
            result.Platform = source.Platform;
            result.CapacityPlansSupported = source.CapacityPlansSupported;
            result.PerformanceMonitorSupported = source.PerformanceMonitorSupported;
            // Replaces the whole collection with new rows that carry only VirtualType; a null list
            // stays null.
            result.VirtualTypes = source.VirtualTypes == null ? null : source.VirtualTypes.Select(x => new SystemVirtualType { VirtualType = x }).ToList();
            result.SecondaryId = source.Id;

            // A model with a default Created keeps the entity's existing or construction-time
            // value.
            if (source.Created != default(DateTimeOffset))
            {
                result.Created = source.Created;
            }

            // If the model has no LastModified, a new entity keeps its construction time, while an
            // updated entity is stamped with the current UTC time.
            if (source.LastModified != default(DateTimeOffset))
            {
                result.LastModified = source.LastModified;
            }
            else
            {
                if (destination != null)
                {
                    result.LastModified = DateTimeOffset.UtcNow;
                }
            }

            return result;
        }
    }
}
