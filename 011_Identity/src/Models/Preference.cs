namespace Identity.Models;

/// <summary>
/// A user preference.
/// </summary>
public class Preference
{
	/// <summary>
	/// Gets or sets the preference key.
	/// </summary>
	public string Key { get; set; }

	/// <summary>
	/// Gets or sets the preference value.
	/// </summary>
	public string Value { get; set; }
}
