/*
 * Holds hardware definitions in a thread-safe dictionary keyed by each definition's numeric Id,
 * filled through Load.
 */
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Stores.Hardware;

public class HardwareCache<TKey, TDefinition> : ConcurrentDictionary<long, TDefinition>, IHardwareCache<TKey, TDefinition>
    where TKey : IDefinitionKey
    where TDefinition : HardwareDefinition<TKey>
{
    /// <summary>
    /// Adds or overwrites entries by Id: a later definition with the same Id replaces an earlier
    /// one, and entries absent from the input stay cached.
    /// </summary>
    public void Load(IEnumerable<TDefinition> definitions)
    {
        if(definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }

        foreach (var definition in definitions)
        {
            this[definition.Id] = definition;
        }
    }
}
