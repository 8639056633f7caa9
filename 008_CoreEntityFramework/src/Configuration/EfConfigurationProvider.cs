/*
 * Loads configuration from an Entity Framework source and reloads it when the source reports
 * entity changes. The constructor subscribes to the source's Changed event. When reloading is
 * enabled, it also registers a change-token loop. Each change cancels the current token, so the
 * loop waits the source's delay, runs the derived LoadAsync synchronously and signals OnReload.
 * Disposing removes both the registration and the event subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Core.EntityFramework.Configuration;

public abstract class EfConfigurationProvider<TSource, TContext> : ConfigurationProvider, IDisposable
    where TSource : class, IEfConfigurationSource<TContext> where TContext : DbContext
{
    public TSource Source { get; }

    #region Private Fields

    private CancellationTokenSource _cancellationToken;
    private readonly IDisposable _changeTokenRegistration;

    private bool _disposed;

    #endregion

    protected EfConfigurationProvider(TSource source)
    {
        Source = source ?? throw new ArgumentNullException(nameof(source));
        source.Changed += SourceOnChanged;

        if (source.ReloadOnChange)
        {
            _changeTokenRegistration = ChangeToken.OnChange(() =>
            {
                // ChangeToken.OnChange calls this factory again after every fired callback, so
                // each reload cycle gets a fresh token source for SourceOnChanged to cancel.
                _cancellationToken = new CancellationTokenSource();
                return new CancellationChangeToken(_cancellationToken.Token);
            }, () =>
            {
                Thread.Sleep(source.ReloadDelay);
                Load(reload: true);
            });
        }
    }

    private void SourceOnChanged(object sender, EntityEntryEventArgs e)
    {
        // This stays null when ReloadOnChange is false, so entity changes then cause no reload.
        _cancellationToken?.Cancel();
    }

    ~EfConfigurationProvider()
    {
        Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                _changeTokenRegistration?.Dispose();
                if (Source != null)
                    Source.Changed -= SourceOnChanged;
            }
        }
    }

    public override void Load()
    {
        ThrowIfDisposed();
        Load(false);
    }

    protected void Load(bool reload)
    {
        // Blocks the calling thread until the derived load finishes, then fires the provider's
        // reload token.
        LoadAsync(reload).GetAwaiter().GetResult();
        OnReload();
    }

    protected abstract Task LoadAsync(bool reload);

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
    }

    protected void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(GetType().Name);
    }
}
