namespace Identity.Services;

using Novell.Directory.Ldap;
using System.Net.Security;

/// <summary>
/// Ldap Connection.
/// </summary>
public interface ILdapConnection : Novell.Directory.Ldap.ILdapConnection
{
	/// <summary>
	/// Gets or sets a value indicating whether the authentication uses SSL.
	/// </summary>
	bool SecureSocketLayer { get; set; }

	/// <summary>
	/// Gets or sets the user-defined server certificate validation method.
	/// </summary>
	event RemoteCertificateValidationCallback UserDefinedServerCertValidationDelegate;

	/// <summary>
	/// Gets or sets the ldap constraints.
	/// </summary>
	LdapConstraints Constraints { get; set; }

	/// <summary>
	/// Gets or sets the connection timeout.
	/// </summary>
	int ConnectionTimeout { get; set; }
}
