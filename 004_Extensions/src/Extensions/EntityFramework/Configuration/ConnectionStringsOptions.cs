/*
 * Holds named connection strings in a dictionary whose keys match case-insensitively, where a
 * companion entry named after a connection plus "Type" selects its provider type. GetConnection
 * pairs a stored string with that type, falling back to PostgreSql. Unprotect rewrites every
 * non-"Type" entry in place: it passes the whole string through the supplied function, parses the
 * result with a provider-specific builder, passes each value through the function again, and
 * stores the rebuilt string.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Extensions.Cryptography;
using Extensions.Cryptography.Attributes;
using Npgsql;

namespace Extensions.EntityFramework.Configuration
{
    [Secured("pass.key")]
    public class ConnectionStringsOptions : Dictionary<string, string>, ICustomSecured
    {
        public ConnectionStringsOptions() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public Connection? GetConnection(string connectionName)
        {
            if (connectionName is null)
            {
                throw new ArgumentNullException(nameof(connectionName));
            }

            // The lookup ignores case, so "main" finds an entry stored as "Main"; an absent name
            // yields null rather than an exception.
            if (TryGetValue(connectionName, out var connectionString))
            {
                return new Connection
                {
                    ConnectionString = connectionString,
                    ConnectionType = GetConnectionType(connectionName)
                };
            }
            return null;
        }

        private ConnectionType GetConnectionType(string connectionName)
        {
            // For the name "Main", the entry "MainType" is read; a missing, empty or unparsable
            // value gives PostgreSql, and parsing ignores case.
            if (TryGetValue(connectionName + "Type", out var value) && !string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out ConnectionType connectionType))
            {
                return connectionType;
            }
            return ConnectionType.PostgreSql;
        }

        /// <summary>
        /// ToList takes a snapshot, so Unprotect can assign entries of this dictionary while it
        /// loops without enumerating the live Keys.
        /// </summary>
        private IList<(string, Connection)> Connections => ConnectionNames
            .Select(x => (x, new Connection { ConnectionString = this[x], ConnectionType = GetConnectionType(x) }))
            .ToList();

        /// <summary>
        /// Any key ending in "Type", in any case, counts as a type entry, so a connection whose own
        /// name ends that way is also left out.
        /// </summary>
        private IEnumerable<string> ConnectionNames => Keys.Where(x => !x.EndsWith("Type", StringComparison.OrdinalIgnoreCase));

        public void Unprotect(ICustomSecured.Decrypt decryptionFunction)
        {
            if (decryptionFunction is null)
            {
                throw new ArgumentNullException(nameof(decryptionFunction));
            }

            foreach (var (connectionName, connection) in Connections)
            {
                var connectionString = decryptionFunction(connection.ConnectionString);
                switch (connection.ConnectionType)
                {
                    case ConnectionType.PostgreSql:
                        var npgBuilder = new NpgsqlConnectionStringBuilder(connectionString);
                        foreach (var key in npgBuilder.Keys)
                        {
                            var value = decryptionFunction(npgBuilder[key]);
                            npgBuilder[key] = value;
                        }

                        this[connectionName] = npgBuilder.ToString();
                        break;
                    default:
                        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                        if (builder.Keys is not null)
                        {
                            // Decrypted values are gathered first and written back after the loop,
                            // so the builder is not changed while its Keys are enumerated.
                            var pairs = new Dictionary<string, string>();
                            foreach (var key in builder.Keys)
                            {
                                var value = decryptionFunction(builder[key.ToString()!]);
                                pairs[key.ToString()!] = value;
                            }

                            foreach (var (key, value) in pairs)
                            {
                                builder[key] = value;
                            }
                        }

                        this[connectionName] = builder.ToString();
                        break;
                }
            }
        }
    }
}
