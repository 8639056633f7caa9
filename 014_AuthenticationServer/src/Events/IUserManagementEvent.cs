using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    /// <summary>
    /// Same members as IAuthenticationEvent but a separate type, taken by
    /// IUserManagementEventLogger; change both together to keep the two event shapes aligned.
    /// </summary>
    public interface IUserManagementEvent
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
        /// <summary>
        /// Uses IdentityServer's EventTypes values.
        /// </summary>
        EventTypes EventType { get; set; }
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
