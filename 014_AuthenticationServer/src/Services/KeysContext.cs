/*
 * Stores ASP.NET Core Data Protection keys through Entity Framework Core, in a table named
 * "__DataProtectionKeys". If the injected options carry no provider, OnConfiguring falls back to
 * the "KeysContext" connection string and uses PostgreSQL through Npgsql.
 */
namespace AuthenticationServer.Services;

using System;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

public class KeysContext : DbContext, IDataProtectionKeyContext
{
    private readonly IConfiguration _configuration;

    public KeysContext(IConfiguration configuration, DbContextOptions<KeysContext> options)
        : base(options)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Options supplied at registration take precedence. If the "KeysContext" connection string
        // is absent, no provider is set here and the context stays unconfigured.
        if (!optionsBuilder.IsConfigured && _configuration is not null)
        {
            var connectionString = _configuration.GetConnectionString("KeysContext");
            if (connectionString is not null)
            {
                optionsBuilder.UseNpgsql(connectionString); //for Npgsql.EntityFrameworkCore.PostgreSQL
            }
        }
        base.OnConfiguring(optionsBuilder);
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        // Maps the key entity to a fixed table name instead of the name EF would derive by
        // default.
        builder.Entity<DataProtectionKey>()
            .ToTable("__DataProtectionKeys");
    }

    /// <summary>
    /// Satisfies IDataProtectionKeyContext, which is the set the data protection key store reads
    /// and writes keys through.
    /// </summary>
    public DbSet<DataProtectionKey> DataProtectionKeys { get; set; }
}
