namespace Identity.Stores;

using Core;
using Core.Stores;
using Identity.Models.Ldap;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Ldap server settings store.
/// </summary>
public interface ILdapAuthenticationOptionsStore : IGenericStore<string, LdapServerOptions>, IGenericStore<LdapServerOptions>, IBaseStore, IDisposable
{
	/// <summary>
	/// Gets all ldap server settings in their configured order.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IList<LdapServerOptions>> GetAllByOrderAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Updates the order of ldap servers.
	/// </summary>
	/// <param name="servers">Servers to re-order.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<Result> UpdateServerOrderAsync(IList<LdapServerOrder> servers, CancellationToken cancellationToken = default);
}
