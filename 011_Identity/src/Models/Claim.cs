namespace Identity.Models;

/// <summary>
/// A claim that can be given to roles and users.
/// </summary>
public class Claim
{
	/// <summary>
	/// Gets or sets the id.
	/// </summary>
	public int Id { get; set; }

	/// <summary>
	/// Gets or sets the claim type.
	/// </summary>
	public string Type { get; set; }

	/// <summary>
	/// Gets or sets the claim value.
	/// </summary>
	public string Value { get; set; }

	/// <summary>
	/// Gets or sets the display name.
	/// </summary>
	public string DisplayName { get; set; }

	/// <summary>
	/// Gets or sets the description.
	/// </summary>
	public string Description { get; set; }
}
