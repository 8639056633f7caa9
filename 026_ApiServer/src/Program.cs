/*
 * Starts the web API. Main first sets up a Serilog audit logger from its own configuration. It
 * then builds the host, applies pending Entity Framework migrations and runs the seeder inside a
 * scope, and finally runs the host. BuildHost wires up Kestrel, the Startup class, configuration
 * sources chosen by environment, and logging; its isMain flag decides whether the job server
 * option is forced off. The static Log.Logger set by ConfigureAuditLogging is shared state:
 * LogApplicationStartup writes through it, and events reach the audit file only when their
 * SourceContext contains AuditLog.
 */
namespace Api.Server {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Core.Api.Extensions;
    using Core.EntityFramework.Services;
    using Core.Extensions;
    using Extensions.Cryptography.Extensions;
    using Extensions.Logging.Extensions;
    using global::Serilog;
    using global::Serilog.Events;
    using global::Serilog.Formatting.Display;
    using Hangfire.Monitoring.Api.Configuration;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Predictor.EntityFramework;
    using MideNo.Extensions.Logging.Formatters;
    using MideNo.Extensions.Logging.Models;
    using Log = global::Serilog.Log;
    //  DO NOT CHNAGE the below start
    //  Please refer to https://docs.microsoft.com/en-us/ef/core/cli/powershell#update-database
    //  you can't have the below start and the update-database command and expect any data in
    //  your database !
    //
    public class Program {
        public static void Main(string[] args)
        {
            // Configure audit logging first
            ConfigureAuditLogging();
            
            // The host is built after ConfigureAuditLogging, so the static Serilog logger has
            // already been replaced when auditing is enabled.
            var host = BuildHost(args);

            // A short-lived scope lets the scoped DbContext and seeder be resolved and disposed
            // before the host starts serving.
            using (var scope = host.Services.CreateScope()) {
                var services = scope.ServiceProvider;
                try {
                    var context = services.GetRequiredService<PredictorContext>();
                    // Migrations are applied synchronously, blocking until done, so the seeder and
                    // the running host see the current schema.
                    context.Database.MigrateAsync().GetAwaiter().GetResult();

                    // Seeding runs only after migration succeeds; if migration throws, control
                    // jumps to the catch and seeding is skipped.
                    var seeder = services.GetRequiredService<IDatabaseSeeder>();
                    seeder.PopulateDatabaseAsync().GetAwaiter().GetResult();
                } catch (Exception ex) {
                    // A failure is only logged, and Main still reaches host.Run, so the API starts
                    // even with an unmigrated or unseeded database.
                    var logger = services.GetRequiredService<ILogger<Program>>();
                    logger.LogError(ex, "Unable to initialize and seed the database.");
                }
            }

            // Run blocks until the host shuts down.
            host.Run();
        }
        //
        //  DO NOT CHNAGE the above end
        //


