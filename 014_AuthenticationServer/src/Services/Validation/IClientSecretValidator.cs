using Duende.IdentityServer.Models;
using Duende.IdentityServer.Validation;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Validation
{
    /// <summary>
    /// The client secret validator interface to secret(s) for a client against a parsed secret that
    /// is provided via the parameters.
    /// </summary>
    public interface IClientSecretValidator : Duende.IdentityServer.Validation.IClientSecretValidator
    {
        /// <summary>
        /// Validates a secret.
        /// </summary>
        /// <param name="secret">The secret.</param>
        /// <returns></returns>
        Task<ClientSecretValidationResult> ValidateAsync(ParsedSecret secret);
    }
}
