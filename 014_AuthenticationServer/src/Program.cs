/*
 * Starts the authentication server as two web hosts in one process, after a short-lived third host
 * has seeded the database. Main builds the migration host only to use its service provider. It
 * sets up audit file logging from the same settings files, runs the database seeder, and disposes
 * that host before the main and token-handler hosts are built and started. Each builder clears the
 * default configuration sources and rebuilds them, so later sources override earlier ones and
 * environment variables win. DesignTimeDbContextFactory lets design-time tooling construct
 * IdentityContext from the same settings outside the host.
 */
using AuthenticationServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq.Expressions;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Core.EntityFramework.Services;
using Microsoft.Extensions.Logging;
using Identity.EntityFramework;
using Microsoft.Extensions.Configuration;
using Syslog.Framework.Logging;
using Microsoft.EntityFrameworkCore.Design;
using Core.Api.Extensions;
using Core.Extensions;
using Extensions.EntityFramework;
using Extensions.Cryptography.Extensions;
using Extensions.Logging.Extensions;
using AuthenticationServer.Extensions;
using Serilog;

namespace AuthenticationServer
{
    using OAuthAgent.Extensions;

    public class Program
    {
        public static async Task Main(string[] args)
        {
            // This host is never started; it exists only so the seeder and logger can be resolved
            // with the full service registrations from Startup.
            using (var migrationHost = BuildDatabaseMigrationHost(args))
            using (var scope = migrationHost.Services.CreateScope())
            {
                var services = scope.ServiceProvider;

                // Runs before seeding so that the global Serilog logger is already in place. A
                // null content root falls back to the current directory inside
                // ConfigureAuditLogging.
                ConfigureAuditLogging(migrationHost.Services.GetService<IWebHostEnvironment>()?.ContentRootPath);
                
                try
                {
                    var databaseSeeder = services.GetService<IDatabaseSeeder>();
                    // Blocks until seeding finishes, so no other host is built until the database
                    // has been populated or the attempt has failed.
                    databaseSeeder.PopulateDatabaseAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    // A seeding failure is only logged and startup carries on, so the web hosts
                    // can come up against a database that was not seeded.
                    var logger = services.GetRequiredService<ILogger<Program>>();
                    logger.LogError(ex, "Unable to initialize and seed the database.");
                }
            }
            
            // Now start the main application hosts
            var host = BuildWebHost(args);
            // Both hosts are built before either starts, so a configuration error in either one
            // stops the process before anything listens.
            var hostTokenHandler = BuildTokenHandlerHost(args);
            
            await host.StartAsync();
            await hostTokenHandler.StartAsync();

            // Returns as soon as either host shuts down, which ends Main even if the other host is
            // still running.
            await Task.WhenAny(
                host.WaitForShutdownAsync(),
                hostTokenHandler.WaitForShutdownAsync());
        }

        /// <summary>
        /// A second host running OAuthAgentStartup, with its own settings files and an extra set of
        /// token-handler encryption keys alongside the password keys.
        /// </summary>
        public static IWebHost BuildTokenHandlerHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseKestrel()
                .UseStartup<OAuthAgent.OAuthAgentStartup>()
                .ConfigureKestrel((context, options) =>
                {
                    options.ConfigureEndpoints();
                    options.ConfigureLimits();
                })
                .ConfigureAllowedHosts()
                .ConfigureAppConfiguration((context, config) => {
                    var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
                    
                    config.SetBasePath(context.HostingEnvironment.ContentRootPath)
                          .Sources.Clear(); // Remove default sources
                    
                    // With the OAUTH_ prefix, only variables that carry it are read, and the
                    // prefix is stripped. For example, OAUTH_Logging__LogLevel__Default becomes
                    // the key Logging:LogLevel:Default.
                    config.AddJsonFileIfExists("/etc/vityl/console/oauthagentsettings.json", true, true)
                          .AddJsonFile($"oauthagentsettings.{env.ToLowerInvariant()}.json", optional: true, reloadOnChange: true)
                          .AddEnvironmentVariables(prefix: "OAUTH_");
                    
                    config.AddPasswordEncryptionKeys("Encryption");
                    config.AddTokenHandlerEncryptionKeys("TokenHandler");
                })
                .ConfigureLogging((context, logging) =>
                {
                    logging.AddConfiguration(context.Configuration.GetSection("Logging"));
                    logging.AddDebug();
                })
                .Build();

