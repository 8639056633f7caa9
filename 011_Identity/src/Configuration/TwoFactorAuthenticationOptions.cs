namespace Identity.Configuration;

/// <summary>
/// Options for two factor authentication.
/// </summary>
public class TwoFactorAuthenticationOptions
{
	/// <summary>
	/// Enables Two Factor Authentication.
	/// </summary>
	public bool Enabled { get; set; }

	/// <summary>
	/// Enables two factor authentication via E-Mail.
	/// </summary>
	public bool UseEmail { get; set; } = true;

	/// <summary>
	/// Gets or sets if Two-Factor Authentication via SMS Messages should be used.
	/// </summary>
	public bool UsePhone { get; set; }
}
