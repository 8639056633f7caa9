namespace Identity.Configuration;

using Microsoft.AspNetCore.Identity;

/// <summary>
/// All options related to account management.
/// </summary>
public class UserAccountOptions : IdentityOptions
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserAccountOptions"/> class.
	/// </summary>
	public UserAccountOptions()
	{
		// These lines turn off ASP.NET Core Identity's stricter defaults: confirmed email, lockout
		// of new users, and a six-character password with digit, upper, lower, symbol and one
		// unique character. With these settings, no composition or length rule rejects a password.
		SignIn.RequireConfirmedEmail = false;
		Lockout.AllowedForNewUsers = false;
		Password.RequireDigit = false;
		Password.RequireLowercase = false;
		Password.RequireNonAlphanumeric = false;
		Password.RequireUppercase = false;
		Password.RequiredUniqueChars = 0;
		Password.RequiredLength = 0;
	}

	/// <summary>
	/// Options related to two factor authentication.
	/// </summary>
	public TwoFactorAuthenticationOptions TwoFactorAuthentication { get; set; } = new TwoFactorAuthenticationOptions();

	/// <summary>
	/// Optioins related to account recovery.
	/// </summary>
	public AccountRecoveryOptions AccountRecovery { get; set; } = new AccountRecoveryOptions();

	/// <summary>
	/// Options for account creation.
	/// </summary>
	public AccountCreationOptions AccountCreation { get; set; } = new AccountCreationOptions();

	/// <summary>
	/// Enables autocomplete by users.
	/// </summary>
	public bool EnableAutoComplete { get; set; }
}
