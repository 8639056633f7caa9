/*
 * Stores LDAP server options through the generic entity store and keeps each server's Order
 * consistent as servers are added, removed or reordered. Create maps the model to an entity,
 * rejects an existing one and places it last by row count. Delete removes the row and moves every
 * later row up by one. Reorder writes new Order values for all given ids and saves only when every
 * id was found. Lookup and save failures are logged and returned as Result.Failure, while null
 * arguments throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.EntityFramework.Stores;
using Identity.Models.Ldap;
using Identity.Stores;
using Identity.EntityFramework.Entities.Ldap;

namespace Identity.EntityFramework.Stores;

/// <summary>
///     Ldap servers store.
/// </summary>
public class LdapAuthenticationOptionsStore : GenericEntityStore<LdapAuthenticationOptions, string, LdapServerOptions, LdapContext>,
	ILdapAuthenticationOptionsStore
{
	/// <summary>
	///     Ctor.
	/// </summary>
	/// <param name="context">DB context.</param>
	/// <param name="mapper">Mapper.</param>
	/// <param name="loggerFactory">Logger.</param>
	public LdapAuthenticationOptionsStore(LdapContext context, IMapper mapper, ILoggerFactory loggerFactory) : base(context, mapper,
		loggerFactory?.CreateLogger<LdapAuthenticationOptionsStore>())
	{
	}

	/// <summary>
	///     <see cref="ILdapAuthenticationOptionsStore" />
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>List of loaded servers.</returns>
	public async Task<IList<LdapServerOptions>> GetAllByOrderAsync(CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ThrowIfDisposed();

		// Sorting runs in the database before mapping, so the list comes back in ascending Order.
		return Mapper.Map<List<LdapServerOptions>>(await DbSet.OrderBy(x => x.Order).ToListAsync(cancellationToken));
	}

	/// <summary>
	///     <see cref="ILdapAuthenticationOptionsStore" />
	/// </summary>
	/// <param name="servers">List of server orders.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Result.</returns>
	public async Task<Result> UpdateServerOrderAsync(IList<LdapServerOrder> servers, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ThrowIfDisposed();

		if (servers == null)
		{
			throw new ArgumentNullException(nameof(servers));
		}

		var notFoundList = new List<string>();

		// Ids are gathered so all matching rows load in one query rather than one query per
		// server.
		var serverList = servers.Select(x => x.Server.Id).ToArray();
		var saved = await DbSet.Where(x => serverList.Contains(x.Id)).ToListAsync(cancellationToken);
		foreach (var server in servers)
		{
			// If an id appears twice in the input, the later entry's order is the one kept.
			var savedServer = saved.FirstOrDefault(x => x.Id == server.Server.Id);

			if (savedServer == null)
			{
				// Missing ids are collected so every one of them is reported in a single error.
				notFoundList.Add(server.Server.Id);
				continue;
			}

			savedServer.Order = server.Order;
		}

		// Returns before saving when any id is missing; Order values already set on found rows
		// stay pending in the context.
		if (notFoundList.Any())
		{
			var error = "Ldap servers with ids [" + string.Join(',', notFoundList) + "] were not found.";
			Logger.LogError(error);
			return Result.Failure(new NotFoundException(error));
		}

		try
		{
			// Persists only when AutoSaveChanges is on; otherwise the caller must save the
			// context.
			await AutoSaveChangesAsync(cancellationToken);
		}
		catch (Exception exception)
		{
			Logger.LogError("Unable to update entities.", exception);
			return Result.Failure(exception)
				;
		}

		return Result.Success;
	}

	/// <summary>
	///     <see cref="ILdapAuthenticationOptionsStore" />
	/// </summary>
	/// <param name="model">Input model.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Result.</returns>
	public override async Task<Result> CreateAsync(LdapServerOptions model, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();
		ThrowIfDisposed();

		if (model == null)
		{
			throw new ArgumentNullException(nameof(model));
		}

		var entity = Mapper.Map<LdapAuthenticationOptions>(model);

		try
		{
			// The duplicate check throws inside the try, so it ends as a Failure result rather
			// than escaping.
			if (await InternalFindByEntity(entity, cancellationToken) != null)
			{
				throw new AlreadyExistsException("Ldap server '" + entity.Id + "' already exists.");
			}

			// New servers go last by row count: with three rows stored the new one gets Order 4.
			var saved = await DbSet.CountAsync(cancellationToken);
			entity.Order = saved + 1;

			DbSet.Add(entity);
			await AutoSaveChangesAsync(cancellationToken);

			// Copies values set on the entity, such as Order, back onto the caller's model.
			Mapper.Map(entity, model);

			return Result.Success;
		}
		catch (Exception exception)
		{
			Logger.LogError("Unable to create entity.", exception);
			return Result.Failure(exception);
		}
	}

	/// <summary>
	///     <see cref="GenericEntityStore{TEntity,TKey,TModel}" />
	/// </summary>
	/// <param name="entity">Entity.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns>Result.</returns>
	protected override async Task<Result> DeleteEntityAsync(LdapAuthenticationOptions entity, CancellationToken cancellationToken)
	{
		// Captured before removal so the shift below knows which rows came after it.
		var order = entity.Order;

		// Auto-save is paused so the removal and the Order shifts are saved in one SaveChanges
		// call.
		var saveChanges = AutoSaveChanges;
		AutoSaveChanges = false;
		var result = await base.DeleteEntityAsync(entity, cancellationToken);
		if (!result.Succeeded)
		{
			AutoSaveChanges = saveChanges;
			return result;
		}

		// Deleting Order 2 of 4 turns Orders 3 and 4 into 2 and 3.
		var otherEntities = await DbSet.Where(x => x.Order > order).ToListAsync(cancellationToken);
		foreach (var otherEntity in otherEntities)
		{
			otherEntity.Order--;
		}

		// The caller's auto-save setting is restored before the combined save.
		AutoSaveChanges = saveChanges;

		try
		{
			// Commits removal and shifts together when auto-save was on.
			await AutoSaveChangesAsync(cancellationToken);
		}
		catch (Exception exception)
		{
			Logger.LogError("Unable to delete entity.", exception);
			return Result.Failure(exception);
		}

		return Result.Success;
	}
}
