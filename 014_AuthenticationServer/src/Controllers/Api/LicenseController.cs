/*
 * Serves the license endpoints: read the stored license key, replace it, report license status and
 * read the server hardware id. Each action makes one call to the configuration service and passes
 * its result through the model factory to build the response body. The class-level "Api Policy"
 * covers every action, and all of them except GetStatus also require "EditLicense". Any exception
 * becomes a server-error response. Put is the only action that branches on the kind of failure.
 */
using AuthenticationServer.ViewModels.Api;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using BrareRa.Licensing;
using Identity.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using AuthenticationServer.Extensions;

namespace AuthenticationServer.Controllers.Api;

/// <summary>
/// Every action must satisfy this policy together with any policy on the action itself, so
/// GetStatus is the only endpoint open to callers who hold just the API policy.
/// </summary>
[Authorize(Policy = "Api Policy")]
[Route("api/[controller]")]
[Produces("application/hal+json", "application/json")]
[Consumes("application/json")]
public class LicenseController : BaseApiController
{
    private readonly Identity.Services.IConfigurationService _configurationService;
    private readonly IModelFactory _modelFactory;
    private readonly ILogger<LicenseController> _logger;

    /// <summary>
    /// Overrides the base controller's logger with one created under this controller's category.
    /// </summary>
    protected override ILogger Logger => _logger;

    public LicenseController(IConfigurationService configurationService,
        IModelFactory modelFactory,
        ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        // Null dependencies throw here, at construction, rather than as null references on the
        // first request.
        _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
        _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
        _logger = loggerFactory.CreateLogger<LicenseController>();
    }

    [HttpGet]
    [Route("/api/[controller]", Name = nameof(AuthenticationServer) + ".GetLicenseKey")]
    [Authorize(Policy = "EditLicense")]
    [ProducesResponseType(typeof(LicenseKeyViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Get()
    {
        try
        {
            // The raw key is returned as stored, wrapped by the model factory, with no validation
            // here.
            var key = await _configurationService.GetLicenseKeyAsync();
            return Ok(_modelFactory.Create(key));
        }
        catch (Exception ex)
        {
            return ServerError("Failed to get license.", ex);
        }
    }

    /// <summary>
    /// Consumes text/plain, so the body is bound straight to the key string rather than parsed as
    /// JSON.
    /// </summary>
    [HttpPut]
    [Route("/api/[controller]", Name = nameof(AuthenticationServer) + ".SaveLicenseKey")]
    [Authorize(Policy = "EditLicense")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("text/plain")]
    [ProducesResponseType(typeof(LicenseKeyViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(InvalidLicenseErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Put([FromBody] string key)
    {
        try
        {
            // A missing or empty body is rejected before the configuration service is called.
            if (string.IsNullOrEmpty(key))
            {
                return BadRequest("License key must be provided.");
            }

            var result = await _configurationService.SaveLicenseKeyAsync(key);

            if (result.Succeeded)
            {
                // The response echoes the submitted key rather than re-reading it from storage.
                return Ok(_modelFactory.Create(key));
            }

            // Order matters: a malformed-key failure gets a generic 400 listing the errors, and
            // only a well-formed but invalid license gets the detailed body below.
            if (result.IsInvalidLicenseKeyFailure())
            {
                return BadRequest("Invalid key.", result.Errors);
            }

            if (result.IsInvalidLicenseFailure())
            {
                // The first InvalidLicenseException among the result errors is used to build the
                // detailed 400 body.
                var exception = result.Errors.OfType<InvalidLicenseException>().First();
                return BadRequest(new InvalidLicenseErrorViewModel(exception));
            }

            return BadRequest($"Failed to save key '{key}'.", result.Errors);
        }
        catch (Exception ex)
        {
            return ServerError($"Failed to save key '{key}'.", ex);
        }
    }

    [HttpGet]
    [Route("/api/[controller]/status", Name = nameof(AuthenticationServer) + ".GetLicenseStatus")]
    [ProducesResponseType(typeof(LicenseStatusViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetStatus()
    {
        try
        {
            var license = await _configurationService.GetLicenseAsync();
            // A null license means no key has been stored, which is reported as 404 rather than as
            // an error.
            if (license == null)
            {
                return NotFound("License key was not found.");
            }

            return Ok(_modelFactory.Create(license));
        }
        catch (Exception ex)
        {
            return ServerError("Failed to get license status.", ex);
        }
    }

    [HttpGet]
    [Route("/api/[controller]/Id", Name = nameof(AuthenticationServer) + ".GetLicenseHardwareId")]
    [Authorize(Policy = "EditLicense")]
    [ProducesResponseType(typeof(LicenseHardwareIdViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetHardwareId()
    {
        try
        {
            // The hardware id comes from the configuration service and is wrapped by the factory's
            // dedicated hardware-id method.
            var hardwareId = await _configurationService.GetServerHardwareIdAsync();
            return Ok(_modelFactory.CreateHardwareId(hardwareId));
        }
        catch (Exception ex)
        {
            return ServerError("Failed to get license status.", ex);
        }
    }

}
