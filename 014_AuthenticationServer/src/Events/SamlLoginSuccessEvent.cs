using System.Collections.Generic;

namespace AuthenticationServer.Events
{
    /// <summary>
    /// Represents a successful SAML login event
    /// </summary>
    public class SamlLoginSuccessEvent : UserLoginSuccessEvent
    {
        /// <summary>
        /// The provider is always "SAML". userName becomes Username while name is passed to the
        /// base as the display name; the SAML values are extra fields on top of the login record.
        /// </summary>
        public SamlLoginSuccessEvent(
            string providerUserId,
            string subjectId,
            string userName,
            string name,
            bool interactive = true,
            string clientId = null,
            string remoteIpAddress = null,
            string idpEntityId = null,
            string nameIdFormat = null,
            string assertionId = null,
            string sessionIndex = null,
            Dictionary<string, string> samlAttributes = null,
            params string[] roles)
            : base("SAML", providerUserId, subjectId, userName, name, interactive, clientId, remoteIpAddress, roles)
        {
            IdpEntityId = idpEntityId;
            NameIdFormat = nameIdFormat;
            AssertionId = assertionId;
            SessionIndex = sessionIndex;
            // A missing attribute map becomes empty so readers can enumerate it without a null
            // check. A passed dictionary is stored by reference, so later changes by the caller
            // show in the event.
            SamlAttributes = samlAttributes ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The Identity Provider entity ID
        /// </summary>
        public string IdpEntityId { get; }

        /// <summary>
        /// The NameID format used in the SAML assertion
        /// </summary>
        public string NameIdFormat { get; }

        /// <summary>
        /// The SAML assertion ID
        /// </summary>
        public string AssertionId { get; }

        /// <summary>
        /// SAML session index if available
        /// </summary>
        public string SessionIndex { get; }

        /// <summary>
        /// Additional SAML attributes from the assertion
        /// </summary>
        public Dictionary<string, string> SamlAttributes { get; }
    }
}