        public static IWebHost BuildWebHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseKestrel()
                .UseStartup<Startup>()
                .ConfigureKestrel((context, options) => {
                    options.ConfigureEndpoints();
                    options.ConfigureLimits();
                })
                .ConfigureAllowedHosts()
                .ConfigureAppConfiguration((context, config) =>
                {
                    // Falls back to "Production" when the variable is unset. The lower-casing
                    // below then looks for appsettings.production.json.
                    var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
                    
                    config
                        .SetBasePath(context.HostingEnvironment.ContentRootPath)
                        .Sources.Clear(); // Remove default sources

                    config
                        .AddJsonFileIfExists($"/etc/vityl/console/appsettings.json", true, true)
                        .AddJsonFile($"appsettings.{env.ToLowerInvariant()}.json", optional: true, reloadOnChange: true)
                        .AddEnvironmentVariables();
                              
                    config.AddPasswordEncryptionKeys("Encryption");
                    
                    // Adds the Ef Ldap configuration source, connected through the
                    // DefaultConnection connection string and given the Startup assembly name.
                    config.AddEfLdapConfiguration(
                        (provider, opts) => {
                            opts.ConfigureConnection(provider, "DefaultConnection", typeof(Startup).GetTypeInfo().Assembly.GetName().Name);
                        }
                    );
                    
                    // Adds the Ef Saml configuration source in the same way, with the same
                    // connection name and assembly name.
                    config.AddEfSamlConfiguration(
                        (provider, opts) => {
                            opts.ConfigureConnection(provider, "DefaultConnection", typeof(Startup).GetTypeInfo().Assembly.GetName().Name);
                        }
                    );
                })
                .ConfigureLogging((context, logging) =>
                {
                    // Platform-specific logging configuration
                    if (OperatingSystem.IsLinux() || context.Configuration.IsForceSyslog())
                    {
                        var syslogSection = context.Configuration.GetSection("Logging:SysLog");
                        // AuthPriv is set before Bind, so it stays as the facility unless the
                        // Logging:SysLog section supplies another value.
                        var logSettings = new SyslogLoggerSettings
                        {
                            FacilityType = FacilityType.AuthPriv
                        };
                        
                        syslogSection.Bind(logSettings);
                        // Uses Information when the Logging:LogLevel:SysLog key is missing.
                        var minimumLevel = context.Configuration.GetValue<LogLevel>("Logging:LogLevel:SysLog", LogLevel.Information);

                        // The empty-category rule at None mutes this provider for every category
                        // except AuthenticationEvents. As a result, syslog receives only
                        // authentication events at or above the configured level.
                        logging.AddProvider(new SyslogLoggerProvider(logSettings, Environment.MachineName, LogLevel.Information))
                               .AddFilter<SyslogLoggerProvider>(string.Empty, LogLevel.None)
                               .AddFilter<SyslogLoggerProvider>("AuthenticationEvents", minimumLevel);
                    }
                    else if (OperatingSystem.IsWindows())
                    {
                        // On Windows the same scheme applies to the event log, with
                        // Logging:LogLevel:EventLog as its level key.
                        var minimumLevel = context.Configuration.GetValue<LogLevel>("Logging:LogLevel:EventLog", LogLevel.Information);
                        
                        logging.AddEventLog()
                               .AddFilter<Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>(string.Empty, LogLevel.None)
                               .AddFilter<Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>("AuthenticationEvents", minimumLevel);
                    }
                    
                    // Turns off AuthenticationEvents for the console and debug providers, so those
                    // events reach only the platform sink chosen above.
                    logging.AddDefaultConfiguration(context.Configuration)
                           .AddFilter<Microsoft.Extensions.Logging.Console.ConsoleLoggerProvider>("AuthenticationEvents", LogLevel.None)
                           .AddFilter<Microsoft.Extensions.Logging.Debug.DebugLoggerProvider>("AuthenticationEvents", LogLevel.None);
                })
                .Build();

        /// <summary>
        /// Reads the same settings as the main host but adds no LDAP or SAML sources and sets up
        /// only the default logging configuration.
        /// </summary>
        private static IWebHost BuildDatabaseMigrationHost(string[] args) =>
            WebHost.CreateDefaultBuilder(args)
                .UseKestrel()
                .UseStartup<Startup>()
                .ConfigureKestrel((context, options) =>
                {
                    options.ConfigureEndpoints();
                    options.ConfigureLimits();
                })
                .ConfigureAppConfiguration((context, config) =>
                {
                    var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
                    
                    config
                        .SetBasePath(context.HostingEnvironment.ContentRootPath)
                        .Sources.Clear(); // Remove default sources

                    config
                        .AddJsonFileIfExists($"/etc/vityl/console/appsettings.json", true, true)
                        .AddJsonFile($"appsettings.{env.ToLowerInvariant()}.json", optional: true, reloadOnChange: true)
                        .AddEnvironmentVariables();

                    config.AddPasswordEncryptionKeys("Encryption");
                })
                .ConfigureLogging((context, logging) =>
                {
                    logging.AddDefaultConfiguration(context.Configuration);
                })
                .Build();

