/*
 * Records a successful user deletion as an IdentityServer Event that is also exposed as an
 * IUserManagementEvent. The constructor builds the base Message from the target username, fills
 * the user, client and provider details, and maps the interactive flag to an Endpoint label. Every
 * interface member in the region below forwards to the matching inherited Event property, so
 * values set through either the class or the interface stay in one place.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    public class DeleteUserSuccessEvent : Event, IUserManagementEvent
    {
        /// <summary>
        /// Unlike the failure events, no message can be passed in; for example, targetUsername "u1"
        /// gives the Message "User u1 deleted successfully". Provider defaults to "System" rather
        /// than "External", and provider comes before interactive in the parameter order.
        /// </summary>
        public DeleteUserSuccessEvent(string sessionUsername, string targetUsername, string provider = "System",
            bool interactive = true, string clientId = null, string providerUserId = null,
            string subjectId = null, string displayName = null, string remoteIpAddress = null, params string[] roles) :
            base("Authentication", "User Deletion Success", EventTypes.Success, 1006, $"User {targetUsername} deleted successfully")
        {
            Username = sessionUsername;
            TargetUsername = targetUsername;
            ClientId = clientId;
            Provider = provider;
            ProviderUserId = providerUserId;
            SubjectId = subjectId;
            DisplayName = displayName;
            RemoteIpAddress = remoteIpAddress;
            // An explicit null for the params array is replaced with an empty array, so Roles can
            // be enumerated without a null check.
            Roles = roles ?? new string[0];

            // A non-interactive deletion is labelled "API", whereas the delete failure event uses
            // "Token" for the same flag.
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
        public String ClientId { get; set; }
        public String Endpoint { get; set; }
        public String EventAction => "User Deleted";
        public String Provider { get; set; }
        public String ProviderUserId { get; set; }
        public String SubjectId { get; set; }
        public String DisplayName { get; set; }
        public ICollection<String> Roles { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        /// <summary>
        /// The base constructor supplies the starting value "Authentication"; writing through the
        /// interface replaces that same base value.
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
