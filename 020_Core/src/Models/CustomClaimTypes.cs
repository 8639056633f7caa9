using System.Security.Claims;

namespace Core.Models
{
	/// <summary>
	/// Additional Custom Claim types that are not defined in <see cref="ClaimTypes"/>
	/// </summary>
	public class CustomClaimTypes
	{
		/// <summary>
		/// Claim Type for the First Name.
		/// </summary>
		public const string FirstName = nameof(FirstName);

		/// <summary>
		/// Claim Type for the Last Name.
		/// </summary>
		public const string LastName = nameof(LastName);

		/// <summary>
		/// Claim Type for authorization policy
		/// </summary>
		public const string Permission = nameof(Permission);
	}
}
