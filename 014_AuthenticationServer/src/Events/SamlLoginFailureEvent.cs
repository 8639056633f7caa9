namespace AuthenticationServer.Events
{
    /// <summary>
    /// Represents a SAML login failure event
    /// </summary>
    public class SamlLoginFailureEvent : UserLoginFailureEvent
    {
        /// <summary>
        /// The provider is always "SAML", passed to the base constructor that takes one;
        /// providerKey becomes ProviderUserId. FailureReason is Unknown unless the caller supplies
        /// a reason.
        /// </summary>
        public SamlLoginFailureEvent(
            string username,
            string error,
            bool interactive = true,
            string subjectId = null,
            string name = null,
            string providerKey = null,
            string clientId = null,
            string remoteIpAddress = null,
            string idpEntityId = null,
            SamlFailureReason failureReason = SamlFailureReason.Unknown,
            string assertionId = null,
            params string[] roles)
            : base("SAML", username, error, interactive, subjectId, name, providerKey, clientId, remoteIpAddress, roles)
        {
            // The SAML fields are get-only, so they are fixed here at construction.
            IdpEntityId = idpEntityId;
            FailureReason = failureReason;
            AssertionId = assertionId;
        }

        /// <summary>
        /// The Identity Provider entity ID
        /// </summary>
        public string IdpEntityId { get; }

        /// <summary>
        /// The reason for the SAML login failure
        /// </summary>
        public SamlFailureReason FailureReason { get; }

        /// <summary>
        /// The SAML assertion ID if available
        /// </summary>
        public string AssertionId { get; }
    }
}
