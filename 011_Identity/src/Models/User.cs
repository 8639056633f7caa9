namespace Identity.Models;

using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;

/// <summary>
/// Application user.
/// </summary>
public class User : IdentityUser
{
	/// <summary>
	/// Gets or sets the first name.
	/// </summary>
	public string FirstName { get; set; }

	/// <summary>
	/// Gets or sets the last name.
	/// </summary>
	public string LastName { get; set; }

	/// <summary>
	/// Gets the first and last name, or the user name when both are empty.
	/// </summary>
	public string DisplayName => string.IsNullOrWhiteSpace($"{FirstName} {LastName}") ? UserName : $"{FirstName} {LastName}".Trim();

	/// <summary>
	/// Gets or sets the user's claims.
	/// </summary>
	public virtual ICollection<IdentityUserClaim<string>> Claims { get; set; } = new List<IdentityUserClaim<string>>();

	/// <summary>
	/// Gets or sets the user's external logins.
	/// </summary>
	public virtual ICollection<IdentityUserLogin<string>> Logins { get; set; } = new List<IdentityUserLogin<string>>();

	/// <summary>
	/// Gets or sets the user's role links.
	/// </summary>
	public virtual ICollection<IdentityUserRole<string>> Roles { get; set; } = new List<IdentityUserRole<string>>();
}
