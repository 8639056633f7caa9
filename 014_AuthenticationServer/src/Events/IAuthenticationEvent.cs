using System.Collections.Generic;
using Duende.IdentityServer.Events;

namespace AuthenticationServer.Events
{
    /// <summary>
    /// Fields of one authentication event as passed to IAuthenticationEventLogger. TimeStamp is
    /// UTC, and EventAction is read-only and derived rather than set.
    /// </summary>
    public interface IAuthenticationEvent
    {
        string Username { get; set; }
        string Provider { get; set; }
        string ProviderUserId { get; set; }
        string SubjectId { get; set; }
        string DisplayName { get; set; }
        string Endpoint { get; set; }
        string ClientId { get; set; }
        string Category { get; set; }
        string Name { get; set; }
        EventTypes EventType { get; set; }
        /// <summary>
        /// Id is an integer event id, separate from SubjectId, which names the user.
        /// </summary>
        int Id { get; set; }
        string Message { get; set; }
        string ActivityId { get; set; }
        /// <summary>
        /// Timestamp in UTC
        /// </summary>
        DateTime TimeStamp { get; set; }
        int ProcessId { get; set; }
        string LocalIpAddress { get; set; }
        string RemoteIpAddress { get; set; }
        ICollection<string> Roles { get; set; }

        /// <summary>
        /// Action derived from message if present, otherwise falls back to event type
        /// Login, Logout, Authorized, Consent, etc.
        /// </summary>
        string EventAction { get; }
    }
}
