namespace Identity.Stores;

using Core.Stores;
using Identity.Models;
using Identity.Models.Ldap;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Role store.
/// </summary>
/// <typeparam name="TKey">Role Type.</typeparam>
public interface IRoleStore<TKey>
	where TKey : class
{
	/// <summary>
	/// Gets all roles.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<System.Collections.Generic.IList<TKey>> GetAllRolesAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Finds items in a store.
	/// </summary>
	/// <param name="filter">Expression to filter items in a store.</param>
	/// <param name="orderBy">Expression to order items by.</param>
	/// <param name="includes">Expression to include related properties.</param>
	Task<System.Collections.Generic.IList<TKey>> FindAsync(
		Expression<System.Func<TKey, bool>> filter = null,
		Expression<System.Func<TKey, object>> orderBy = null,
		params Expression<System.Func<TKey, object>>[] includes);

	/// <summary>
	/// Finds items in a store.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	/// <param name="filter">Expression to filter items in a store.</param>
	/// <param name="orderBy">Expression to order items by.</param>
	/// <param name="includes">Expression to include related properties.</param>
	Task<System.Collections.Generic.IList<TKey>> FindAsync(
		CancellationToken cancellationToken,
		Expression<System.Func<TKey, bool>> filter = null,
		Expression<System.Func<TKey, object>> orderBy = null,
		params Expression<System.Func<TKey, object>>[] includes);
}
