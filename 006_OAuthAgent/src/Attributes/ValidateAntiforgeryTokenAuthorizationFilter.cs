/*
 * Authorization filter that, when antiforgery is enabled in OAuthAgentOptions, validates the
 * request through IAntiforgery. When validation fails, it short-circuits the action with an
 * antiforgery failure result. Options are read through IOptions.Value on each call, so the Enabled
 * switch is checked per request.
 */
using System;
using System.Threading.Tasks;
using OAuthAgent.Configuration;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace OAuthAgent.Attributes
{
    /// <summary>
    /// A <see cref="IAsyncAuthorizationFilter" /> that validates antiforgery tokens and will
    /// short-circuit the pipeline when the antiforgery token is not valid.
    /// </summary>
    public class ValidateAntiforgeryTokenAuthorizationFilter : IAntiforgeryPolicy, IAsyncAuthorizationFilter
    {
        #region FIELDS
        private readonly IAntiforgery _antiforgery;
        private readonly IOptions<OAuthAgentOptions> _options;
        private readonly ILogger _logger;
        #endregion

        /// <summary>
        /// Instantiates a new ValidateAntiforgeryTokenAuthorizationFilter instance.
        /// </summary>
        public ValidateAntiforgeryTokenAuthorizationFilter(IAntiforgery antiforgery,
            IOptions<OAuthAgentOptions> options,
            ILogger<ValidateAntiforgeryTokenAuthorizationFilter> logger)
        {                        
            _antiforgery = antiforgery ?? throw new ArgumentNullException(nameof(antiforgery));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            // A missing logger falls back to a no-op logger instead of failing construction,
            // unlike the other two dependencies.
            _logger = logger ?? NullLogger<ValidateAntiforgeryTokenAuthorizationFilter>.Instance;
        }

        #region METHODS
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (context == null)            
                throw new ArgumentNullException(nameof(context));            

            // A null Antiforgery section counts as disabled, so requests pass unchecked; the
            // default options object sets Enabled to true.
            if (_options.Value.Antiforgery?.Enabled ?? false)
            {
                try
                {
                    await _antiforgery.ValidateRequestAsync(context.HttpContext);
                }
                catch (AntiforgeryValidationException ex)
                {
                    _logger.LogError($"Antiforgery token validation failed.  " + ex.Message, ex);
                    // Setting Result stops the pipeline before the action runs. Only
                    // AntiforgeryValidationException is caught, so other exceptions propagate.
                    context.Result = new AntiforgeryValidationFailedResult();
                }
            }
        }
        #endregion
    }
}
