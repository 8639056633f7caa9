using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Stores.Hardware;

/// <summary>
/// Definitions of one kind kept in memory by definition Id.
/// </summary>
public interface IHardwareCache<TKey, TDefinition> : IDictionary<long, TDefinition>
    where TKey : IDefinitionKey
    where TDefinition : HardwareDefinition<TKey>
{
    void Load(IEnumerable<TDefinition> definitions);
}
