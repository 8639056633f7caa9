using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Identity;
using Identity.Models;
using Identity.Stores;

namespace Identity.EntityFramework.Stores;

/// <summary>
///     Implementation of the <see cref="IClaimStore{TClaim}" />.
/// </summary>
public class ClaimStore : IClaimStore<Claim>, IDisposable
    {
        /// <summary>
        /// Logger instance which is provided via dependency injection.
        /// </summary>
        private readonly ILogger<ClaimStore> _logger;
        
        /// <summary>
        /// Set once and never cleared. Disposing changes only this flag; the context is not
        /// disposed here.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets the database context for this store.
        /// </summary>
        protected DbContext Context { get; }

        /// <summary>
        /// Get or sets a flag indicating if the underlying DbContext should be automatically
        /// saved after changes to this entity.
        /// </summary>
        /// <value>
        /// A flag indicating if the underlying DbContext should be automatically
        /// saved after changes to this entity. Default is true.
        /// </value>
        public bool AutoSaveChanges { get; set; } = true;
        
        /// <summary>
        /// DbSet representing the claims table.
        /// </summary>
        protected virtual DbSet<Claim> DbSet => Context.Set<Claim>();

        /// <summary>
        /// Constructor for the ClaimStore.
        /// </summary>
        /// <param name="context">The <see cref="IdentityContext"/>.</param>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory"/> used to log messages.</param>
        public ClaimStore(IdentityContext context, ILoggerFactory loggerFactory)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (loggerFactory is null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            // The context is held as a plain DbContext and claims come from Set<Claim>(), so the
            // IdentityContext model must include Claim.
            Context = context;
            _logger = loggerFactory.CreateLogger<ClaimStore>();
        }
        
        /// <summary>
        /// Gets all claims.
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications
        /// that the operation should be canceled.</param>
        /// <returns>All claims.</returns>
        public virtual Task<List<Claim>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before disposal, so a cancelled token throws even on a
            // disposed store.
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // Loads the whole claims table with no filter.
            return DbSet.ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Finds a claim by id.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications
        /// that the operation should be canceled.</param>
        /// <returns>Claim.</returns>
        public virtual Task<Claim> FindByIdAsync(int id, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
                
            // Returns null when no claim has this id.
            return DbSet.FirstOrDefaultAsync(x => x.Id.Equals(id), cancellationToken);
        }
        
        /// <summary>
        /// Finds a claim by type and value.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="value">Value.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications
        /// that the operation should be canceled.</param>
        /// <returns>Claim.</returns>
        public virtual Task<Claim> FindAsync(string type, string value, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // Empty strings are rejected the same way as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Both type and value must match. With no ordering, if several rows match, which one
            // is returned is not fixed. Returns null if none match.
            return DbSet.FirstOrDefaultAsync(x => x.Type.Equals(type) && x.Value.Equals(value), cancellationToken);        
        }
        
        /// <summary>
        /// Finds a claim by type.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications
        /// that the operation should be canceled.</param>
        /// <returns>Claim.</returns>
        public virtual Task<List<Claim>> FindAsync(string type, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Returns an empty list when no claim has this type.
            return DbSet.Where(x => x.Type.Equals(type)).ToListAsync(cancellationToken);        
        }

        /// <summary>
        /// <see cref="IClaimStore{TClaim}"/>
        /// </summary>
        /// <param name="claim">Entity.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns>Erors when something goes wrong.</returns>
        public virtual async Task<IdentityResult> CreateAsync(Claim claim, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            if (claim == null)
            {
                throw new ArgumentNullException(nameof(claim));
            }
            // Only marks the claim as Added. With AutoSaveChanges off, the insert waits for
            // SaveChangesAsync. Save errors surface as exceptions, so the result is always
            // Success.
            DbSet.Add(claim);
            await AutoSaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        /// <summary>
        /// Delete a claim.
        /// </summary>
        /// <param name="claim">Entity.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns>Error when something goes wrong.</returns>
        public virtual async Task<IdentityResult> DeleteAsync(Claim claim, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            if (claim == null)
            {
                throw new ArgumentNullException(nameof(claim));
            }

            // A claim not tracked by this context is attached first, so the delete targets its
            // key.
            if (Context.Entry(claim).State == EntityState.Detached)
            {
                DbSet.Attach(claim);
            }

            DbSet.Remove(claim);
            await AutoSaveChangesAsync(cancellationToken);
            return IdentityResult.Success;
        }

        /// <summary>
        /// Deletes a claim by its id.
        /// </summary>
        /// <param name="claimId">Claim id.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns>Error when something goes wrong.</returns>
        public virtual async Task<IdentityResult> DeleteAsync(int claimId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();
            
            var claim = await FindByIdAsync(claimId, cancellationToken);
            // When no claim has this id, FindByIdAsync gives null and the overload above throws
            // ArgumentNullException.
            return await DeleteAsync(claim, cancellationToken);
        }

        /// <summary>
        /// SaveChanges is used by some store methods to persist changes to the store. When AutoSaveChanges is true then
        /// these methods should be invoked SaveChanges().
        /// <see cref="AutoSaveChangesAsync"/>
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns></returns>
        public virtual Task SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // Saves every pending change in the shared context, not only claims.
            return Context.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Called to save changes to the database if AutoSaveChanges is set to true.
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/> used to propagate notifications
        /// that the operation should be canceled.</param>
        protected virtual Task AutoSaveChangesAsync(CancellationToken cancellationToken) 
            => AutoSaveChanges ? SaveChangesAsync(cancellationToken) : Task.FromResult(0);
        
        /// <summary>
        /// Throws if this class has been disposed.
        /// </summary>
        protected void ThrowIfDisposed()
        {
            if (_disposed)
            {
                // Logged before throwing, so misuse after disposal shows in the logs.
                _logger.LogError("Object already disposed");
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Dispose the stores.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls are no-ops once the flag is set.
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        
        /// <summary>
        /// Dispose the store.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
