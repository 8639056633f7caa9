/*
 * Extends IdentityServer's login success event so that it also satisfies IAuthenticationEvent,
 * adding a username, the remote address, roles and a Login action label. The full constructor
 * passes the provider, provider user id, subject, display name, interactive flag and client id to
 * the library base, and then sets the remaining values itself. The shorter constructor chains into
 * the full one as a local login. The explicit interface members forward every shared property to
 * the inherited members, so there is a single source for each value.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using Identity.Configuration;

namespace AuthenticationServer.Events
{
    public class UserLoginSuccessEvent : Duende.IdentityServer.Events.UserLoginSuccessEvent, IAuthenticationEvent
    {
        /// <summary>
        /// The username is not among the base arguments; it is assigned afterwards to the inherited
        /// Username. The username and the display name are separate parameters here, and they come
        /// in a different order from the shorter overload.
        /// </summary>
        public UserLoginSuccessEvent(string provider, string providerUserId, 
            string subjectId, string userName, string name, bool interactive = true, 
            string clientId = null, string remoteIpAddress = null, params string[] roles) :
            base(provider, providerUserId, subjectId, name, interactive, clientId)
        {
            // Roles is stored as given, so an explicit null stays null.
            Roles = roles;
            Username = userName;
            RemoteIpAddress = remoteIpAddress;
        }
        /// <summary>
        /// For example, ("u1", "s1", "User One") becomes a call to the full constructor with
        /// provider AuthenticationMode.local as text, a null providerUserId, subject "s1", username
        /// "u1" and name "User One".
        /// </summary>
        public UserLoginSuccessEvent(string username, string subjectId, string name, bool interactive = true,
            string clientId = null, string remoteIpAddress = null, params string[] roles) : 
            this(AuthenticationMode.local.ToString(), null, subjectId, username, name, interactive, 
                clientId, remoteIpAddress, roles) { }

        public String EventAction => "Login";
        public ICollection<String> Roles { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        /// <summary>
        /// This forwards to the inherited property that the full constructor sets from userName.
        /// </summary>
        string IAuthenticationEvent.Username
        {
            get => base.Username;
            set => base.Username = value;
        }
        /// <summary>
        /// The provider comes from the base constructor argument, which for the short overload is
        /// the local authentication mode name.
        /// </summary>
        string IAuthenticationEvent.Provider
        {
            get => base.Provider;
            set => base.Provider = value;
        }
        string IAuthenticationEvent.ProviderUserId
        {
            get => base.ProviderUserId;
            set => base.ProviderUserId = value;
        }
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
        /// <summary>
        /// Endpoint is never assigned in this class; it holds whatever the library base derived
        /// from the interactive flag.
        /// </summary>
        string IAuthenticationEvent.Endpoint
        {
            get => base.Endpoint;
            set => base.Endpoint = value;
        }

        string IAuthenticationEvent.ClientId
        {
            get => base.ClientId;
            set => base.ClientId = value;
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
