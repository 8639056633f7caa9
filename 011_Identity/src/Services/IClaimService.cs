namespace Identity.Services;

using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Claim service.
/// </summary>
/// <typeparam name="TKey">User Type.</typeparam>
public interface IClaimService<TKey>
	where TKey : class
{
	/// <summary>
	/// Deletes an existing <see cref="IdentityResult"/> asynchronously.
	/// </summary>
	/// <param name="claimId">Claim Id.</param>
	Task<IdentityResult> DeleteAsync(int claimId);

	/// <summary>
	/// Gets all <see cref="IdentityClaim"/>...
	/// </summary>
	Task<List<TKey>> GetAllAsync();

	/// <summary>
	/// Finds an <see cref="IdentityClaim"/>.
	/// </summary>
	/// <param name="id">Claim Id.</param>
	Task<TKey> FindByIdAsync(int id);

	/// <summary>
	/// Finds an <see cref="IdentityClaim"/>.
	/// </summary>
	/// <param name="type">Claim Type.</param>
	/// <param name="value">Claim Value.</param>
	Task<TKey> FindAsync(string type, string value);

	/// <summary>
	/// Finds <see cref="IdentityClaim"/>s by type.
	/// </summary>
	/// <param name="type">Claim Type.</param>
	Task<List<TKey>> FindByTypeAsync(string type);

	/// <summary>
	/// Creates a new <see cref="IdentityResult"/>.
	/// </summary>
	/// <param name="claim">Claim model.</param>
	Task<IdentityResult> CreateAsync(TKey claim);

	/// <summary>
	/// Deletes an existing <see cref="IdentityResult"/> asynchronously.
	/// </summary>
	/// <param name="claim">Claim model.</param>
	Task<IdentityResult> DeleteAsync(TKey claim);
}
