/*
 * Disposable store contract with an auto-save flag and an explicit asynchronous save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Stores
{
    public interface IBaseStore : IDisposable
    {
        bool AutoSaveChanges { get; set; }
        Task SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
