/*
 * Writes each authentication event twice: once as a single formatted log line, and once as a
 * structured audit record when an audit service is registered. LogEventAsync builds the log line,
 * then passes the same event to MapToAuditEvent. That method fills a details dictionary and calls
 * small helpers to get the success flag, component name, audit type and message. Usernames, roles
 * and SAML attributes are masked with asterisks unless the current EventsOptions has
 * ShowSensitiveData set. A failure in the audit service is logged and never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AuthenticationServer.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using MideNo.Extensions.Logging.Models;
using AuthenticationServer.Events;
using AuthenticationServer.Extensions;

namespace AuthenticationServer.Services.Events
{
    public class AuthenticationEventLogger : IAuthenticationEventLogger
    {
        /// <summary>
        /// Stands in for null or empty values in the audit record, so no audit field is left blank.
        /// </summary>
        private const string Unknown = "Unknown";
        /// <summary>
        /// An options snapshot: Value is read at the start of each call, not cached in the
        /// constructor.
        /// </summary>
        private readonly IOptionsSnapshot<EventsOptions> _eventOptionsAccessor;
        private readonly ILogger _logger;
        /// <summary>
        /// Optional. When it is null, every logged event also writes a warning.
        /// </summary>
        private readonly IAuditService? _auditService;

        public AuthenticationEventLogger(IOptionsSnapshot<EventsOptions> eventOptions, ILoggerFactory loggerFactory, IAuditService? auditService = null)
        {
            _eventOptionsAccessor = eventOptions ?? throw new ArgumentNullException(nameof(eventOptions));
            _logger = loggerFactory.GetAuthenticationEventLogger();
            _auditService = auditService;
        }

        public async Task LogEventAsync(IAuthenticationEvent evt)
        {
            if (evt == null)
                throw new ArgumentNullException(nameof(evt));

            var options = _eventOptionsAccessor.Value;

            // Stays empty when Roles is null, so the {roles} placeholder adds nothing to the line.
            string roles = string.Empty;
            if (evt.Roles != null)
            {
                var authEvent = (IAuthenticationEvent)evt;
                // Masks each role on its own. For roles admin and user with redaction on, the
                // segment is "role(s)=[********, ********] : ", which keeps the role count
                // visible.
                string RedactIfNecessary(string x) => options.ShowSensitiveData ? x : "********";
                roles = $"role(s)=[{string.Join(", ", authEvent.Roles.Select(RedactIfNecessary))}] : ";
            }
            // The EventId pairs the numeric Id with the Name. The timestamp is converted to UTC
            // and printed as year-month-day, 'T', hours:minutes:seconds.milliseconds and a literal
            // 'Z'. The application name is a fixed literal. Provider and EventAction are
            // lower-cased, so both must be non-null here.
            _logger.LogInformation(new EventId(evt.Id, evt.Name),
                "timestamp={time} : application={appName} : username={user} : {provider} {action}={eventType} : id={eventId} : {roles}endpoint={endpoint} : remoteIP={remoteIp}",
                evt.TimeStamp.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"),
                "Vityl Console",
                options.ShowSensitiveData ? evt.Username : "********",
                evt.Provider.ToLowerInvariant(),
                evt.EventAction.ToLowerInvariant(),
                evt.EventType,
                evt.Id,
                roles,
                evt.Endpoint,
                evt.RemoteIpAddress);

            // Log to audit service if available
            if (_auditService != null)
            {
                // Errors from mapping or from the audit service are caught here. The console log
                // line above has already been written, so only the audit copy is lost.
                try
                {
                    var auditEvent = MapToAuditEvent(evt);
                    await _auditService.LogEventAsync(auditEvent);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to log authentication event to audit service for user {Username}", 
                        options.ShowSensitiveData ? evt.Username : "********");
                }
            }
            else
            {
                _logger.LogWarning("Audit service is NULL - authentication events will not be logged to audit files");
            }
        }

        /// <summary>
        /// Maps an IAuthenticationEvent to an AuditEvent for the audit service
        /// </summary>
        private AuditEvent MapToAuditEvent(IAuthenticationEvent evt)
        {
            // Reads the snapshot again for the redaction setting used in the details.
            var options = _eventOptionsAccessor.Value;
            var success = DetermineEventSuccess(evt);
            
            // EventType is stored as its string form and Timestamp as a UTC DateTime. Provider and
            // Action keep their original casing, unlike the log line.
            var details = new Dictionary<string, object>
            {
                ["EventId"] = evt.Id,
                ["EventName"] = evt.Name,
                ["EventType"] = evt.EventType.ToString(),
                ["Provider"] = evt.Provider,
                ["Action"] = evt.EventAction,
                ["Endpoint"] = evt.Endpoint,
                ["RemoteIpAddress"] = evt.RemoteIpAddress,
                ["Timestamp"] = evt.TimeStamp.ToUniversalTime()
            };

            // Add roles if present (consolidated for all event types)
            if (evt != null && evt.Roles != null)
            {
                var userEvent = (IAuthenticationEvent)evt;
                // The Roles key is added only when at least one role exists. Redaction swaps every
                // role for asterisks but keeps the list length.
                if (userEvent.Roles.Any())
                {
                    details["Roles"] = options.ShowSensitiveData 
                        ? userEvent.Roles 
                        : userEvent.Roles.Select(_ => "********").ToList();
                }
            }

            // Add provider-specific metadata
            if (evt is SamlLoginSuccessEvent samlSuccess)
            {
                // Each SAML field that is null becomes "Unknown" rather than being left out.
                details["IdpEntityId"] = samlSuccess.IdpEntityId ?? Unknown;
                details["NameIdFormat"] = samlSuccess.NameIdFormat ?? Unknown;
                details["AssertionId"] = samlSuccess.AssertionId ?? Unknown;
                details["SessionIndex"] = samlSuccess.SessionIndex ?? Unknown;
                
                // Add SAML attributes if available
                if (samlSuccess.SamlAttributes != null && samlSuccess.SamlAttributes.Any())
                {
                    // The attribute count is always recorded. The attribute values themselves
                    // appear only when sensitive data may be shown.
                    details["SamlAttributeCount"] = samlSuccess.SamlAttributes.Count;
                    if (options.ShowSensitiveData)
                    {
                        details["SamlAttributes"] = samlSuccess.SamlAttributes;
                    }
                }
            }
            else if (evt is SamlLoginFailureEvent samlFailure)
            {
                details["IdpEntityId"] = samlFailure.IdpEntityId ?? Unknown;
                details["FailureReason"] = samlFailure.FailureReason.ToString();
                details["AssertionId"] = samlFailure.AssertionId ?? Unknown;
            }

          

            // The audit type is computed twice, once for EventType and once inside the success
            // message. For a login event the message is "login succeeded". Failures take their
            // text from GetErrorMessage.
            var auditEvent = new AuditEvent
            {
                EventType = EnsureNotNull(MapEventTypeToAuditType(evt)),
                ComponentName = DetermineComponentName(evt),
                UserId = EnsureNotNull(evt.Username),
                Success = success,
                Message = success ? EnsureNotNull($"{MapEventTypeToAuditType(evt)} succeeded") 
                    : EnsureNotNull(GetErrorMessage(evt)),
                Timestamp = evt.TimeStamp.ToUniversalTime(),
                Details = details,
                ClientIP = EnsureNotNull(evt.RemoteIpAddress)
            };

            return auditEvent;
        }

        /// <summary>
        /// Only a UserLoginFailureEvent counts as a failure. Any event that is not that type is
        /// recorded as successful.
        /// </summary>
        private bool DetermineEventSuccess(IAuthenticationEvent evt)
        {
            // Simple logic - failure events are unsuccessful, everything else is successful
            return evt is not UserLoginFailureEvent;
        }

        /// <summary>
        /// Uses the failure event's own Message when it is non-empty. Otherwise, for a login
        /// action, the message is "login failed".
        /// </summary>
        private string GetErrorMessage(IAuthenticationEvent evt)
        {
            if (evt is UserLoginFailureEvent f)
            {
                if (!string.IsNullOrEmpty(f.Message))
                    return f.Message;

                return $"{MapEventTypeToAuditType(evt)} failed";
            }

            return $"{MapEventTypeToAuditType(evt)} failed";
        }

        private string DetermineComponentName(IAuthenticationEvent evt)
        {
            // A missing provider gives the generic "Authentication" component name.
            if (evt?.Provider == null) return "Authentication";
            var provider = evt.Provider.ToLowerInvariant();
            // Matches "saml" anywhere in the lower-cased provider, so a provider such as "Saml2"
            // is treated as SAML. For other providers, "ldap", "ad" and similar names map to LDAP,
            // and every remaining value, including unlisted ones, maps to Local Authentication.
            if (provider.Contains("saml") || provider.Contains(":saml:")) return "SAML Authentication";
            return provider switch
            {
                "ldap" or "activedirectory" or "ad" or "directory" or "domain" => "LDAP Authentication",
                "db" or "local" or "database" => "Local Authentication",
                _ => "Local Authentication"
            };
        }

        private string MapEventTypeToAuditType(IAuthenticationEvent evt)
        {
            if (evt == null) return "authentication";
            
            // Only "login" and "logout", compared without case, pass through in lower case. Any
            // other action, or a null action, becomes "authentication".
            var action = evt.EventAction?.ToLowerInvariant();
            return action switch
            {
                "login" or "logout" => action,
                _ => "authentication"
            };
        }

        /// <summary>
        /// Treats null and empty as missing. A whitespace-only string is kept as it is.
        /// </summary>
        private static string EnsureNotNull(string value) => string.IsNullOrEmpty(value) ? Unknown : value;
        
    }
}
