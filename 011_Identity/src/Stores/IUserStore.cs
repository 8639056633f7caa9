namespace Identity.Stores;

using Core;
using Identity.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// User store.
/// </summary>
/// <typeparam name="TKey">User Type.</typeparam>
public interface IUserStore<TKey> : Microsoft.AspNetCore.Identity.IUserStore<TKey>, IDisposable
	where TKey : class
{
	/// <summary>
	/// Gets all users.
	/// </summary>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IList<TKey>> GetAllUsersAsync(CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets a user's preferences.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<IList<Preference>> GetUserPreferencesAsync(string userId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Saves a user's preferences.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preferences">Preferences.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<Result> SaveUserPreferencesAsync(string userId, IList<Preference> preferences, CancellationToken cancellationToken = default);

	/// <summary>
	/// Saves a single user preference.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preference">Preference.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<Result> SaveUserPreferenceAsync(string userId, Preference preference, CancellationToken cancellationToken = default);

	/// <summary>
	/// Gets a single user preference.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preference">Preference name.</param>
	/// <param name="cancellationToken"><see cref="CancellationToken" />.</param>
	Task<Preference> GetUserPreferenceAsync(string userId, string preference, CancellationToken cancellationToken = default);
}