        /// <summary>
        ///     Build host for the Predictor Business API application
        /// </summary>
        /// <param name="args">
        ///     The command line arguments.
        /// </param>
        /// <param name="isMain">
        ///     Indicates whether the host being built is the main API server.
        /// </param>
        /// <returns>
        ///     The built Predictor Business API host.
        /// </returns>
        /// <remarks>
        ///     The <see cref="WebHostOptions" /> are not used anywhere.
        /// </remarks>
        public static IWebHost BuildHost(string[] args, bool isMain = true)
        {
            // CreateDefaultBuilder supplies defaults that the calls below partly replace; for
            // example, its configuration sources are cleared.
            return WebHost.CreateDefaultBuilder(args)
                          .UseKestrel()
                          .UseStartup<Startup>()
                          .ConfigureKestrel((context, options) => {
                              options.ConfigureEndpoints(opts => {
                                  // Kestrel listens on port 3706 on every IPv4 and IPv6 address.
                                  opts.ListenAnyIP(   3706);                              
                              });
                              options.ConfigureLimits();
                          })
                          .ConfigureAllowedHosts()
                          .ConfigureAppConfiguration((context, config) => {
                              // Clearing drops the default builder's sources, command-line
                              // arguments among them, so only the sources added below apply.
                              // Within each chain a later source overrides an earlier one, so
                              // environment variables win over the JSON files.
                              config.Sources.Clear();

                              // The match ignores case, so an environment named Development or
                              // DEVELOPMENT takes this branch and reads only the development JSON
                              // file.
                              if (context.HostingEnvironment.EnvironmentName.Equals("development",
                                                                                    StringComparison.OrdinalIgnoreCase)
                              ) {
                                  config.SetBasePath(context.HostingEnvironment.ContentRootPath)
                                        .AddJsonFile("appsettings.development.json", optional: true, reloadOnChange: true)
                                        .AddEnvironmentVariables()
                                        .AddPasswordEncryptionKeys("Encryption");
                              } else {
                                  // Outside development, an optional file at an absolute path is
                                  // read first, then appsettings.json from the content root, whose
                                  // keys override it.
                                  config.SetBasePath(context.HostingEnvironment.ContentRootPath)
                                        .AddJsonFileIfExists("/etc/vityl/plans-api/appsettings.json", optional: true, reloadOnChange: true)
                                        .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                                        .AddEnvironmentVariables()
                                        .AddPasswordEncryptionKeys("Encryption");

                              }
                          })
                          .ConfigureServices(services => {
                              // PostConfigure runs after every Configure for these options, so
                              // when isMain is false RunServer ends up false whatever the
                              // configuration says. When isMain is true, the bound value is left
                              // as is.
                              services.PostConfigure<JobServiceOptions>(opts => {
                                  if (!isMain) {
                                      opts.RunServer = false;
                                  }
                              });
                          })
                          .ConfigureLogging((context, logging) => {
                              // Logging is configured from the configuration assembled by the
                              // sources above.
                              logging.AddDefaultConfiguration(context.Configuration);
                          })
                          .Build();
        }

        /// <summary>
        ///     Build host for the Predictor Business API application.
        /// </summary>
        /// <param name="args">
        ///     The command line arguments.
        /// </param>
        /// <returns>
        ///     The built Predictor Business API host.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         Use this for defining services.
        ///     </para>
        ///     <para>
        ///         The <see cref="WebHostOptions" /> are not used anywhere.
        ///     </para>
        /// </remarks>
        public static IWebHost BuildWebHost(string[] args) { return BuildHost(args, false); }

        /// <summary>
        ///     Logs application startup audit event.
        /// </summary>
        /// <param name="serviceProvider">
        ///     The service provider.
        /// </param>
        private static void LogApplicationStartup(IServiceProvider serviceProvider)
        {
            try
            {
                // GetService returns null for unregistered services, which is why environment and
                // logger are used through null-conditional access below.
                var environment = serviceProvider.GetService<IWebHostEnvironment>();
                var configuration = serviceProvider.GetService<IConfiguration>();
                var logger = serviceProvider.GetService<ILogger<Program>>();

                // Create audit logger
                var auditLogger = Serilog.Log.ForContext("SourceContext", "AuditLog")
                                           .ForContext("EventType", "ApplicationStartup")
                                           .ForContext("Component", "Plans-API");

                // Extract application information
                var applicationName = "Vityl Plans API";
                // A missing assembly version is reported as Unknown.
                var applicationVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";
                var environmentName = environment?.EnvironmentName ?? "Unknown";
                var serverName = Environment.MachineName;
                // The same UTC time becomes both the event Timestamp and the StartupTime entry in
                // Details.
                var startupTime = DateTime.UtcNow;

                // Create and log the application startup audit event
                var startupInfo = new {
                    ApplicationName = applicationName,
                    ApplicationVersion = applicationVersion,
                    Environment = environmentName,
                    ServerName = serverName,
                    StartupTime = startupTime,
                    Message = "Vityl Plans API started successfully"
                };
                // The anonymous startupInfo values are copied into an AuditEvent so the log call
                // below reads every field from one object.
                var auditEvent = new AuditEvent
                {
                    EventType = "ApplicationStartup",
                    ComponentName = "Plans-API",
                    UserId = "System",
                    Success = true,
                    Message = startupInfo.Message,
                    Timestamp = startupInfo.StartupTime,
                    Details = new Dictionary<string, object>
                    {
                        { "ApplicationName", startupInfo.ApplicationName },
                        { "ApplicationVersion", startupInfo.ApplicationVersion },
                        { "Environment", startupInfo.Environment },
                        { "ServerName", startupInfo.ServerName },
                        { "StartupTime", startupInfo.StartupTime }
                    }
                };

                // The AuditLog SourceContext on auditLogger is what lets this event pass the audit
                // sink filter. The @ in {@Details} makes Serilog destructure the dictionary into
                // structured properties.
                auditLogger.Information("Application startup audit event: {UserId} performed {EventType} on {ComponentName} at {Timestamp}. Success: {Success}. Message: {Message}. Details: {@Details}",
                    auditEvent.UserId, auditEvent.EventType, auditEvent.ComponentName, auditEvent.Timestamp, 
                    auditEvent.Success, auditEvent.Message, auditEvent.Details);

                // This confirmation goes through the Microsoft logger, separately from the audit
                // sink.
                logger?.LogInformation("Application startup audit event logged successfully");
            }
            catch (Exception ex)
            {
                // The logger is resolved again because the one in the try block is out of scope;
                // the exception is swallowed, so a logging failure never propagates to the caller.
                var logger = serviceProvider.GetService<ILogger<Program>>();
                logger?.LogError(ex, "Failed to log application startup audit event");
            }
        }

