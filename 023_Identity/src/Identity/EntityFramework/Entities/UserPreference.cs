using Identity.Models;

namespace Identity.EntityFramework.Entities;

/// <summary>
///     Database type of preferences for some application user.
/// </summary>
public class UserPreference
{
	/// <summary>
	/// By EF Core naming convention, this is the foreign key value for User.
	/// </summary>
	public string UserId { get; set; }

	/// <summary>
	///     Related <see cref="User" />.
	/// </summary>
	public virtual User User { get; set; }

	/// <summary>
	///     Preference key.
	/// </summary>
	public string Key { get; set; }

	/// <summary>
	///     Preference value.
	/// </summary>
	public string Value { get; set; }
}
