using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AuthenticationServer.Events;
using AuthenticationServer.Extensions;
using Microsoft.Extensions.Options;
using AuthenticationServer.Configuration;
using MideNo.Extensions.Logging.Models;

namespace AuthenticationServer.Services.Events;

/// <summary>
/// Custom logger for user management events
/// </summary>
public class UserManagementEventLogger : IUserManagementEventLogger
{
    private readonly IOptionsSnapshot<EventsOptions> _eventOptionsAccessor;
    private readonly ILogger _logger;
    /// <summary>
    /// The audit service is optional. When it is absent, events reach only the application log.
    /// </summary>
    private readonly IAuditService? _auditService;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserManagementEventLogger"/> class.
    /// </summary>
    /// <param name="eventOptions">The event options.</param>
    /// <param name="loggerFactory">The logger factory.</param>
    /// <param name="auditService">The audit service for persistent storage.</param>
    public UserManagementEventLogger(
        IOptionsSnapshot<EventsOptions> eventOptions,
        ILoggerFactory loggerFactory,
        IAuditService? auditService = null)
    {
        _eventOptionsAccessor = eventOptions ?? throw new ArgumentNullException(nameof(eventOptions));
        _logger = loggerFactory.GetUserManagementEventLogger();
        _auditService = auditService;
    }

    /// <summary>
    /// Logs an event.
    /// </summary>
    /// <param name="evt">The event</param>
    public async Task LogEventAsync(IUserManagementEvent evt)
    {
        // This check runs before anything reads evt, so a null event throws instead of writing a
        // partial log line.
        if (evt == null)
        {
            throw new ArgumentNullException(nameof(evt));
        }

        // Get roles if available
        var roles = string.Empty;
        if (evt != null && evt.Roles != null)
        {
            // The trailing " : " lets this segment sit directly before "endpoint=" in the
            // template. For example, roles ["Admin", "User"] give "role(s)=[Admin, User] : ". An
            // empty but non-null list still prints "role(s)=[] : ", while null roles drop the
            // segment entirely.
            roles = $"role(s)=[{string.Join(", ", evt.Roles)}] : ";
        }

        // Try to get target username if available
        var targetUser = GetTargetUsername(evt);
        // The separator is part of the value, so when there is no target the whole " :
        // targetUser=" segment disappears instead of leaving an empty field.
        var targetUserInfo = string.IsNullOrEmpty(targetUser) ? string.Empty : $" : targetUser={targetUser}";

        // Log to standard logger
        _logger.LogInformation(new EventId(evt.Id, evt.Name),
            "timestamp={time} : application={appName} : sessionUser={user}{targetUser} : {provider} {action}={eventType} : id={eventId} : {roles}endpoint={endpoint} : remoteIP={remoteIp} : details={details}",
            evt.TimeStamp.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"),
            "Vityl Console",
            evt.Username,
            targetUserInfo,
            evt.Provider?.ToLowerInvariant() ?? "system",
            evt.EventAction?.ToLowerInvariant() ?? "user_management",
            evt.EventType,
            evt.Id,
            roles,
            evt.Endpoint ?? "API",
            evt.RemoteIpAddress ?? "Unknown",
            evt.Message ?? string.Empty);

        // Log to persistent audit service if available
        if (_auditService != null)
        {
            // The application log entry is already written at this point. Any audit failure is
            // caught and logged here so a storage problem never reaches the caller.
            try
            {
                var auditEvent = MapToAuditEvent(evt);
                await _auditService.LogEventAsync(auditEvent);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to log user management event to audit service for user {Username}", evt.Username);
            }
        }
    }

    /// <summary>
    /// Maps user management event to audit event with structured details
    /// </summary>
    /// <param name="evt">The user management event</param>
    /// <returns>Structured audit event</returns>
    private AuditEvent MapToAuditEvent(IUserManagementEvent evt)
    {
        // The base keys are written first and the event-specific keys after them, so any shared
        // key would end up with the event-specific value.
        var details = CreateBaseDetailsDict(evt);
        AddEventSpecificDetails(evt, details);

        // Fields stored as required text go through EnsureNotNull, and ClientIP stays nullable.
        // SessionId carries the event id as text, not a session identifier.
        return new AuditEvent
        {
            EventType = EnsureNotNull(MapEventTypeToAuditType(evt)),
            ComponentName = "User Management",
            UserId = EnsureNotNull(evt.Username),
            Success = DetermineEventSuccess(evt),
            Message = EnsureNotNull(GetErrorMessage(evt)),
            Timestamp = evt.TimeStamp.ToUniversalTime(),
            Details = details,
            ClientIP = evt.RemoteIpAddress,
            SessionId = evt.Id.ToString()
        };
    }

