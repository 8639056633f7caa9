using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;

namespace Core.EntityFramework.Configuration;

/// <summary>
/// Represents a configuration source that reads information from an Entity Framework <see cref="DbContext"/> and can be updated on and off of the
/// context.</summary>
/// <typeparam name="TContext">The context type.</typeparam>
public interface IEfConfigurationSource<TContext> : IConfigurationSource
    where TContext : DbContext
{
    /// <summary>
    /// Implementations subscribe to the tracker and raise Changed for entity changes that should
    /// cause a reload.
    /// </summary>
    void AttachListeners(ChangeTracker tracker);

    /// <summary>
    /// Receive notification when a database entities have changed.
    /// </summary>
    event EventHandler<EntityEntryEventArgs> Changed;

    /// <summary>
    /// Determines if this source will reload its items from the underlying source or not. Defaults to 'true'.
    /// </summary>
    bool ReloadOnChange { get; set; }

    /// <summary>
    /// Determines the amount of time (in milliseconds) to wait before reloading the configuration items after a change is detected.
    /// </summary>
    /// <remarks>
    /// This helps avoid triggering reloads too frequently when there are multiple changes that can happen in quick succession.
    /// </remarks>
    int ReloadDelay { get; set; }

    /// <summary>
    /// Options for the TContext that configuration is read through.
    /// </summary>
    DbContextOptions<TContext> Options { get; }
}
