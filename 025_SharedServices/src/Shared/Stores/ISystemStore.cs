/*
 * Store contract for System models keyed by string; it extends the generic store with single and
 * batch create-or-update calls that return a Result, plus a lookup by system names.
 */
using Core;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Stores;

namespace Shared.Stores;

public interface ISystemStore : IGenericStore<string, Models.System>
{
    Task<Result> CreateOrUpdateAsync(Models.System model, CancellationToken cancellationToken = default);
    Task<Result> CreateOrUpdateAsync(IEnumerable<Models.System> models, CancellationToken cancellationToken = default);
    Task<IList<Models.System>> FindByNamesAsync(IEnumerable<string> systemNames, CancellationToken cancellationToken = default);
}