        /// <summary>
        ///     Configure audit logging using Serilog.
        /// </summary>
        private static void ConfigureAuditLogging(string? contentRootPath = null)
        {
            // Get the application's working directory
            var assemblyDirectory = contentRootPath ?? Directory.GetCurrentDirectory();
            
            // Build configuration
            var currentEnvironment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production";
            
            // This configuration is built on its own because it runs before any host exists. The
            // environment file name is lowercased: ASPNETCORE_ENVIRONMENT=Staging reads
            // appsettings.staging.json, and an unset variable reads appsettings.production.json.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(assemblyDirectory)
                .AddJsonFileIfExists("/etc/vityl/plans-api/appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile($"appsettings.{currentEnvironment.ToLowerInvariant()}.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables()
                .Build();

            var auditOptions = new AuditOptions();
            // Keys under the Audit section bind onto matching AuditOptions properties; absent keys
            // keep the AuditOptions defaults.
            configuration.GetSection("Audit").Bind(auditOptions);

            if (!auditOptions.Enabled)
            {
                // When auditing is disabled, Log.Logger is left untouched.
                return;
            }

            // Parse the minimum log level
            if (!Enum.TryParse<LogEventLevel>(auditOptions.MinimumLevel, true, out var minimumLevel))
            {
                // Parsing ignores case, so warning maps to Warning; a null or unrecognized value
                // falls back to Information.
                minimumLevel = LogEventLevel.Information;
            }

            // Configure Serilog for audit logging
            try
            {
                // Replacing the static Log.Logger affects every Serilog.Log caller in the process,
                // and the only sink keeps events whose SourceContext text contains AuditLog. The
                // size limit is MaxFileSizeMB times 1024 times 1024 in 64-bit arithmetic, so 10
                // gives 10,485,760 bytes. Files roll daily or on reaching that size, RetentionDays
                // caps the number of files kept, and shared lets several processes write to the
                // same file.
                Log.Logger = new LoggerConfiguration()
                    .MinimumLevel.Is(minimumLevel)
                    .MinimumLevel.Override("AuditLog", minimumLevel)
                    .WriteTo.Logger(auditLogger => auditLogger
                        .Filter.ByIncludingOnly(logEvent => 
                            logEvent.Properties.ContainsKey("SourceContext") && 
                            logEvent.Properties["SourceContext"].ToString().Contains("AuditLog"))
                        .WriteTo.File(
                            auditOptions.UseStructuredFormat 
                                ? new CustomAuditJsonFormatter() 
                                : new MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}"),
                            auditOptions.AuditLogFilePath,
                            minimumLevel,
                            auditOptions.MaxFileSizeMB * 1024L * 1024,
                            shared: true,
                            rollingInterval: RollingInterval.Day,
                            rollOnFileSizeLimit: true,
                            retainedFileCountLimit: auditOptions.RetentionDays))
                    .CreateLogger();
            }
            catch (Exception ex)
            {
                // A configuration failure is written to standard error, and startup continues with
                // the previous Log.Logger.
                Console.Error.WriteLine($"Failed to configure audit logging: {ex}");
            }
        }
    }
}
