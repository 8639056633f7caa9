/*
 * Records a successful user update as an IdentityServer Event that is also an
 * IUserManagementEvent. It carries the acting and target users, the client and provider details,
 * and two lists describing which profile fields and which roles changed. The constructor falls
 * back to a generated Message when none is given, and replaces null collections with empty ones so
 * readers can iterate without checks. The explicit interface region maps each shared member onto
 * the inherited Event property.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    public class UpdateUserSuccessEvent : Event, IUserManagementEvent
    {
        /// <summary>
        /// Of the four user-management events, this is the only one that accepts both an optional
        /// message and change lists. Because the final parameter is params, the change lists must
        /// be passed as collections and not as loose strings, or the strings would be taken as
        /// roles.
        /// </summary>
        public UpdateUserSuccessEvent(string sessionUsername, string targetUsername,
            string message = null, string provider = "System", bool interactive = true,
            string clientId = null, string providerUserId = null,
            string subjectId = null, string displayName = null, string remoteIpAddress = null,
            ICollection<String> profileChanges = null, ICollection<String> roleChanges = null, params string[] roles) :
            base("Authentication", "User Update Success", EventTypes.Success, 1010, message ?? $"User {targetUsername} updated successfully")
        {
            Username = sessionUsername;
            TargetUsername = targetUsername;
            ClientId = clientId;
            Provider = provider;
            ProviderUserId = providerUserId;
            SubjectId = subjectId;
            DisplayName = displayName;
            RemoteIpAddress = remoteIpAddress;
            // An explicit null for roles becomes an empty array.
            Roles = roles ?? new string[0];
            // Each missing change list becomes a new empty List, so the two properties are never
            // null after construction unless they are reassigned later.
            ProfileChanges = profileChanges ?? new List<string>();
            RoleChanges = roleChanges ?? new List<string>();

            // true gives "UI" and false gives "API", the same as in the other update and deletion
            // success events.
            if (interactive)
            {
                Endpoint = "UI";
            }
            else
            {
                Endpoint = "API";
            }
        }

        public string Username { get; set; }
        public String TargetUsername { get; set; }
        public string ClientId { get; set; }
        public String Endpoint { get; set; }
        public String EventAction => "User Modified";
        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public string SubjectId { get; set; }
        public string DisplayName { get; set; }
        public ICollection<String> Roles { get; set; }
        /// <summary>
        /// The contents of the strings are whatever the caller passed, and this class does not
        /// check their format.
        /// </summary>
        public ICollection<String> ProfileChanges { get; set; }
        public ICollection<String> RoleChanges { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        /// <summary>
        /// This forwards to base.Category, which the constructor's base call sets to
        /// "Authentication".
        /// </summary>
        string IUserManagementEvent.Category
        {
            get => base.Category;
            set => base.Category = value;
        }

        string IUserManagementEvent.Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        EventTypes IUserManagementEvent.EventType
        {
            get => base.EventType;
            set => base.EventType = value;
        }

        int IUserManagementEvent.Id
        {
            get => base.Id;
            set => base.Id = value;
        }

        string IUserManagementEvent.Message
        {
            get => base.Message;
            set => base.Message = value;
        }

        string IUserManagementEvent.ActivityId
        {
            get => base.ActivityId;
            set => base.ActivityId = value;
        }

        DateTime IUserManagementEvent.TimeStamp
        {
            get => base.TimeStamp;
            set => base.TimeStamp = value;
        }

        int IUserManagementEvent.ProcessId
        {
            get => base.ProcessId;
            set => base.ProcessId = value;
        }

        string IUserManagementEvent.LocalIpAddress
        {
            get => base.LocalIpAddress;
            set => base.LocalIpAddress = value;
        }

        string IUserManagementEvent.RemoteIpAddress
        {
            get => base.RemoteIpAddress;
            set => base.RemoteIpAddress = value;
        }
        #endregion
    }
}
