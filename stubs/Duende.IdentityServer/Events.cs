// Stand-in for Duende.IdentityServer (not served): the events that the authentication server
// raises and extends.
using System.Diagnostics;
using Duende.IdentityServer.Validation;

namespace Duende.IdentityServer.Events;

/// <summary>
/// Audit events with category, name, type, id and timestamp, subclassed for sign-in, sign-out,
/// client authentication, grant revocation, introspection and token issue.
/// </summary>
public enum EventTypes { Success = 1, Failure = 2, Information = 3, Error = 4 }

/// <summary>An event handed to the event sink.</summary>
public abstract class Event
{
    protected Event(string category, string name, EventTypes type, int id, string message = null)
    {
        Category = category;
        Name = name;
        EventType = type;
        Id = id;
        Message = message;
        // The library's event service fills in the time, process, activity and IP addresses when
        // an event is raised; here the constructor fills in the first three and the addresses stay
        // unset.
        TimeStamp = DateTime.UtcNow;
        ProcessId = Environment.ProcessId;
        ActivityId = Activity.Current?.Id;
    }

    public string Category { get; set; }
    public string Name { get; set; }
    public EventTypes EventType { get; set; }
    public int Id { get; set; }
    public string Message { get; set; }
    public string ActivityId { get; set; }
    public DateTime TimeStamp { get; set; }
    public int ProcessId { get; set; }
    public string LocalIpAddress { get; set; }
    public string RemoteIpAddress { get; set; }
}

public class UserLoginSuccessEvent : Event
{
    public UserLoginSuccessEvent(string provider, string providerUserId, string subjectId, string name, bool interactive = true, string clientId = null)
        : this(subjectId, name, interactive, clientId)
    {
        Provider = provider;
        ProviderUserId = providerUserId;
    }

    public UserLoginSuccessEvent(string username, string subjectId, string name, bool interactive = true, string clientId = null)
        : this(subjectId, name, interactive, clientId)
    {
        Username = username;
    }

    private UserLoginSuccessEvent(string subjectId, string name, bool interactive, string clientId)
        : base("Authentication", "User Login Success", EventTypes.Success, 1000)
    {
        SubjectId = subjectId;
        DisplayName = name;
        ClientId = clientId;
        Endpoint = interactive ? "UI" : "Token";
    }

    public string Username { get; set; }
    public string Provider { get; set; }
    public string ProviderUserId { get; set; }
    public string SubjectId { get; set; }
    public string DisplayName { get; set; }
    public string Endpoint { get; set; }
    public string ClientId { get; set; }
}

public class UserLoginFailureEvent : Event
{
    public UserLoginFailureEvent(string username, string error, bool interactive = true, string clientId = null)
        : base("Authentication", "User Login Failure", EventTypes.Failure, 1001, error)
    {
        Username = username;
        ClientId = clientId;
        Endpoint = interactive ? "UI" : "Token";
    }

    public string Username { get; set; }
    public string Endpoint { get; set; }
    public string ClientId { get; set; }
}

public class UserLogoutSuccessEvent : Event
{
    public UserLogoutSuccessEvent(string subjectId, string name)
        : base("Authentication", "User Logout Success", EventTypes.Success, 1002)
    {
        SubjectId = subjectId;
        DisplayName = name;
    }

    public string SubjectId { get; set; }
    public string DisplayName { get; set; }
}

public class ClientAuthenticationSuccessEvent(string clientId, string authenticationMethod)
    : Event("Authentication", "Client Authentication Success", EventTypes.Success, 1010)
{
    public string ClientId { get; set; } = clientId;
    public string AuthenticationMethod { get; set; } = authenticationMethod;
}

public class ClientAuthenticationFailureEvent(string clientId, string message)
    : Event("Authentication", "Client Authentication Failure", EventTypes.Failure, 1011, message)
{
    public string ClientId { get; set; } = clientId;
}

public class GrantsRevokedEvent(string subjectId, string clientId)
    : Event("Grants", "Grants revoked", EventTypes.Information, 4000)
{
    public string SubjectId { get; set; } = subjectId;
    public string ClientId { get; set; } = clientId;
}

public class TokenIntrospectionSuccessEvent(IntrospectionRequestValidationResult result)
    : Event("Token", "Token Introspection Success", EventTypes.Success, 2010)
{
    public string ApiName { get; set; } = result.Api?.Name;
    public bool IsActive { get; set; } = result.IsActive;
}

/// <summary>
/// The library builds this event from a token response and a validated request; this stub takes a
/// plain client id, grant type and subject.
/// </summary>
public class TokenIssuedSuccessEvent(string clientId, string grantType, string subjectId)
    : Event("Token", "Token Issued Success", EventTypes.Success, 2000)
{
    public string ClientId { get; set; } = clientId;
    public string GrantType { get; set; } = grantType;
    public string SubjectId { get; set; } = subjectId;
}
