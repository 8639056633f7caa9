namespace Identity.Services;

using Identity.Stores;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Claim service over an <see cref="IClaimStore{TKey}"/>.
/// </summary>
/// <typeparam name="TKey">Claim Type.</typeparam>
public class ClaimService<TKey> : IClaimService<TKey>
	where TKey : class
{
	private readonly IClaimStore<TKey> _store;

	/// <summary>
	/// Initializes a new instance of the <see cref="ClaimService{TKey}"/> class.
	/// </summary>
	/// <param name="store">Claim store.</param>
	public ClaimService(IClaimStore<TKey> store)
	{
		_store = store ?? throw new ArgumentNullException(nameof(store));
	}

	/// <inheritdoc/>
	public Task<IdentityResult> DeleteAsync(int claimId) => _store.DeleteAsync(claimId);

	/// <inheritdoc/>
	public Task<List<TKey>> GetAllAsync() => _store.GetAllAsync();

	/// <inheritdoc/>
	public Task<TKey> FindByIdAsync(int id) => _store.FindByIdAsync(id);

	/// <inheritdoc/>
	public Task<TKey> FindAsync(string type, string value) => _store.FindAsync(type, value);

	/// <inheritdoc/>
	public Task<List<TKey>> FindByTypeAsync(string type) => _store.FindAsync(type);

	/// <inheritdoc/>
	public Task<IdentityResult> CreateAsync(TKey claim) => _store.CreateAsync(claim);

	/// <inheritdoc/>
	public Task<IdentityResult> DeleteAsync(TKey claim) => _store.DeleteAsync(claim);
}