        private static void ConfigureAuditLogging(string contentRootPath = null)
        {
            // Builds its own configuration because it runs outside any host. It reads the same
            // files and environment variables as the main host.
            var basePath = contentRootPath ?? Directory.GetCurrentDirectory();
            var env = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
            
            var config = new ConfigurationBuilder()
                .SetBasePath(basePath)
                .AddJsonFileIfExists("/etc/vityl/console/appsettings.json", true, true)
                .AddJsonFile($"appsettings.{env.ToLowerInvariant()}.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables()
                .Build();

            var auditOptions = new MideNo.Extensions.Logging.Models.AuditOptions();
            config.GetSection("Audit").Bind(auditOptions);

            // When auditing is disabled, the global Serilog logger is left as it was.
            if (!auditOptions.Enabled)
                return;

            // Parsing ignores case, so "warning" yields Warning. A missing or unrecognised value
            // falls back to Information.
            if (!Enum.TryParse<Serilog.Events.LogEventLevel>(auditOptions.MinimumLevel, true, out var minimumLevel))
                minimumLevel = Serilog.Events.LogEventLevel.Information;

            try
            {
                // Replaces the process-wide Serilog logger, so anything that writes through
                // Serilog.Log after this point goes through this pipeline.
                Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                    .MinimumLevel.Is(minimumLevel)
                    .MinimumLevel.Override("AuditLog", minimumLevel)
                    .WriteTo.Logger(auditLogger => auditLogger
                        .Filter.ByIncludingOnly(logEvent => 
                            logEvent.Properties.ContainsKey("SourceContext") &&
                            logEvent.Properties["SourceContext"].ToString().Contains("AuditLog"))
                        .WriteTo.File(
                            formatter: auditOptions.UseStructuredFormat
                                ? new MideNo.Extensions.Logging.Formatters.CustomAuditJsonFormatter()
                                : new Serilog.Formatting.Display.MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"),
                            path: auditOptions.AuditLogFilePath,
                            restrictedToMinimumLevel: minimumLevel,
                            fileSizeLimitBytes: auditOptions.MaxFileSizeMB * 1024 * 1024,
                            shared: true,
                            rollingInterval: Serilog.RollingInterval.Day,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: auditOptions.RetentionDays))
                    .CreateLogger();
            }
            catch (Exception ex)
            {
                // Don't let audit logging errors prevent application startup
                Console.Error.WriteLine($"Failed to configure audit logging: {ex}");
            }
        }

        /// <summary>
        /// Writes an Application.Startup audit event when an audit service is registered. Otherwise
        /// it logs a warning, and any failure is caught and logged rather than thrown.
        /// </summary>
        private static async Task LogApplicationStartupAsync(IServiceProvider services)
        {
            try
            {
                var auditService = services.GetService<MideNo.Extensions.Logging.Models.IAuditService>();
                if (auditService != null)
                {
                    // The session id is "startup-" followed by a GUID in the "N" format, which is
                    // 32 hex digits with no hyphens.
                    await auditService.LogEventAsync(new MideNo.Extensions.Logging.Models.AuditEvent
                    {
                        EventType = "Application.Startup",
                        ComponentName = "Authentication",
                        UserId = "system",
                        SessionId = $"startup-{Guid.NewGuid():N}",
                        Success = true,
                        Timestamp = DateTime.UtcNow,
                        Message = "Application started successfully",
                        Details = new Dictionary<string, object>
                        {
                            ["MachineName"] = Environment.MachineName,
                            ["Environment"] = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production",
                            ["ProcessId"] = Environment.ProcessId,
                            ["Version"] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown",
                            ["StartupTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
                        }
                    });
                }
                else
                {
                    // Fallback to logger if audit service is not available
                    var logger = services.GetService<ILogger<Program>>();
                    // The null-conditional call means nothing is written when no logger is
                    // registered either.
                    logger?.LogWarning("Audit service not available for startup logging");
                }
            }
            catch (Exception ex)
            {
                // Don't let audit logging errors prevent application startup
                var logger = services.GetService<ILogger<Program>>();
                logger?.LogError(ex, "Failed to log application startup via audit service");
            }
        }
    }

    /// <summary>
    /// Design-time tooling calls this factory to create an IdentityContext without running Main or
    /// any host.
    /// </summary>
    public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<IdentityContext>
    {
        public IdentityContext CreateDbContext(string[] args)
        {
            // There is no default here, so when the variable is unset the file name becomes
            // "appsettings..json". Because that file is optional, it is simply skipped.
            var envName = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");

            var configBuilder = new ConfigurationBuilder()
                .SetBasePath(Path.Combine(Directory.GetCurrentDirectory()))
                .AddJsonFileIfExists($"/etc/vityl/console/appsettings.json", true, false)
                .AddJsonFile($"appsettings.{envName}.json", optional: true, reloadOnChange: false)
                .AddPasswordEncryptionKeys("Encryption");
            
            configBuilder.AddPasswordEncryptionKeys("Encryption");
            
            // Points the context at the connection through the same helper the hosts use, but with
            // a null connection name, and hands the resulting options to IdentityContext.
            var builder = configBuilder.ConfigureEfConfigurationSource<IdentityContext>((provider, opts) => {
                opts.ConfigureConnection(provider, null, typeof(AuthenticationServer.Startup).GetTypeInfo().Assembly.GetName().Name);
            });
            
            return new IdentityContext(builder.Options);
        }
    }
}
