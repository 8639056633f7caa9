/*
 * Forwards any JSON body from an authorized POST to the analytic service as text and returns the
 * service's reply, parsed back into a JSON object, with 200. A failed service result becomes a
 * bad-request result, and any exception becomes a server error.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Hre.Services;

namespace Hre.Api.Controllers
{
    [Authorize(Policy = "Hre Api Policy")]
    [Produces("application/json")]
    [Consumes("application/json")]
    public class AnalyticsController : BaseApiController
    {
        private readonly IAnalyticService _service;

        public AnalyticsController(IAnalyticService service, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            Logger = loggerFactory.CreateLogger<AnalyticsController>();
        }

        /// <summary>Passthrough raw analytics query</summary>
        /// <response code="200">Success</response>
        [HttpPost]
        [Route("[controller]", Name = "Hre.GetAnalyticsPassthrough")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post([FromBody, Required] JObject request)
        {
            try
            {
                // A missing body fails the Required check, so this branch is skipped and the
                // request gets the bad-request result below.
                if(ModelState.IsValid)
                {
                    // The JObject is turned back into a string here, so the service receives JSON
                    // text rather than the parsed object.
                    var result = await _service.PassthroughAsync(request.ToString());

                    // If Value is not a JSON object, for example an array, JObject.Parse throws
                    // and the catch below turns it into a server error.
                    return (result.Succeeded
                        ? Ok(JObject.Parse(result.Value))
                        : BadRequest("Failed to get response.", result.Errors));
                }

                return BadRequest("Provided request is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get analytics response.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
