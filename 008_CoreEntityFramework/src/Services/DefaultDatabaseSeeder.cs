/*
 * Migrates the database and runs every registered seeder against the highest recorded version. It
 * then records the application version when that version is newer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Configuration;
using Core.EntityFramework.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Core.EntityFramework.Services;

public class DefaultDatabaseSeeder : IDatabaseSeeder
{
    public IEnumerable<IContextSeeder> Seeders { get; }

    private readonly MetaContext _context;
    private readonly ILogger<DefaultDatabaseSeeder> _logger;

    public DefaultDatabaseSeeder(
        IEnumerable<IContextSeeder> seeders,
        MetaContext context,
        ILoggerFactory logFactory)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        Seeders = seeders ?? throw new ArgumentNullException(nameof(seeders));
        _logger = logFactory?.CreateLogger<DefaultDatabaseSeeder>()
                  ?? throw new ArgumentNullException(nameof(logFactory));
    }

    public async Task PopulateDatabaseAsync()
    {
        _logger.LogDebug("Populating Database");

        await _context.Database.MigrateAsync();

        // Loads all history rows and sorts them in memory, because Version is not mapped to a
        // column. The highest version, or 0.0.0 when the table is empty, goes to each seeder.
        var versionHistory = (await _context.History.ToListAsync())
            .OrderBy(x => x.Version)
            .LastOrDefault();
        var dbVersion = versionHistory?.Version ?? new Version(0, 0, 0);
        foreach (var seeder in Seeders)
        {
            await seeder.SeedDataAsync(dbVersion);
        }

        _logger.LogDebug("Database Populated Successfully");
        var appVersion = ApplicationVersion.GetVersion();
        // A history row is added only when the app is newer; e.g. database 1.2.0 and app 1.3.0 add
        // a 1.3.0 row, while equal versions add nothing, so restarts create no duplicate rows.
        if (dbVersion < appVersion)
        {
            await _context.History.AddAsync(new VersionHistory
            {
                Version = appVersion,
                Applied = DateTimeOffset.UtcNow
            });
            await _context.SaveChangesAsync();
            _logger.LogDebug($"Updated database version history to '{appVersion}'.");
        }
    }
}
