using System.Threading.Tasks;
using System.Threading;
using Core.Stores;
using MideNo.Identity.Configuration;

namespace MideNo.Identity.Stores
{
    /// <summary>
    /// Store interface for SAML authentication options persistence.
    /// </summary>
    public interface ISamlAuthenticationOptionsStore : IGenericStore<string, SamlAuthenticationOptions>
    {
        /// <summary>
        /// Gets the SAML authentication options, including secrets.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>The SAML authentication options or null if not configured.</returns>
        Task<SamlAuthenticationOptions?> GetAsync(CancellationToken cancellationToken = default);
    }
}
