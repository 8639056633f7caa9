/*
 * Backs configuration with a PostgreSQL table through the EfConfigurationSource and
 * EfConfigurationProvider base types, and checks that a saved edit to a row raises the
 * configuration reload token and changes the value read. SettingsSource builds SettingsProvider
 * and hooks a change tracker, and SettingsProvider loads all rows into Data. The test recreates
 * the schema, seeds one row, reads it, then edits it through a second context with the listener
 * attached and waits for the reload.
 */
using Core.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Foundation.Tests;

public class EfConfigurationTests
{
    public class Setting
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class SettingsContext(DbContextOptions<SettingsContext> options) : DbContext(options)
    {
        public DbSet<Setting> Settings => Set<Setting>();

        /// <summary>
        /// A dedicated schema keeps the table apart from other tests on the same database and lets
        /// setup drop it whole.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder) =>
            builder.Entity<Setting>().ToTable("ConfigurationSettings", "config_test");
    }

    /// <summary>
    /// Reads every setting row; any saved change of a row reloads it.
    /// </summary>
    private class SettingsSource(DbContextOptions<SettingsContext> options) : EfConfigurationSource<SettingsContext>(options)
    {
        public override IConfigurationProvider Build(IConfigurationBuilder builder) => new SettingsProvider(this);

        /// <summary>
        /// Saving moves a modified entry back to Unchanged, so the listener fires after the change
        /// is stored rather than when the property is set.
        /// </summary>
        public override void AttachListeners(ChangeTracker tracker) =>
            tracker.StateChanged += (_, e) => { if (e.NewState == EntityState.Unchanged) OnChanged(e); };
    }

    private class SettingsProvider(SettingsSource source) : EfConfigurationProvider<SettingsSource, SettingsContext>(source)
    {
        protected override async Task LoadAsync(bool reload)
        {
            await using var context = new SettingsContext(Source.Options);
            // Keys compare ignoring case, as configuration keys do, and each load replaces the
            // whole dictionary with the current rows.
            Data = await context.Settings.ToDictionaryAsync(x => x.Id, x => x.Value, StringComparer.OrdinalIgnoreCase);
        }
    }

    [Fact]
    public async Task SettingsAreReadAndReloadedAfterAChange()
    {
        var options = new DbContextOptionsBuilder<SettingsContext>().UseNpgsql(Database.ConnectionString).Options;
        // A small ReloadDelay keeps the wait after the save short.
        var source = new SettingsSource(options) { ReloadDelay = 50 };
        await using (var setup = new SettingsContext(options))
        {
            await setup.Database.ExecuteSqlRawAsync(
                "DROP SCHEMA IF EXISTS config_test CASCADE; CREATE SCHEMA config_test; " +
                "CREATE TABLE config_test.\"ConfigurationSettings\" (\"Id\" text PRIMARY KEY, \"Value\" text);");
            setup.Settings.Add(new Setting { Id = "Smtp:Host", Value = "localhost" });
            await setup.SaveChangesAsync();
        }

        var configuration = new ConfigurationBuilder().Add(source).Build();
        Assert.Equal("localhost", configuration["Smtp:Host"]);

        var reloaded = new TaskCompletionSource();
        // The callback is registered before the edit so the reload cannot be missed, and
        // TrySetResult tolerates repeated signals.
        configuration.GetReloadToken().RegisterChangeCallback(_ => reloaded.TrySetResult(), null);
        await using (var context = new SettingsContext(options))
        {
            // Only this context's tracker is hooked, so only its saves trigger a reload.
            source.AttachListeners(context.ChangeTracker);
            (await context.Settings.SingleAsync()).Value = "mail.local";
            await context.SaveChangesAsync();
        }

        // WaitAsync fails the test after ten seconds instead of hanging if no reload arrives.
        await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("mail.local", configuration["Smtp:Host"]);
    }
}
