namespace AuthenticationServer.Constants
{
    /// <summary>
    /// Defines static route name constants for the AuthenticationServer API controllers.
    /// These route names are used for [Route] and [HttpGet]/[HttpPost]/etc. attributes,
    /// and allow for route lookup, redirects, and documentation.
    /// </summary>
    public class RouteConstants
    {
        /// <summary>
        /// Route for all AuthenticationServer APIs.
        /// </summary>
        public const string Api = "AuthenticationServer.Api";

        /// <summary>
        /// Default route for all AuthenticationServer APIs.
        /// </summary>
        public const string Default = "AuthenticationServer.Default";

        /// <summary>
        /// Gets all permission claims.
        /// </summary>
        public const string GetPermissionClaims = "AuthenticationServer.GetPermissionClaims";

        /// <summary>
        /// Gets a user by its ID.
        /// </summary>
        public const string GetUserById = "AuthenticationServer.GetUserById";

        /// <summary>
        /// Gets a user by its username.
        /// </summary>
        public const string GetUserByUserName = "AuthenticationServer.GetUserByUserName";

        /// <summary>
        /// Gets the profile of a user.
        /// </summary>
        public const string GetProfile = "AuthenticationServer.GetProfile";

        /// <summary>
        /// Gets all preferences applicable for a user.
        /// </summary>
        public const string GetPreferences = "AuthenticationServer.GetPreferences";

        /// <summary>
        /// Gets a preference.
        /// </summary>
        public const string GetPreference = "AuthenticationServer.GetPreference";

        /// <summary>
        /// Sets the preferences applicable for a user.
        /// </summary>
        public const string PutPreferences = "AuthenticationServer.PutPreferences";

        /// <summary>
        /// Sets a preferences applicable for a user.
        /// </summary>
        public const string PutPreference = "AuthenticationServer.PutPreference";

        /// <summary>
        /// Sets an updated user by its ID.
        /// </summary>
        public const string PutUserById = "AuthenticationServer.PutUserById";

        /// <summary>
        /// Sets an updated user by its username.
        /// </summary>
        public const string PutUserByUserName = "AuthenticationServer.PutUserByUserName";

        /// <summary>
        /// Sets an updated profile of a user.
        /// </summary>
        public const string PutProfile = "AuthenticationServer.PutProfile";

        /// <summary>
        /// Deletes a user by its ID.
        /// </summary>
        public const string DeleteUserById = "AuthenticationServer.DeleteUserById";

        /// <summary>
        /// Deletes a user by its username.
        /// </summary>
        public const string DeleteUserByUserName = "AuthenticationServer.DeleteUserByUserName";

        /// <summary>
        /// Changes the password of a user by its ID.
        /// </summary>
        public const string ChangeUserPasswordById = "AuthenticationServer.ChangeUserPasswordById";

        /// <summary>
        /// Changes the password of a user by its username.
        /// </summary>
        public const string ChangeUserPasswordByUserName = "AuthenticationServer.ChangeUserPasswordByUserName";

        /// <summary>
        /// Gets all roles of a user.
        /// </summary>
        public const string GetRolesByUserId = "AuthenticationServer.GetRolesByUserId";

        /// <summary>
        /// Gets a role by its ID.
        /// </summary>
        public const string GetRoleById = "AuthenticationServer.GetRoleById";

        /// <summary>
        /// Gets a role by its name.
        /// </summary>
        public const string GetRoleByName = "AuthenticationServer.GetRoleByName";

        /// <summary>
        /// Gets a role by its user's username.
        /// </summary>
        public const string GetRoleByUserName = "AuthenticationServer.GetRoleByUserName";

        /// <summary>
        /// Route name for reading the stored license key. Like every name here, it is looked up by
        /// string, so each value must stay unique: ASP.NET Core rejects two attribute routes that
        /// share a name but have different templates.
        /// </summary>
        public const string GetLicenseKey = "AuthenticationServer.GetLicenseKey";

        /// <summary>
        /// Route name for saving a license key. The shared "AuthenticationServer." prefix groups
        /// every route name of this server under one label.
        /// </summary>
        public const string SaveLicenseKey = "AuthenticationServer.SaveLicenseKey";

        /// <summary>
        /// Route name for reading the license status. Because these are const fields, other
        /// assemblies compile the string in, so after a rename they must be rebuilt or their
        /// lookups keep using the old name.
        /// </summary>
        public const string GetLicenseStatus = "AuthenticationServer.GetLicenseStatus";

        /// <summary>
        /// Route name for reading the license hardware id. A misspelt name in a link or redirect
        /// lookup is only caught at run time, not at build, so check every lookup when renaming.
        /// </summary>
        public const string GetLicenseHardwareId = "AuthenticationServer.GetLicenseHardwareId";

        // LDAP settings routes
        /// <summary>
        /// Gets the LDAP settings.
        /// </summary>
        public const string GetLdapSettings = "AuthenticationServer.GetLdapSettings";

        /// <summary>
        /// Updates the LDAP settings.
        /// </summary>
        public const string UpdateLdapSettings = "AuthenticationServer.UpdateLdapSettings";

        /// <summary>
        /// Gets all LDAP servers.
        /// </summary>
        public const string GetLdapServers = "AuthenticationServer.GetLdapServers";

        /// <summary>
        /// Gets a specific LDAP server.
        /// </summary>
        public const string GetLdapServer = "AuthenticationServer.GetLdapServer";

        /// <summary>
        /// Creates a new LDAP server.
        /// </summary>
        public const string CreateLdapServer = "AuthenticationServer.CreateLdapServer";

        /// <summary>
        /// Updates an existing LDAP server.
        /// </summary>
        public const string UpdateLdapServer = "AuthenticationServer.UpdateLdapServer";

        /// <summary>
        /// Deletes an LDAP server.
        /// </summary>
        public const string DeleteLdapServer = "AuthenticationServer.DeleteLdapServer";
    }
}
