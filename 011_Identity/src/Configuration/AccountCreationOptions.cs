namespace Identity.Configuration;

/// <summary>
/// Options for account creation defaults.
/// </summary>
public class AccountCreationOptions
{
	/// <summary>
	/// Default for allowing registration.
	/// </summary>
	public bool AllowRegistration { get; set; }
}
