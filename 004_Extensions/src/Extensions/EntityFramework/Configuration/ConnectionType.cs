namespace Extensions.EntityFramework.Configuration
{
    /// <summary>
    /// Available connection types (supported databases)
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// The fallback type whenever a connection has no valid "&lt;name&gt;Type" entry.
        /// </summary>
        PostgreSql,
        SqlServer
    }
}
