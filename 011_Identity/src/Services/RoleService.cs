namespace Identity.Services;

using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

/// <summary>
/// Role manager with the lookups of <see cref="Stores.IRoleStore{TKey}"/>.
/// </summary>
/// <typeparam name="TRole">Role Type.</typeparam>
public class RoleService<TRole> : RoleManager<TRole>
	where TRole : class
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RoleService{TRole}"/> class.
	/// </summary>
	public RoleService(IRoleStore<TRole> store, IEnumerable<IRoleValidator<TRole>> roleValidators, ILookupNormalizer keyNormalizer,
		IdentityErrorDescriber errors, ILogger<RoleService<TRole>> logger)
		: base(store, roleValidators, keyNormalizer, errors, logger)
	{
	}

	private Stores.IRoleStore<TRole> RoleStore => (Stores.IRoleStore<TRole>)Store;

	/// <summary>
	/// Gets all roles with their claims.
	/// </summary>
	public Task<IList<TRole>> GetAllRolesAsync() => RoleStore.GetAllRolesAsync(CancellationToken);

	/// <summary>
	/// Finds roles.
	/// </summary>
	/// <param name="filter">Expression to filter roles.</param>
	/// <param name="orderBy">Expression to order roles by.</param>
	/// <param name="includes">Related properties to load.</param>
	public Task<IList<TRole>> FindAsync(Expression<Func<TRole, bool>> filter = null, Expression<Func<TRole, object>> orderBy = null,
		params Expression<Func<TRole, object>>[] includes) => RoleStore.FindAsync(CancellationToken, filter, orderBy, includes);
}
