using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;

namespace Core.EntityFramework.Configuration;

/// <summary>
/// Abstract configuration source using Entity Framework
/// </summary>
/// <typeparam name="TContext">The provide <see cref="DbContext"/> type.</typeparam>
public abstract class EfConfigurationSource<TContext> : IEfConfigurationSource<TContext>
    where TContext : DbContext
{
    #region Singleton

    /// <summary>
    /// Static fields are per closed generic type, so every source with the same TContext shares one
    /// observer.
    /// </summary>
    private static readonly Lazy<EntityChangeObserver> Lazy = new Lazy<EntityChangeObserver>(() => new EntityChangeObserver());
    private EntityChangeObserver ChangeInstance => Lazy.Value;

    #endregion

    public abstract void AttachListeners(ChangeTracker tracker);

    /// <summary>
    /// Handlers go to the shared observer, so a provider also hears changes raised through any
    /// other source with the same TContext.
    /// </summary>
    public event EventHandler<EntityEntryEventArgs> Changed
    {
        add => Lazy.Value.Changed += value;
        remove => Lazy.Value.Changed -= value;
    }

    /// <summary>
    /// Derived sources call this from the listeners they register in AttachListeners.
    /// </summary>
    protected void OnChanged(EntityEntryEventArgs e)
        => ChangeInstance.OnChanged(e);

    #region Options

    /// <inheritdoc />
    public DbContextOptions<TContext> Options { get; }

    /// <summary>
    /// Determines if this source will reload it's items from the underlying source or not. Defaults to 'true'.
    /// </summary>
    public bool ReloadOnChange { get; set; } = true;

    /// <summary>
    /// Determines the amount of time (in milliseconds) to wait before reloading the configuration items after a change is detected.
    /// </summary>
    /// <remarks>
    /// This helps avoid triggering reloads too frequently when there are multiple changes that can happen in quick succession.
    /// </remarks>
    public int ReloadDelay { get; set; } = 250;

    #endregion

    protected EfConfigurationSource(DbContextOptions<TContext> options)
    {
        Options = options ?? throw new ArgumentNullException(nameof(options));
    }

    /// <inheritdoc />
    public abstract IConfigurationProvider Build(IConfigurationBuilder builder);
}

internal class EntityChangeObserver
{
    public event EventHandler<EntityEntryEventArgs> Changed;

    /// <summary>
    /// Raises Changed on a thread-pool thread; cancelling the provider's token runs the delay and
    /// reload synchronously, so they stay off the caller's thread.
    /// </summary>
    public void OnChanged(EntityEntryEventArgs e)
        => System.Threading.ThreadPool.QueueUserWorkItem(_ => Changed?.Invoke(this, e));
}