    /// <summary>
    /// Create base details dictionary with common event information
    /// </summary>
    private static Dictionary<string, object> CreateBaseDetailsDict(IUserManagementEvent evt)
    {
        // Defaults here differ from the log line: provider and action keep their original casing,
        // and a missing value becomes "System" or "UserManagement" rather than "system" or
        // "user_management".
        var details = new Dictionary<string, object>
        {
            ["EventId"] = evt.Id,
            ["EventName"] = evt.Name,
            ["EventType"] = evt.EventType.ToString(),
            ["Provider"] = evt.Provider ?? "System",
            ["Action"] = evt.EventAction ?? "UserManagement",
            ["Endpoint"] = evt.Endpoint ?? "API",
            ["RemoteIpAddress"] = evt.RemoteIpAddress ?? "Unknown",
            ["Timestamp"] = evt.TimeStamp.ToUniversalTime()
        };

        // The Roles key is added only for a non-empty list. An empty list leaves no key here, even
        // though the log line prints "role(s)=[]".
        if (evt.Roles?.Any() == true)
        {
            details["Roles"] = evt.Roles;
        }

        return details;
    }

    /// <summary>
    /// Add event-specific details based on event type
    /// </summary>
    private static void AddEventSpecificDetails(IUserManagementEvent evt, Dictionary<string, object> details)
    {
        // Each known event class gets its own case. An event matching none of them keeps only the
        // base keys. Failure cases store Message as FailureReason, which can be null.
        switch (evt)
        {
            case CreateUserFailureEvent createFailureEvent:
                AddCommonEventDetails(createFailureEvent, details);
                details["FailureReason"] = createFailureEvent.Message;
                break;

            case CreateUserSuccessEvent createSuccessEvent:
                AddCommonEventDetails(createSuccessEvent, details);
                AddSuccessEventDetails(createSuccessEvent, details);
                break;

            case DeleteUserFailureEvent deleteFailureEvent:
                AddCommonEventDetails(deleteFailureEvent, details);
                details["FailureReason"] = deleteFailureEvent.Message;
                break;

            case DeleteUserSuccessEvent deleteSuccessEvent:
                AddCommonEventDetails(deleteSuccessEvent, details);
                AddSuccessEventDetails(deleteSuccessEvent, details);
                break;

            case ChangePasswordFailureEvent passwordFailureEvent:
                AddCommonEventDetails(passwordFailureEvent, details);
                details["FailureReason"] = passwordFailureEvent.Message;
                break;

            case ChangePasswordSuccessEvent passwordSuccessEvent:
                AddCommonEventDetails(passwordSuccessEvent, details);
                AddSuccessEventDetails(passwordSuccessEvent, details);
                break;

            case UpdateUserFailureEvent updateFailureEvent:
                AddCommonEventDetails(updateFailureEvent, details);
                details["FailureReason"] = updateFailureEvent.Message;
                break;

            case UpdateUserSuccessEvent updateSuccessEvent:
                AddCommonEventDetails(updateSuccessEvent, details);
                AddSuccessEventDetails(updateSuccessEvent, details);
                if (updateSuccessEvent.ProfileChanges?.Any() == true)
                {
                    // ToArray stores a materialised array, so the details do not hold a lazily
                    // evaluated sequence.
                    details["ProfileChanges"] = updateSuccessEvent.ProfileChanges.ToArray();
                }
                if (updateSuccessEvent.RoleChanges?.Any() == true)
                {
                    details["RoleChanges"] = updateSuccessEvent.RoleChanges.ToArray();
                }
                break;
        }
    }

    /// <summary>
    /// Add details common to all user management events
    /// </summary>
    private static void AddCommonEventDetails(IUserManagementEvent evt, Dictionary<string, object> details)
    {
        details["ClientId"] = evt.ClientId;
        // Interactive is true only when Endpoint is exactly "UI", compared case-sensitively. A
        // null endpoint counts as non-interactive.
        details["Interactive"] = evt.Endpoint == "UI";
        // Add target username as a direct key-value pair
        details["TargetUsername"] = GetTargetUsername(evt);
    }

    /// <summary>
    /// Add details specific to success events
    /// </summary>
    private static void AddSuccessEventDetails(IUserManagementEvent evt, Dictionary<string, object> details)
    {
        details["SubjectId"] = GetSubjectId(evt);
        details["DisplayName"] = GetDisplayName(evt);
    }

