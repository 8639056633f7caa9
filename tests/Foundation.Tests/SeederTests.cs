/*
 * Runs DefaultDatabaseSeeder twice on a newly created metadata database with one seeder that
 * records the version it is given, then checks the versions passed and the rows left in the
 * version history table. The entry assembly is set first because the recorded version is read from
 * it.
 */
using System.Reflection;
using Core.EntityFramework;
using Core.EntityFramework.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;
using Xunit;

namespace Foundation.Tests;

public class SeederTests
{
    private class RecordingSeeder : IContextSeeder
    {
        public List<Version> Seen { get; } = [];

        public Task SeedDataAsync(Version currentVersion)
        {
            Seen.Add(currentVersion);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task SeederRecordsTheApplicationVersion()
    {
        // The version recorded is the entry assembly's, here this test assembly's 2.3.4.
        Assembly.SetEntryAssembly(typeof(SeederTests).Assembly);
        // A separate database name keeps the metadata tables apart from the main test database,
        // and it is deleted before and after the test.
        var connection = new NpgsqlConnectionStringBuilder(Database.ConnectionString) { Database = "mideno_tests_meta" };
        var options = new DbContextOptionsBuilder<MetaContext>().UseNpgsql(connection.ConnectionString).Options;
        await using var context = new MetaContext(options);
        await context.Database.EnsureDeletedAsync();
        await context.Database.EnsureCreatedAsync();

        var seeder = new RecordingSeeder();
        await new DefaultDatabaseSeeder([seeder], context, NullLoggerFactory.Instance).PopulateDatabaseAsync();
        await new DefaultDatabaseSeeder([seeder], context, NullLoggerFactory.Instance).PopulateDatabaseAsync();

        // The first run passes 0.0.0 since nothing is recorded yet, and the second passes 2.3.4;
        // the history keeps a single 2.3.4 row although seeding ran twice.
        Assert.Equal([new Version(0, 0, 0), new Version(2, 3, 4)], seeder.Seen);
        var history = await context.Database.SqlQueryRaw<string>("SELECT \"Version\" AS \"Value\" FROM \"__VersionHistory\"").ToListAsync();
        Assert.Equal(["2.3.4"], history);
        await context.Database.EnsureDeletedAsync();
    }
}
