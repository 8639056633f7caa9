/*
 * Records a failed attempt to update a user account as an IdentityServer Event that can also be
 * handled as an IUserManagementEvent. Apart from its base name, id and EventAction label, it is
 * built the same way as the delete failure event. The error becomes the base Message, the user and
 * client details are copied onto its own properties, and Endpoint is chosen from the interactive
 * flag. Interface members forward to the inherited Event properties, so no value is stored twice.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    public class UpdateUserFailureEvent : Event, IUserManagementEvent
    {
        /// <summary>
        /// The error text is passed straight through as the base Message; provider defaults to
        /// "External", and interactive is the fourth parameter.
        /// </summary>
        public UpdateUserFailureEvent(string sessionUsername, string targetUsername, string error, bool interactive = true,
            string clientId = null, string provider = "External", string providerUserId = null,
            string subjectId = null, string displayName = null, string remoteIpAddress = null, params string[] roles) :
            base("Authentication", "User Update Failure", EventTypes.Failure, 1009, error)
        {
            Username = sessionUsername;
            TargetUsername = targetUsername;
            ClientId = clientId;
            Provider = provider;
            ProviderUserId = providerUserId;
            SubjectId = subjectId;
            DisplayName = displayName;
            RemoteIpAddress = remoteIpAddress;
            // Passing null explicitly for roles still leaves Roles as an empty array, not null.
            Roles = roles ?? new string[0];

            // Unlike the delete failure event, a non-interactive call here gives "API" rather than
            // "Token", for example when the update came through a non-UI call path.
            if (interactive)
            {
                Endpoint = "UI";
            }
            else
            {
                Endpoint = "API";
            }
        }

        public String Username { get; set; }
        public String TargetUsername { get; set; }
        public string ClientId { get; set; }
        public String Endpoint { get; set; }
        /// <summary>
        /// A fixed, read-only label shared with the update success event; the Failure outcome is
        /// held only in the base EventType.
        /// </summary>
        public String EventAction => "User Modified";
        public string Provider { get; set; }
        public string ProviderUserId { get; set; }
        public string SubjectId { get; set; }
        public string DisplayName { get; set; }
        public ICollection<String> Roles { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        /// <summary>
        /// The value begins as "Authentication" from the constructor's base call, and any write
        /// through the interface goes to the base property.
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