    /// <summary>
    /// Gets the target username for the event
    /// </summary>
    private static string? GetTargetUsername(IUserManagementEvent evt) => evt switch
    {
        CreateUserSuccessEvent e => e.TargetUsername,
        CreateUserFailureEvent e => e.TargetUsername,
        DeleteUserSuccessEvent e => e.TargetUsername,
        DeleteUserFailureEvent e => e.TargetUsername,
        ChangePasswordSuccessEvent e => e.TargetUsername,
        ChangePasswordFailureEvent e => e.TargetUsername,
        UpdateUserSuccessEvent e => e.TargetUsername,
        UpdateUserFailureEvent e => e.TargetUsername,
        _ => null
    };

    /// <summary>
    /// Gets the subject ID for the event
    /// </summary>
    private static string? GetSubjectId(IUserManagementEvent evt) => evt switch
    {
        CreateUserSuccessEvent e => e.SubjectId,
        DeleteUserSuccessEvent e => e.SubjectId,
        ChangePasswordSuccessEvent e => e.SubjectId,
        UpdateUserSuccessEvent e => e.SubjectId,
        _ => null
    };

    /// <summary>
    /// Gets the display name for the event
    /// </summary>
    private static string? GetDisplayName(IUserManagementEvent evt) => evt switch
    {
        CreateUserSuccessEvent e => e.DisplayName,
        DeleteUserSuccessEvent e => e.DisplayName,
        ChangePasswordSuccessEvent e => e.DisplayName,
        UpdateUserSuccessEvent e => e.DisplayName,
        _ => null
    };

    /// <summary>
    /// Determines if the event represents a successful operation
    /// </summary>
    /// <param name="evt">The user management event</param>
    /// <returns>True if successful, false if failure</returns>
    private bool DetermineEventSuccess(IUserManagementEvent evt)
    {
        // Only these four classes count as failures. Every other event type, including
        // unrecognised ones, is recorded as a success.
        return evt switch
        {
            CreateUserFailureEvent => false,
            DeleteUserFailureEvent => false,
            ChangePasswordFailureEvent => false,
            UpdateUserFailureEvent => false,
            _ => true // All other events represent success
        };
    }

    /// <summary>
    /// Gets appropriate error message for the event
    /// </summary>
    /// <param name="evt">The user management event</param>
    /// <returns>Error message describing the event</returns>
    private string GetErrorMessage(IUserManagementEvent evt)
    {
        string? eventMessage = null;
        
        // A non-empty Message from the IdentityServer base Event takes priority. The fixed texts
        // below apply only when there is no such message.
        if (evt is Duende.IdentityServer.Events.Event idEvent && !string.IsNullOrEmpty(idEvent.Message))
        {
            eventMessage = idEvent.Message;
        }
        else
        {
            eventMessage = evt switch
            {
                CreateUserFailureEvent => "User creation failed",
                CreateUserSuccessEvent => "User creation succeeded",
                DeleteUserFailureEvent => "User deletion failed",
                DeleteUserSuccessEvent => "User deletion succeeded",
                ChangePasswordFailureEvent => "Password change failed",
                ChangePasswordSuccessEvent => "Password change succeeded",
                UpdateUserFailureEvent => "User update failed",
                UpdateUserSuccessEvent => "User update succeeded",
                _ => MapEventTypeToAuditType(evt) + " failed"
            };
        }

        // Changes are appended whichever source the message came from, profile changes before role
        // changes. For example, "User update succeeded" with profile ["Email"] and roles ["Admin
        // added"] becomes "User update succeeded: Email, Admin added".
        if (evt is UpdateUserSuccessEvent updateEvt)
        {
            List<string> changes = new();
            if (updateEvt.ProfileChanges?.Any() == true)
            {
                changes.AddRange(updateEvt.ProfileChanges);
            }
            if (updateEvt.RoleChanges?.Any() == true)
            {
                changes.AddRange(updateEvt.RoleChanges);
            }
            
            if (changes.Any())
            {
                return $"{eventMessage}: {string.Join(", ", changes)}";
            }
        }

        return eventMessage;
    }

    /// <summary>
    /// Maps event type to audit event type string
    /// </summary>
    /// <param name="evt">The user management event</param>
    /// <returns>Event type string for audit logging</returns>
    private string MapEventTypeToAuditType(IUserManagementEvent evt)
    {
        // A null event gets the same default as an event with no action.
        if (evt == null) return "user management";
        return evt.EventAction?.ToLowerInvariant() ?? "user management";
    }

    /// <summary>
    /// Ensures a string value is never null (required for database storage)
    /// </summary>
    /// <param name="value">String value that might be null</param>
    /// <returns>Non-null string value</returns>
    private static string EnsureNotNull(string? value)
    {
        // Empty strings are replaced as well as null, so an empty username is stored as "Unknown".
        return string.IsNullOrEmpty(value) ? "Unknown" : value;
    }
}
