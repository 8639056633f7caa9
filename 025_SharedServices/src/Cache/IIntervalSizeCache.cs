/*
 * Contract for a PointSize cache keyed by nullable long, filled in bulk through Populate.
 */
using System.Collections.Generic;
using Shared.Models;

namespace Shared.Services.Cache;

public interface IIntervalSizeCache
{
    bool TryGetValue(long? key, out PointSize value);

    IList<PointSize> GetAllPointSizes();

    void Populate(IList<PointSize> values);

    bool IsEmpty { get; }
}
