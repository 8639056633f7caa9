/*
 * Carries the per-server LDAP sign-in failures, keyed by server id, as one exception with a fixed
 * message.
 */
using System;
using System.Collections.Generic;

namespace Identity.Services;

public class LdapAuthenticationException : Exception
{
    public LdapAuthenticationException(IDictionary<string, Exception> ldapErrors) : 
        base("Failed to authenticate against configured ldap servers.")
    {
        ServerExceptions = ldapErrors;
    }

    public IDictionary<string, Exception> ServerExceptions { get; }
}
