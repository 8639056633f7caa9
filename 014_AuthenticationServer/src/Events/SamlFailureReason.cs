namespace AuthenticationServer.Events
{
    /// <summary>
    /// Specific reasons for SAML authentication failures to support conditional access scenarios.
    /// Using identifiable failure reasons instead of string messages enables:
    /// - Security monitoring and alerting
    /// - Compliance reporting
    /// - Conditional access policies (e.g., Azure AD Teams Conditional Access)
    /// - Detailed audit trail for forensic analysis
    /// </summary>
    public enum SamlFailureReason
    {
        /// <summary>
        /// Unspecified failure - logs will include raw details
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Response signature validation failed
        /// </summary>
        InvalidSignature = 1,

        /// <summary>
        /// Assertion has expired (NotOnOrAfter in the past)
        /// </summary>
        ExpiredAssertion = 2,

        /// <summary>
        /// Audience restriction not matched
        /// </summary>
        InvalidAudience = 3,

        /// <summary>
        /// Response issuer is not trusted
        /// </summary>
        InvalidIssuer = 4,

        /// <summary>
        /// Required claims are missing from the assertion
        /// </summary>
        MissingRequiredClaim = 5,

        /// <summary>
        /// Conditional access denied by identity provider
        /// Azure AD equivalent: blockedUnderConditionalAccess
        /// Common causes:
        /// - User not assigned to Teams in Azure AD
        /// - Conditional Access policy blocked the sign-in
        /// - User attempted authentication from restricted location/device
        /// </summary>
        ConditionalAccessDenied = 6,

        /// <summary>
        /// Multi-factor authentication required but not completed
        /// Azure AD: AuthnContextClassRef indicates MFA required
        /// </summary>
        MfaRequired = 7,

        /// <summary>
        /// User not authorized for application
        /// Azure AD: User not in Teams (Groups claim doesn't include required group)
        /// </summary>
        UserNotAuthorized = 8,

        /// <summary>
        /// Subject (NameID) format not supported or invalid
        /// </summary>
        InvalidNameId = 9,

        /// <summary>
        /// Replay attack detected (InResponseTo replay or duplicate)
        /// </summary>
        ReplayDetected = 10,

        /// <summary>
        /// Misconfiguration in Service Provider or Identity Provider
        /// </summary>
        ConfigurationError = 11,

        /// <summary>
        /// Network communication failure with provider metadata endpoint
        /// </summary>
        NetworkError = 12
    }
}
