using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideNo.Extensions.Logging.Models;
using Microsoft.Extensions.Logging;
using Predictor.Api.Events;
using System.Text.Json;

namespace Predictor.Api.Services
{
    /// <summary>
    /// Implementation of IPlanManagementAuditLogger that logs plan management events to the audit service
    /// </summary>
    public class PlanManagementAuditLogger : IPlanManagementAuditLogger
    {
        private readonly ILogger _logger;
        private readonly IAuditService _auditService;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanManagementAuditLogger"/> class
        /// </summary>
        /// <param name="loggerFactory">The logger factory</param>
        /// <param name="auditService">The audit service</param>
        public PlanManagementAuditLogger(ILoggerFactory loggerFactory, IAuditService auditService = null)
        {
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            _logger = loggerFactory.CreateLogger("AuditLog.PlanManagement");
            _auditService = auditService;
        }

        /// <summary>
        /// Logs a plan management event
        /// </summary>
        /// <param name="evt">The event to log</param>
        public async Task LogEventAsync(IPlanManagementEvent evt)
        {
            // A null event throws before the try block, so it reaches the caller. Every later
            // failure is logged and swallowed instead.
            if (evt == null)
                throw new ArgumentNullException(nameof(evt));

            // Anything thrown from here on is logged and not rethrown. This includes errors while
            // building the details or writing the log line, so an audit failure does not fail the
            // plan operation that raised it.
            try
            {
                // Create audit log data
                var logData = CreateAuditLogData(evt);

                // Format target plan
                string targetPlan = string.IsNullOrEmpty(evt.PlanName) ? string.Empty : $" : targetPlan={evt.PlanName}";

                // Direct logging as the main log entry
                _logger.LogInformation(
                    new EventId(evt.Id, evt.Name),
                    "timestamp={time} : application={appName} : sessionUser={user}{targetPlan} : {provider} {action}={eventType} : id={eventId} : planId={planId} : endpoint={endpoint} : remoteIP={remoteIp} : details={details}",
                    evt.TimeStamp.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"),
                    "vityl-plans-api",
                    evt.Username ?? "Unknown",
                    targetPlan,
                    "system",
                    evt.EventAction?.ToLowerInvariant() ?? "plan_management",
                    evt.EventType,
                    evt.Id,
                    evt.PlanId?.ToString() ?? "Unknown",
                    evt.Endpoint ?? "API",
                    evt.RemoteIpAddress ?? "Unknown",
                    evt.Message ?? string.Empty
                );

                // Log to audit service if available
                if (_auditService != null)
                {
                    // Audit service failures are caught on their own here. The log line above has
                    // already been written, and the outer catch is not reached.
                    try
                    {
                        // Mapping happens inside this try, so a mapping error is reported as an
                        // audit service failure.
                        var auditEvent = MapToAuditEvent(evt, logData);
                        await _auditService.LogEventAsync(auditEvent);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to log plan management event to audit service for user {Username}", evt.Username);
                    }
                }
                else
                {
                    await Task.CompletedTask;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to log plan management audit event for user {Username}, event {EventAction}", evt.Username, evt.EventAction);
            }
        }

        /// <summary>
        /// Maps our plan management event to an AuditEvent for storage in the audit service
        /// </summary>
        private AuditEvent MapToAuditEvent(IPlanManagementEvent evt, Dictionary<string, object> logData)
        {
            // Every string field except ClientIP goes through EnsureNotNull. Timestamp becomes a
            // UTC DateTime, which drops the offset. SessionId carries the event code as text, e.g.
            // "5004" for an update failure.
            return new AuditEvent
            {
                EventType = EnsureNotNull(MapEventTypeToAuditType(evt)),
                ComponentName = "PlansApi.PlanManagement",
                UserId = EnsureNotNull(evt.Username),
                Timestamp = evt.TimeStamp.ToUniversalTime().DateTime,
                Success = DetermineEventSuccess(evt),
                Message = EnsureNotNull(GetErrorMessage(evt)),
                Details = logData,
                ClientIP = evt.RemoteIpAddress,
                SessionId = evt.Id.ToString()
            };
        }


        /// <summary>
        /// Determines if a plan management event indicates success or failure
        /// </summary>
        private bool DetermineEventSuccess(IPlanManagementEvent evt)
        {
            // Success is decided by concrete type only, not by EventType. Any type not listed here
            // counts as a success.
            return !(evt is CreatePlanFailureEvent) && 
                   !(evt is UpdatePlanFailureEvent) && 
                   !(evt is DeletePlanFailureEvent);
        }

        /// <summary>
        /// Gets an appropriate error message from the event
        /// </summary>
        private string GetErrorMessage(IPlanManagementEvent evt)
        {
            // Use the message if available
            string baseMessage = evt.Message;
            
            // If message is not available, derive it from the event type
            if (string.IsNullOrEmpty(baseMessage))
            {
                // Used only when Message is null or empty. The event constructors shown always
                // pass a formatted message, so this path serves other IPlanManagementEvent
                // implementations.
                baseMessage = evt switch
                {
                    CreatePlanSuccessEvent => "Plan creation succeeded",
                    CreatePlanFailureEvent => "Plan creation failed",
                    UpdatePlanSuccessEvent => "Plan update succeeded",
                    UpdatePlanFailureEvent => "Plan update failed",
                    DeletePlanSuccessEvent => "Plan deletion succeeded",
                    DeletePlanFailureEvent => "Plan deletion failed",
                    _ => "Plan management operation completed"
                };
            }

            // Add more context for specific events
            if (evt is UpdatePlanSuccessEvent updateEvent && updateEvent.Changes?.Length > 0)
            {
                baseMessage += $": {string.Join(", ", updateEvent.Changes)}";
            }

            return baseMessage;
        }


        /// <summary>
        /// Maps plan management event types to audit event types
        /// </summary>
        private string MapEventTypeToAuditType(IPlanManagementEvent evt)
        {
            // A missing action gives "plan management" here, "PlanManagement" in the details and
            // "plan_management" in the log line. Anything matching on these values must use the
            // spelling of that field.
            if (evt == null) return "plan management";

            // Return the event action if available, otherwise use the general plan management type
            return evt.EventAction?.ToLowerInvariant() ?? "plan management";
        }

        /// <summary>
        /// Ensures a string value is not null by returning a default value if needed
        /// </summary>
        private static string EnsureNotNull(string value)
        {
            // Empty strings are treated like null, so "" also becomes "Unknown".
            return !string.IsNullOrEmpty(value) ? value : "Unknown";
        }

        /// <summary>
        /// Creates the base details dictionary with common event properties
        /// </summary>
        private static Dictionary<string, object> CreateBaseDetailsDict(IPlanManagementEvent evt) => new()
        {
            ["EventId"] = evt.Id,
            ["EventName"] = evt.Name,
            ["EventType"] = evt.EventType.ToString(),
            ["EventAction"] = evt.EventAction ?? "PlanManagement",
            ["Endpoint"] = evt.Endpoint ?? "API",
            ["RemoteIpAddress"] = evt.RemoteIpAddress ?? "Unknown",
            ["Timestamp"] = evt.TimeStamp.ToUniversalTime()
        };

        /// <summary>
        /// Adds common details to the details dictionary
        /// </summary>
        private static void AddCommonEventDetails(IPlanManagementEvent evt, Dictionary<string, object> details)
        {
            // Interactive is true only for the exact, case-sensitive endpoint "UI". The default
            // "API" and null both give false.
            details["ClientId"] = evt.ClientId ?? "Unknown";
            details["Interactive"] = evt.Endpoint == "UI";

            // The target keys are always present, as strings, with "Unknown" as the fallback.
            // Success events also get PlanId and PlanName below, and only when those are set.
            details["TargetPlanId"] = evt.PlanId?.ToString() ?? "Unknown";
            details["TargetPlanName"] = evt.PlanName ?? "Unknown";
        }

        /// <summary>
        /// Adds success event specific details
        /// </summary>
        private static void AddSuccessEventDetails(IPlanManagementEvent evt, Dictionary<string, object> details)
        {
            // PlanId is stored as an int here, while TargetPlanId above is a string.
            if (evt.PlanId.HasValue)
            {
                details["PlanId"] = evt.PlanId.Value;
            }
            if (!string.IsNullOrEmpty(evt.PlanName))
            {
                details["PlanName"] = evt.PlanName;
            }
        }

        /// <summary>
        /// Creates audit log data from the event
        /// </summary>
        private Dictionary<string, object> CreateAuditLogData(IPlanManagementEvent evt)
        {
            // Base keys go in first, then event-specific keys. The two sets do not overlap today.
            // The indexer replaces existing keys, so any shared key would take the later value.
            var details = CreateBaseDetailsDict(evt);
            AddEventSpecificDetails(evt, details);
            return details;
        }

        /// <summary>
        /// Adds event-specific details to the details dictionary
        /// </summary>
        private static void AddEventSpecificDetails(IPlanManagementEvent evt, Dictionary<string, object> details)
        {
            // Type patterns also match subclasses, so a class derived from one of these events
            // would take that event's branch.
            switch (evt)
            {
                case CreatePlanFailureEvent createFailureEvt:
                    AddCommonEventDetails(createFailureEvt, details);
                    // FailureReason is the whole formatted message, e.g. "Failed to update plan P:
                    // timeout", not just the error text.
                    details["FailureReason"] = createFailureEvt.Message;
                    details["OperationType"] = "Create";
                    details["OperationResult"] = "Failure";
                    break;

                case CreatePlanSuccessEvent createSuccessEvt:
                    AddCommonEventDetails(createSuccessEvt, details);
                    AddSuccessEventDetails(createSuccessEvt, details);
                    details["OperationType"] = "Create";
                    details["OperationResult"] = "Success";
                    break;


                case UpdatePlanFailureEvent updateFailureEvt:
                    AddCommonEventDetails(updateFailureEvt, details);
                    details["FailureReason"] = updateFailureEvt.Message;
                    details["OperationType"] = "Update";
                    details["OperationResult"] = "Failure";
                    break;

                case UpdatePlanSuccessEvent updateSuccessEvt:
                    AddCommonEventDetails(updateSuccessEvt, details);
                    AddSuccessEventDetails(updateSuccessEvt, details);
                    details["OperationType"] = "Update";
                    details["OperationResult"] = "Success";
                    if (updateSuccessEvt.Changes?.Length > 0)
                    {
                        details["Changes"] = updateSuccessEvt.Changes;
                    }
                    break;

                case DeletePlanFailureEvent deleteFailureEvt:
                    AddCommonEventDetails(deleteFailureEvt, details);
                    details["FailureReason"] = deleteFailureEvt.Message;
                    details["OperationType"] = "Delete";
                    details["OperationResult"] = "Failure";
                    break;

                case DeletePlanSuccessEvent deleteSuccessEvt:
                    AddCommonEventDetails(deleteSuccessEvt, details);
                    AddSuccessEventDetails(deleteSuccessEvt, details);
                    details["OperationType"] = "Delete";
                    details["OperationResult"] = "Success";
                    break;

                default:
                    AddCommonEventDetails(evt, details);
                    details["OperationType"] = "Unknown";
                    // Unrecognised events record their PlanEventType name here, e.g. "Success" or
                    // "Failure".
                    details["OperationResult"] = evt.EventType.ToString();
                    break;
            }
        }
    }
}
