namespace Identity.Configuration;

/// <summary>
/// Options for account recovery.
/// </summary>
public class AccountRecoveryOptions
{
	/// <summary>
	/// Enables Forgot Password for users.
	/// </summary>
	public bool EnableForgotPassword { get; set; }

	/// <summary>
	/// Enables Forgot Username for users.
	/// </summary>
	public bool EnableForgotUsername { get; set; }
}
