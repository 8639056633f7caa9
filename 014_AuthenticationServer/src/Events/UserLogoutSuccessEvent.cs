/*
 * Extends IdentityServer's logout success event so that it also satisfies IAuthenticationEvent.
 * The library base receives only the subject id and the display name. The username, provider,
 * provider user id, client id, endpoint and roles live on properties declared in this class, and
 * the remote address is written to the inherited Event property. The explicit region forwards only
 * the subject, the display name and the general Event members to the base. The other
 * IAuthenticationEvent members are met by the public properties declared here.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections.Generic;
using Identity.Configuration;

namespace AuthenticationServer.Events
{
    public class UserLogoutSuccessEvent : Duende.IdentityServer.Events.UserLogoutSuccessEvent, IAuthenticationEvent
    {
        /// <summary>
        /// Only subjectId and name go to the base constructor. The provider is required and comes
        /// first, while name and providerUserId are optional and come before interactive.
        /// </summary>
        public UserLogoutSuccessEvent(string provider, string subjectId, string username, string name=null, 
            string providerUserId=null, bool interactive = true, string clientId = null, string remoteIpAddress = null, params string[] roles) : 
            base(subjectId, name)
        {
            // Roles is kept as passed, so an explicit null is not replaced with an empty array.
            Roles = roles;
            Provider = provider;
            Username = username;
            ProviderUserId = providerUserId;
            ClientId = clientId;
            RemoteIpAddress = remoteIpAddress;

            // true gives "UI" and false gives "Token", the same labels as the delete failure event
            // and not "API".
            if (interactive)
            {
                Endpoint = "UI";
            }
            else
            {
                Endpoint = "Token";
            }
        }

        public ICollection<String> Roles { get; set; }
        public String EventAction => "Logout";
        /// <summary>
        /// These properties are declared here rather than inherited, and the interface reads them
        /// directly, so the constructor's assignments above are the only source for them.
        /// </summary>
        public String Username { get; set; }
        public String Provider { get; set; }
        public String ProviderUserId { get; set; }
        public String Endpoint { get; set; }
        public string ClientId { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        /// <summary>
        /// This forwards to the subject id that the base constructor stored from its first
        /// argument.
        /// </summary>
        string IAuthenticationEvent.SubjectId
        {
            get => base.SubjectId;
            set => base.SubjectId = value;
        }
        string IAuthenticationEvent.DisplayName
        {
            get => base.DisplayName;
            set => base.DisplayName = value;
        }
        string IAuthenticationEvent.Category
        {

            get => base.Category;
            set => base.Category = value;
        }

        string IAuthenticationEvent.Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        EventTypes IAuthenticationEvent.EventType
        {
            get => base.EventType;
            set => base.EventType = value;
        }

        int IAuthenticationEvent.Id
        {
            get => base.Id;
            set => base.Id = value;
        }

        string IAuthenticationEvent.Message
        {
            get => base.Message;
            set => base.Message = value;
        }

        string IAuthenticationEvent.ActivityId
        {
            get => base.ActivityId;
            set => base.ActivityId = value;
        }

        DateTime IAuthenticationEvent.TimeStamp
        {
            get => base.TimeStamp;
            set => base.TimeStamp = value;
        }

        int IAuthenticationEvent.ProcessId
        {
            get => base.ProcessId;
            set => base.ProcessId = value;
        }

        string IAuthenticationEvent.LocalIpAddress
        {
            get => base.LocalIpAddress;
            set => base.LocalIpAddress = value;
        }

        string IAuthenticationEvent.RemoteIpAddress
        {
            get => base.RemoteIpAddress;
            set => base.RemoteIpAddress = value;
        }
        #endregion
    }
}
