/*
 * Builds an audit event for a failed password change on top of the IdentityServer Event base. The
 * category is "Authentication", the event type is Failure, the id is 1007, and the caller's error
 * text becomes the event message. The constructor copies the session user, the target user and the
 * request details onto properties, and picks the Endpoint from the interactive flag.
 */
using Duende.IdentityServer.Events;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    public class ChangePasswordFailureEvent : Event, IUserManagementEvent
    {
        public ChangePasswordFailureEvent(
            string sessionUsername,
            string targetUsername,
            string error,
            bool interactive = true,
            string clientId = null,
            string provider = "External",
            string providerUserId = null,
            string subjectId = null,
            string displayName = null,
            string remoteIpAddress = null,
            params string[] roles) : base("Authentication", "Password Change Failure", EventTypes.Failure, 1007, error)
        {
            // The session user is stored as Username and the affected account as TargetUsername,
            // so the two values can differ.
            Username = sessionUsername;
            TargetUsername = targetUsername;
            ClientId = clientId;
            Provider = provider;
            ProviderUserId = providerUserId;
            SubjectId = subjectId;
            DisplayName = displayName;
            // RemoteIpAddress is not declared here; it is a member inherited from the Event base.
            RemoteIpAddress = remoteIpAddress;
            // An explicit null passed for the params array becomes an empty array, so Roles starts
            // out non-null.
            Roles = roles ?? new string[] { };

            // Non-interactive failures are tagged "Token", while the success events in this
            // namespace use "API".
            if (interactive)
            {
                Endpoint = "UI";
            }
            else
            {
                Endpoint = "Token";
            }
        }

        public string Username { get; set; }
        public string TargetUsername { get; set; }
        public string ClientId { get; set; }
        public string Endpoint { get; set; }
        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public string SubjectId { get; set; }
        public string DisplayName { get; set; }
        public ICollection<string> Roles { get; set; }
        public string EventAction => "Password Change";
    }
}
