/*
 * Builds an ApplicationStartupEvent from the host environment, the machine and a few configuration
 * facts. It copies these into an AuditEvent and writes them as a single structured Serilog entry
 * tagged with SourceContext "AuditLog". It then confirms through the injected ILogger. Failures
 * while building or writing the entry are logged and not rethrown, so a startup caller does not
 * have to guard the call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Predictor.Api.Events;
using Serilog;

namespace Predictor.Api.Services
{
    /// <summary>
    /// Service for logging application startup events
    /// </summary>
    public class StartupAuditLogger : IStartupAuditLogger
    {
        private readonly ILogger<StartupAuditLogger> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="StartupAuditLogger"/> class
        /// </summary>
        /// <param name="logger">The logger</param>
        public StartupAuditLogger(ILogger<StartupAuditLogger> logger)
        {
            // A null logger is rejected here because the catch block in LogApplicationStartup
            // relies on it to report failures.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Logs an application startup event
        /// </summary>
        /// <param name="environment">The web host environment</param>
        /// <param name="configuration">The configuration</param>
        public void LogApplicationStartup(IWebHostEnvironment environment, IConfiguration configuration)
        {
            try
            {
                // CreateStartupEvent handles configuration errors itself, so an exception seen by
                // the outer catch comes from the environment, the version lookup or Serilog.
                var startupEvent = CreateStartupEvent(environment, configuration);
                
                // Direct audit logging with Serilog
                var auditLogger = Serilog.Log.ForContext("SourceContext", "AuditLog")
                    .ForContext("EventType", "ApplicationStartup")
                    .ForContext("Component", "Plans-API");

                // This AuditEvent only supplies values to the message template below and is not
                // passed to any audit service. Success is true because the event constructor sets
                // Status to "Success" and nothing changes it.
                var simpleAuditEvent = new MideNo.Extensions.Logging.Models.AuditEvent
                {
                    EventType = "ApplicationStartup",
                    ComponentName = "Plans-API", 
                    UserId = "System",
                    Success = startupEvent.Status == "Success",
                    Message = startupEvent.Message,
                    Timestamp = startupEvent.StartupTime,
                    Details = new Dictionary<string, object>
                    {
                        { "ApplicationName", startupEvent.ApplicationName },
                        { "ApplicationVersion", startupEvent.ApplicationVersion },
                        { "Environment", startupEvent.Environment },
                        { "ServerName", startupEvent.ServerName },
                        { "StartupTime", startupEvent.StartupTime },
                        { "Configuration", startupEvent.Configuration }
                    }
                };

                // The "@" in {@Details} makes Serilog destructure the dictionary, including the
                // nested Configuration dictionary, into structured properties rather than one
                // flattened string.
                auditLogger.Information("Application startup audit event: {UserId} performed {EventType} on {ComponentName} at {Timestamp}. Success: {Success}. Message: {Message}. Details: {@Details}",
                    simpleAuditEvent.UserId,
                    simpleAuditEvent.EventType,
                    simpleAuditEvent.ComponentName,
                    simpleAuditEvent.Timestamp,
                    simpleAuditEvent.Success,
                    simpleAuditEvent.Message,
                    simpleAuditEvent.Details);
                
                // This confirmation goes through the injected ILogger, separate from the static
                // Serilog logger used for the audit entry.
                _logger.LogInformation("Application startup audit event logged successfully");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to log application startup audit event");
            }
        }

        /// <summary>
        /// A null environment is tolerated through the ?. operators and falls back to "Unknown". A
        /// null configuration throws inside the try below and ends up as a ConfigurationError
        /// entry.
        /// </summary>
        private ApplicationStartupEvent CreateStartupEvent(IWebHostEnvironment environment, IConfiguration configuration)
        {
            // StartupTime (UTC), ApplicationName and Status already come from the event's
            // constructor, so only environment-specific values are set here.
            var startupEvent = new ApplicationStartupEvent
            {
                Environment = environment?.EnvironmentName ?? "Unknown",
                ServerName = Environment.MachineName,
                ApplicationVersion = GetApplicationVersion(),
                Message = "Vityl Plans API started successfully"
            };

            try
            {
                // Safely add configuration information
                var auditSection = configuration.GetSection("Audit");
                if (auditSection.Exists())
                {
                    // The raw configuration strings are stored. A missing key falls back to
                    // "false" or "Information" only when the "Audit" section exists at all.
                    startupEvent.Configuration["AuditEnabled"] = auditSection["Enabled"] ?? "false";
                    startupEvent.Configuration["AuditMinimumLevel"] = auditSection["MinimumLevel"] ?? "Information";
                }

                var authSection = configuration.GetSection("Authentication");
                if (authSection.Exists())
                {
                    // Only whether an Authority is set is recorded, as a bool, and never the value
                    // itself.
                    startupEvent.Configuration["AuthorityConfigured"] = !string.IsNullOrEmpty(authSection["Authority"]);
                }

                var connectionString = configuration.GetConnectionString("DefaultConnection");
                // Likewise, only the presence of the connection string is recorded, keeping it out
                // of the log.
                startupEvent.Configuration["DatabaseConfigured"] = !string.IsNullOrEmpty(connectionString);

                startupEvent.Configuration["EnvironmentName"] = environment?.EnvironmentName ?? "Unknown";
                startupEvent.Configuration["ContentRootPath"] = environment?.ContentRootPath ?? "Unknown";
            }
            catch (Exception ex)
            {
                // Keys added before the failure stay in place. If reading "Authentication" throws,
                // the Audit keys remain next to the error message.
                startupEvent.Configuration["ConfigurationError"] = ex.Message;
            }

            return startupEvent;
        }

        private string GetApplicationVersion()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Uses the version of the assembly containing this code. A missing version, or any
                // exception in the lookup, yields "Unknown".
                return assembly.GetName().Version?.ToString() ?? "Unknown";
            }
            catch
            {
                return "Unknown";
            }
        }
    }
}
