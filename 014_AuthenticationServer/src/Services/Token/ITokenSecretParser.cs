using Duende.IdentityServer.Models;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Token
{
    /// <summary>
    /// Interface for the token secret parser
    /// </summary>
    public interface ITokenSecretParser
    {
        /// <summary>
        /// Parses the parameters for a secret.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        Task<ParsedSecret> ParseAsync(NameValueCollection parameters);
    }
}
