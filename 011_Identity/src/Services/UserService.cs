namespace Identity.Services;

using Core;
using Identity.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// User manager with the user list and preferences of <see cref="Stores.IUserStore{TKey}"/>.
/// </summary>
public class UserService : UserManager<User>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserService"/> class.
	/// </summary>
	public UserService(IUserStore<User> store, IOptions<IdentityOptions> optionsAccessor, IPasswordHasher<User> passwordHasher,
		IEnumerable<IUserValidator<User>> userValidators, IEnumerable<IPasswordValidator<User>> passwordValidators, ILookupNormalizer keyNormalizer,
		IdentityErrorDescriber errors, IServiceProvider services, ILogger<UserService> logger)
		: base(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
	{
	}

	private Stores.IUserStore<User> UserStore => (Stores.IUserStore<User>)Store;

	/// <summary>
	/// Gets all users with their claims.
	/// </summary>
	public Task<IList<User>> GetAllUsersAsync() => UserStore.GetAllUsersAsync(CancellationToken);

	/// <summary>
	/// Gets a user's preferences.
	/// </summary>
	/// <param name="userId">User Id.</param>
	public Task<IList<Preference>> GetUserPreferencesAsync(string userId) => UserStore.GetUserPreferencesAsync(userId, CancellationToken);

	/// <summary>
	/// Gets one of a user's preferences, or null.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preference">Preference key.</param>
	public Task<Preference> GetUserPreferenceAsync(string userId, string preference) => UserStore.GetUserPreferenceAsync(userId, preference, CancellationToken);

	/// <summary>
	/// Replaces a user's preferences.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preferences">Preferences.</param>
	public Task<Result> SaveUserPreferencesAsync(string userId, IList<Preference> preferences) => UserStore.SaveUserPreferencesAsync(userId, preferences, CancellationToken);

	/// <summary>
	/// Sets one of a user's preferences.
	/// </summary>
	/// <param name="userId">User Id.</param>
	/// <param name="preference">Preference.</param>
	public Task<Result> SaveUserPreferenceAsync(string userId, Preference preference) => UserStore.SaveUserPreferenceAsync(userId, preference, CancellationToken);
}
