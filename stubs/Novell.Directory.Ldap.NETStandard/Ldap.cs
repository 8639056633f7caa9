// Stand-in for the Novell.Directory.Ldap.NETStandard package (not served): the members that the
// project calls, handing on to System.DirectoryServices.Protocols (OpenLDAP's client library here).
using System.Collections;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Net.Security;
using Protocols = System.DirectoryServices.Protocols;

namespace Novell.Directory.Ldap;

/// <summary>An LDAP connection: connect, TLS, bind and search.</summary>
public interface ILdapConnection : IDisposable
{
    bool Bound { get; }

    void Connect(string host, int port);

    void StartTls();

    void StopTls();

    void Bind(string dn, string passwd);

    ILdapSearchResults Search(string @base, int scope, string filter, string[] attrs, bool typesOnly);
}

/// <summary>An LDAP v3 connection over System.DirectoryServices.Protocols.</summary>
public class LdapConnection : ILdapConnection
{
    public const int ScopeSub = 2;

    private Protocols.LdapConnection _connection;

    public bool SecureSocketLayer { get; set; }

    /// <summary>
    /// Kept for the caller; OpenLDAP's client library checks the server certificate itself and
    /// refuses one with policy errors, as the project's delegate asks.
    /// </summary>
    public event RemoteCertificateValidationCallback UserDefinedServerCertValidationDelegate;

    public LdapConstraints Constraints { get; set; } = new();

    /// <summary>Milliseconds; zero keeps the client library's default.</summary>
    public int ConnectionTimeout { get; set; }

    public bool Bound { get; private set; }

    public void Connect(string host, int port)
    {
        _connection?.Dispose();
        _connection = new Protocols.LdapConnection(new LdapDirectoryIdentifier(host, port)) { AuthType = AuthType.Basic };
        _connection.SessionOptions.ProtocolVersion = 3;
        _connection.SessionOptions.SecureSocketLayer = SecureSocketLayer;
        _connection.SessionOptions.ReferralChasing = Constraints.ReferralFollowing ? ReferralChasingOptions.All : ReferralChasingOptions.None;
        if (ConnectionTimeout > 0)
        {
            _connection.Timeout = TimeSpan.FromMilliseconds(ConnectionTimeout);
        }
    }

    public void StartTls() => Connection.SessionOptions.StartTransportLayerSecurity(null);

    public void StopTls() => Connection.SessionOptions.StopTransportLayerSecurity();

    /// <summary>A refused bind throws and leaves the connection unbound.</summary>
    public void Bind(string dn, string passwd)
    {
        Bound = false;
        Connection.Bind(new NetworkCredential(dn, passwd));
        Bound = true;
    }

    public ILdapSearchResults Search(string @base, int scope, string filter, string[] attrs, bool typesOnly)
    {
        var request = new SearchRequest(@base, filter, (SearchScope)scope, attrs) { TypesOnly = typesOnly };
        var response = (SearchResponse)Connection.SendRequest(request);
        return new LdapSearchResults(response.Entries.Cast<SearchResultEntry>().Select(x => new LdapEntry(x)));
    }

    public void Dispose() => _connection?.Dispose();

    private Protocols.LdapConnection Connection => _connection ?? throw new InvalidOperationException("Not connected.");
}

/// <summary>Options for a connection's operations.</summary>
public class LdapConstraints
{
    public bool ReferralFollowing { get; set; }

    /// <summary>Kept for the caller; the client library chases a referral with the connection's own bind.</summary>
    public ILdapAuthHandler ReferralHandler { get; private set; }

    public void setReferralHandler(ILdapAuthHandler handler) => ReferralHandler = handler;
}

/// <summary>Gives the credentials to bind with when a referral is followed.</summary>
public interface ILdapAuthHandler
{
    LdapAuthProvider GetAuthProvider(string host, int port);
}

/// <summary>Credentials for a bind.</summary>
public class LdapAuthProvider(string dn, byte[] password)
{
    public string Dn { get; } = dn;

    public byte[] Password { get; } = password;
}

/// <summary>The entries a search found, read one at a time.</summary>
public interface ILdapSearchResults
{
    bool HasMore();

    LdapEntry Next();
}

internal class LdapSearchResults(IEnumerable<LdapEntry> entries) : ILdapSearchResults
{
    private readonly Queue<LdapEntry> _entries = new(entries);

    public bool HasMore() => _entries.Count > 0;

    public LdapEntry Next() => _entries.Dequeue();
}

/// <summary>An entry: its DN and attributes.</summary>
public class LdapEntry
{
    private readonly LdapAttributeSet _attributes = new();

    public LdapEntry(SearchResultEntry entry)
    {
        Dn = entry.DistinguishedName;
        foreach (DictionaryEntry attribute in entry.Attributes)
        {
            var values = ((DirectoryAttribute)attribute.Value).GetValues(typeof(string)).Cast<string>().ToArray();
            _attributes[((DirectoryAttribute)attribute.Value).Name] = new LdapAttribute(((DirectoryAttribute)attribute.Value).Name, values);
        }
    }

    public string Dn { get; }

    public LdapAttributeSet GetAttributeSet() => _attributes;
}

/// <summary>An entry's attributes by name.</summary>
public class LdapAttributeSet : Dictionary<string, LdapAttribute>
{
    public LdapAttributeSet() : base(StringComparer.OrdinalIgnoreCase)
    {
    }
}

/// <summary>An attribute and its values.</summary>
public class LdapAttribute(string name, string[] values)
{
    public string Name { get; } = name;

    public string StringValue => values.FirstOrDefault();
}
