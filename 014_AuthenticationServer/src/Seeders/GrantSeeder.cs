/*
 * Brings the persisted-grant database schema up to date by applying Entity Framework migrations
 * when the seeding step runs, then logs a debug message.
 */
using System;
using System.Threading.Tasks;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Core.EntityFramework.Services;

namespace AuthenticationServer.Seeders
{
    public class GrantSeeder : IContextSeeder
    {
        private readonly PersistedGrantDbContext _grantContext;
        private readonly ILogger<GrantSeeder> _logger;

        public GrantSeeder(
            PersistedGrantDbContext grantContext,
            ILoggerFactory loggerFactory
        ) {
            _grantContext = grantContext;
            // The logger is created from the factory with this seeder's type as its category.
            _logger = loggerFactory.CreateLogger<GrantSeeder>();
        }

        public async Task SeedDataAsync(Version currentVersion) {
            // MigrateAsync applies every migration not yet recorded in the database, creating the
            // database first if it does not exist.
            await _grantContext.Database.MigrateAsync();
            _logger.LogDebug("Persisted Grant Context migrated.");
        }
    }
}
