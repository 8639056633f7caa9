namespace Identity.Models;

using Microsoft.AspNetCore.Identity;
using System.Collections.Generic;

/// <summary>
/// Application role.
/// </summary>
public class Role : IdentityRole
{
	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets the role's claims.
	/// </summary>
	public virtual ICollection<IdentityRoleClaim<string>> Claims { get; set; } = new List<IdentityRoleClaim<string>>();

	/// <summary>
	/// Gets or sets the links to the role's users.
	/// </summary>
	public virtual ICollection<IdentityUserRole<string>> Users { get; set; } = new List<IdentityUserRole<string>>();
}
