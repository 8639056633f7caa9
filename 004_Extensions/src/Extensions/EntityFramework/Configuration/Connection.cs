/*
 * Pairs a connection string with the database type it targets.
 */
namespace Extensions.EntityFramework.Configuration
{
    public class Connection
    {
        public string ConnectionString { get; set; } = null!;

        public ConnectionType ConnectionType { get; set; }
    }
}
