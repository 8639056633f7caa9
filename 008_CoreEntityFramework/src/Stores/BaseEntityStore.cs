using AutoMapper;
using Core.Extensions;
using Core.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using System;
using System.Threading;

namespace Core.EntityFramework.Stores;

/// <summary>
/// Represents the base store for entities.
/// </summary>
/// <typeparam name="TContext">Database context type for database operations.</typeparam>
public abstract class BaseEntityStore<TContext> : IBaseStore
    where TContext : DbContext
{
    /// <summary>
    /// Set only by Dispose(true); once set, every public operation that calls ThrowIfDisposed
    /// throws.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Gets the <see cref="IMapper"/> used on this store.
    /// </summary>
    protected virtual IMapper Mapper { get; }

    /// <summary>
    /// Gets the <typeparamref name="TContext"/>.
    /// </summary>
    protected virtual TContext Context { get; }

    /// <summary>
    /// Gets the logger used on this identity operation.
    /// </summary>
    protected virtual ILogger Logger { get; }

    /// <summary>
    /// Enabling auto save change on this <see cref="BaseEntityStore{TContext}"/> object.
    /// Default is set to true.
    /// </summary>
    public bool AutoSaveChanges { get; set; } = true;

    /// <summary>
    /// Initialize new instance of <see cref="BaseEntityStore{TContext}"/>
    /// </summary>
    /// <param name="context">Database context for database operation</param>
    /// <param name="mapper"><see cref="IMapper"/> mapper that used in this store</param>
    /// <param name="logger">Logging purpose of this identity process.</param>
    protected BaseEntityStore(
        TContext context,
        IMapper mapper,
        ILogger logger)
    {
        Context = context ?? throw new ArgumentNullException(nameof(context));
        Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Saves the current store.
    /// </summary>
    /// <param name="cancellationToken">ct</param>
    /// <returns></returns>
    protected virtual Task AutoSaveChangesAsync(CancellationToken cancellationToken)
    {
        // With AutoSaveChanges off, changes stay tracked in the context until SaveChangesAsync is
        // called; the completed task does no work.
        return AutoSaveChanges
            ? SaveChangesAsync(cancellationToken)
            : Task.FromResult(0);
    }

    /// <inheritdoc/>
    public virtual Task SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before disposal, so a cancelled token raises
        // OperationCanceledException even on a disposed store.
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        return Context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Dispose this context.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        // The flag is set before child disposal, so repeated Dispose calls run
        // DisposeChildResources at most once; Dispose(false) does nothing.
        if (disposing && !_disposed)
        {
            _disposed = true;
            // The base store never disposes Context; derived stores release their own resources
            // here.
            DisposeChildResources();
        }
    }
    /// <summary>
    /// Disposes child resources.
    /// </summary>
    protected virtual void DisposeChildResources()
    {
    }

    /// <summary>
    /// Throws <see cref="ObjectDisposedException"/> if this object has already be disposed.
    /// </summary>
    protected void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(GetType().Name);
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
    }
}
