/*
 * Records a failed attempt to delete a user account as an IdentityServer Event that can also be
 * handled as an IUserManagementEvent. The constructor passes the category, the name, the Failure
 * type, an id and the error text to the base class. It then copies the acting user, the target
 * user and the client details onto its own properties, and chooses the Endpoint label from the
 * interactive flag. The explicit interface members at the bottom have no storage of their own.
 * They read and write the inherited base properties, so both views of the object see the same
 * values.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    public class DeleteUserFailureEvent : Event, IUserManagementEvent
    {
        /// <summary>
        /// The error text becomes the base Message unchanged. Here interactive comes right after
        /// error, but in the success event provider comes before interactive, so positional
        /// arguments cannot be copied from one call to the other.
        /// </summary>
        public DeleteUserFailureEvent(string sessionUsername, string targetUsername, string error, bool interactive = true,
            string clientId = null, string provider = "External", string providerUserId = null,
            string subjectId = null, string displayName = null, string remoteIpAddress = null, params string[] roles) :
            base("Authentication", "User Deletion Failure", EventTypes.Failure, 1005, error)
        {
            Username = sessionUsername;
            TargetUsername = targetUsername;
            ClientId = clientId;
            Provider = provider;
            ProviderUserId = providerUserId;
            SubjectId = subjectId;
            DisplayName = displayName;
            RemoteIpAddress = remoteIpAddress;
            // params gives an empty array when no roles are passed, but an explicit null arrives
            // as null; this fallback keeps Roles non-null in both cases.
            Roles = roles ?? new string[0];

            // The default true gives Endpoint "UI", and false gives "Token".
            if (interactive)
            {
                Endpoint = "UI";
            }
            else
            {
                Endpoint = "Token";
            }
        }

        public String Username { get; set; }
        public String TargetUsername { get; set; }
        public string ClientId { get; set; }
        public String Endpoint { get; set; }
        /// <summary>
        /// A read-only fixed label that is the same as in the success event, so only the base
        /// EventType set to Failure tells the two apart.
        /// </summary>
        public String EventAction => "User Deleted";
        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public string SubjectId { get; set; }
        public string DisplayName { get; set; }
        public ICollection<String> Roles { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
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

        /// <summary>
        /// The constructor's RemoteIpAddress assignment resolves to the inherited property, which
        /// is the same value this member returns.
        /// </summary>
        string IUserManagementEvent.RemoteIpAddress
        {
            get => base.RemoteIpAddress;
            set => base.RemoteIpAddress = value;
        }
        #endregion
    }
}
