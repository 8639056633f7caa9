namespace Identity.Extensions;

using Identity.Models;
using System;

/// <summary>
/// <see cref="User"/> extensions.
/// </summary>
public static class UserExtensions
{
	/// <summary>
	/// Returns whether a user is the default administrator created automatically during migrations and seeding.
	/// </summary>
	/// <param name="user">Test user.</param>
	/// <exception cref="ArgumentNullException"><paramref name="user"/> is null.</exception>
	public static bool IsSpecialAdministrator(this User user)
	{
		if (user == null)
			throw new ArgumentNullException(nameof(user));

		// Matched by fixed Id only, so renaming the account or changing its roles does not change
		// this result.
		return user.Id == "b736f994-1f78-456a-9ac2-4ffe2b889f22";
	}
}
