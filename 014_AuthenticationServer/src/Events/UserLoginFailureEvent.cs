/*
 * Extends IdentityServer's own login failure event so that it also satisfies IAuthenticationEvent,
 * adding the provider, the provider key, the subject, the display name, the remote address and
 * roles. One constructor names the provider, while the other leaves the provider and the provider
 * key at their defaults. Both pass the username, error, interactive flag and client id to the
 * library base class. The explicit interface members expose the inherited Username, Endpoint,
 * ClientId and Event properties, so the interface and the library base read the same stored
 * values.
 */
using Duende.IdentityServer.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using Identity.Configuration;

namespace AuthenticationServer.Events
{
    public class UserLoginFailureEvent : Duende.IdentityServer.Events.UserLoginFailureEvent, IAuthenticationEvent
    {
        /// <summary>
        /// The initializer runs before either constructor body, so it only lasts when the second
        /// constructor is used; the first constructor overwrites it with whatever provider it
        /// receives, null included.
        /// </summary>
        public string Provider { get; set; } = AuthenticationMode.local.ToString();

        /// <summary>
        /// The SAML failure event calls this overload with "SAML" as the provider. The extra
        /// arguments are stored on this class's properties, because the base class receives only
        /// the username, the error, the interactive flag and the client id.
        /// </summary>
        public UserLoginFailureEvent(string provider, string username, string error, bool interactive = true,
            string subjectId = null, string name = null, string providerKey = null, 
            string clientId = null, string remoteIpAddress = null, params string[] roles) : 
            base(username, error, interactive, clientId)
        {
            Provider = provider;
            ProviderUserId = providerKey;
            SubjectId = subjectId;
            // There is no null fallback here, so an explicit null for roles leaves Roles null,
            // unlike in the user-management events.
            Roles = roles;
            DisplayName = name;
            RemoteIpAddress = remoteIpAddress;
        }

        /// <summary>
        /// ProviderUserId stays null, and Provider keeps the AuthenticationMode.local text from the
        /// initializer.
        /// </summary>
        public UserLoginFailureEvent(string username, string error, bool interactive = true, string subjectId = null, string name = null,
            string clientId = null, string remoteIpAddress = null, params string[] roles) :
            base(username, error, interactive,  clientId)
        {
            Roles = roles;
            SubjectId = subjectId;
            DisplayName = name;
            RemoteIpAddress = remoteIpAddress;
        }

        public ICollection<String> Roles { get; set; }
        public String EventAction => "Login";
        public String ProviderUserId { get; set; }
        public String SubjectId { get; set; }
        public String DisplayName { get; set; }

        #region Duplicates to work around issue with Event BaseClass.
        string IAuthenticationEvent.Username 
        { 
            get => base.Username; 
            set => base.Username = value; 
        }

        /// <summary>
        /// Nothing in this class assigns Endpoint; the value comes from the library base
        /// constructor, which receives the interactive flag.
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
