/*
 * Posts a token introspection request as form parameters, including the extra refresh token and
 * token client credentials, and parses the reply into a TokensIntrospectionResponse. A transport
 * exception from SendAsync is returned as an error response instead of being thrown, while parsing
 * errors are left to ProtocolResponse.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Duende.IdentityModel.Client;

namespace OAuthAgent.Extensions
{
    public static class HttpClientTokenIntrospectionExtensions
    {
        public static async Task<TokensIntrospectionResponse> IntrospectTokensAsync(this HttpMessageInvoker client, 
            TokensIntrospectionRequest request, 
            CancellationToken cancellationToken = default)
        {
            var clone = request.Clone();
            clone.Method = HttpMethod.Post;

            // token is required, and each optional field is added only when the request carries
            // it.
            clone.Parameters.AddRequired("token", request.Token);
            clone.Parameters.AddOptional("token_client_id", request.TokenClientId);
            clone.Parameters.AddOptional("token_client_secret", request.TokenClientSecret);
            clone.Parameters.AddOptional("refresh_token", request.RefreshToken);
            clone.Parameters.AddOptional("token_type_hint", request.TokenTypeHint);
            // Prepare runs after every parameter is added, so all of them are included in the
            // request sent below.
            clone.Prepare();

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(clone, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return ProtocolResponse.FromException<TokensIntrospectionResponse>(ex);
            }

            var result = await ProtocolResponse.FromHttpResponseAsync<TokensIntrospectionResponse>(response).ConfigureAwait(false);
            return result;
        }
    }
}
