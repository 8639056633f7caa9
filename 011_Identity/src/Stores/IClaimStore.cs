namespace Identity.Stores;

using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Claim store.
/// </summary>
/// <typeparam name="TKey">Claim Type.</typeparam>
public interface IClaimStore<TKey> : IDisposable
	where TKey : class
{
	/// <summary>
	/// Gets all claims.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<List<TKey>> GetAllAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Finds a claim by id.
	/// </summary>
	/// <param name="id">Claim Id.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<TKey> FindByIdAsync(int id, CancellationToken cancellationToken = default);

	/// <summary>
	/// Finds claims by type.
	/// </summary>
	/// <param name="type">Claim Type.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<List<TKey>> FindAsync(string type, CancellationToken cancellationToken = default);

	/// <summary>
	/// Finds a claim by type and value.
	/// </summary>
	/// <param name="type">Claim Type.</param>
	/// <param name="value">Claim Value.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<TKey> FindAsync(string type, string value, CancellationToken cancellationToken = default);

	/// <summary>
	/// Creates a new claim.
	/// </summary>
	/// <param name="claim">Claim model.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IdentityResult> CreateAsync(TKey claim, CancellationToken cancellationToken = default);

	/// <summary>
	/// Deletes an existing claim.
	/// </summary>
	/// <param name="claim">Claim model.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IdentityResult> DeleteAsync(TKey claim, CancellationToken cancellationToken = default);

	/// <summary>
	/// Deletes an existing claim by id.
	/// </summary>
	/// <param name="claimId">Claim Id.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IdentityResult> DeleteAsync(int claimId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Saves pending changes.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task SaveChangesAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets or sets whether changes are saved automatically.
	/// </summary>
	bool AutoSaveChanges { get; set; }
}
