/*
 * Keeps SAML configuration in the IdentityContext table through Entity Framework and hands callers
 * the configuration model, converting with the AutoMapper profile. GetAsync reads the first row.
 * CreateAsync adds a row only when the table is empty, while UpdateAsync and DeleteAsync find
 * their row by Id. Cancellation before work starts, a disposed store and null arguments throw.
 * Errors raised inside the try blocks are logged and returned as failed Results.
 */
using AutoMapper;
using Core;
using Core.EntityFramework.Stores;
using Core.Exceptions;
using Core.Stores;
using Identity.EntityFramework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MideNo.Identity.EntityFramework.Entities.Saml;
using MideNo.Identity.Stores;

namespace MideNo.Identity.EntityFramework.Stores;

/// <summary>
/// SAML authentication options store implementation using Entity Framework.
/// </summary>
public class SamlAuthenticationOptionsStore : 
    GenericEntityStore<SamlAuthenticationOptions, string, Configuration.SamlAuthenticationOptions, IdentityContext>,
    ISamlAuthenticationOptionsStore
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SamlAuthenticationOptionsStore"/> class.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="mapper"></param>
    /// <param name="loggerFactory"></param>
    public SamlAuthenticationOptionsStore(IdentityContext context, IMapper mapper, ILoggerFactory loggerFactory)
        : base(context, mapper, loggerFactory?.CreateLogger<SamlAuthenticationOptionsStore>() ?? default!)
    {
    }

    /// <summary>
    /// Gets the SAML authentication options. Since we only support one configuration,
    /// this returns the single configuration if it exists.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    public async Task<Configuration.SamlAuthenticationOptions?> GetAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ThrowIfDisposed();

        // The query has no ordering, so if the table held several rows, which one comes back would
        // not be fixed.
        var entity = await DbSet.FirstOrDefaultAsync(cancellationToken);
        return entity != null ? Mapper.Map<Configuration.SamlAuthenticationOptions>(entity) : null;
    }

    /// <inheritdoc />
    public override async Task<Result> CreateAsync(Configuration.SamlAuthenticationOptions model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ThrowIfDisposed();

        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var entity = Mapper.Map<SamlAuthenticationOptions>(model);

        try
        {
            // First rejects a duplicate of the same entity. The count check below then rejects any
            // second row, even one with a different Id.
            var existing = await InternalFindByEntity(entity, cancellationToken);
            if (existing != null)
            {
                return Result.Failure(new AlreadyExistsException("SAML configuration already exists."));
            }

            // Check if any SAML configuration exists (we only support one)
            var hasExisting = await DbSet.CountAsync(cancellationToken) > 0;
            // Example: if the table holds a row with Id "a", creating Id "b" fails here with the
            // second message.
            if (hasExisting)
            {
                return Result.Failure(new AlreadyExistsException("A SAML configuration already exists. Please update the existing configuration instead."));
            }

            // Adding only starts tracking the entity; the base class's AutoSaveChangesAsync call
            // does the write.
            await DbSet.AddAsync(entity, cancellationToken);

            await AutoSaveChangesAsync(cancellationToken);
            
            Logger.LogInformation("SAML configuration created");
        }
        catch (Exception exception)
        {
            // This catches every exception from the awaited calls, cancellation included, and
            // turns it into a failed Result.
            Logger.LogError(exception, "Unable to create SAML configuration");

            return Result.Failure(exception);
        }

        return Result.Success;
    }

    /// <inheritdoc />
    public override async Task<Result> UpdateAsync(Configuration.SamlAuthenticationOptions model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ThrowIfDisposed();

        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        try
        {
            // The lookup uses only the model's Id, so a model with an unknown Id gives NotFound
            // and no new row is made.
            var entity = await DbSet.FirstOrDefaultAsync(x => x.Id == model.Id, cancellationToken);
            if (entity == null)
            {
                return Result.Failure(new NotFoundException($"SAML configuration with id '{model.Id}' not found."));
            }

            // Maps onto the tracked entity so Entity Framework sees the changed fields. Created
            // and LastModified are ignored by the profile and keep their stored values.
            Mapper.Map(model, entity);

            await AutoSaveChangesAsync(cancellationToken);
            
            Logger.LogInformation("SAML configuration updated");
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to update SAML configuration");

            return Result.Failure(exception);
        }

        return Result.Success;
    }

    /// <inheritdoc />
    public override async Task<Result> DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ThrowIfDisposed();

        // An empty id throws ArgumentNullException, just as null does.
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException(nameof(id));
        }

        try
        {
            var entity = await DbSet.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
            if (entity == null)
            {
                return Result.Failure(new NotFoundException($"SAML configuration with id '{id}' not found."));
            }

            // Remove only marks the row as deleted; the save below carries out the delete.
            DbSet.Remove(entity);

            await AutoSaveChangesAsync(cancellationToken);
            
            Logger.LogInformation("SAML configuration deleted");
        }
        catch (Exception exception)
        {
            Logger.LogError(exception, "Unable to delete SAML configuration");

            return Result.Failure(exception);
        }

        return Result.Success;
    }
}
