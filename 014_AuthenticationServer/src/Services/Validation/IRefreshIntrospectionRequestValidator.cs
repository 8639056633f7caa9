using Duende.IdentityServer.Models;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Validation
{
    /// <summary>
    /// Validator for refresh request parameters
    /// </summary>
    public interface IRefreshIntrospectionRequestValidator
    {
        /// <summary>
        /// Validates the request parameters.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="api">The api.</param>
        /// <returns></returns>
        Task<IntrospectionRequestValidationResult> ValidateAsync(Client client, NameValueCollection parameters, ApiResource api);
    }
}
