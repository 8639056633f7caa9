/*
 * Extends the generic Group store with an asynchronous lookup of a single group by name.
 */
using Core.Stores;
using Predictor.Models;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{

    public interface IGroupStore
        : IGenericStore<Group>
    {
        Task<Group> FindByNameAsync(string name, CancellationToken token = default(CancellationToken));
    }
}
