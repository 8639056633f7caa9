/*
 * Runs the plan audit logger by hand outside any test framework and makes no assertions. It first
 * points the static Serilog logger at the console and at a "test-audit.log" file. It then builds a
 * container holding only logging and the audit logger, and writes one create-success,
 * create-failure, update-success and delete-success event in turn. After each event it prints a
 * check line. CloseAndFlush at the end pushes any buffered file output before the provider is
 * disposed, and the results are checked by reading that output.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Predictor.Api.Services;
using Serilog;

namespace Predictor.Api.Tests;

/// <summary>
/// Simple test to verify the audit logging functionality works correctly
/// </summary>
public class AuditLoggingTest
{
    /// <summary>
    /// Log.Logger is set before AddSerilog is registered, so the logging provider the audit logger
    /// receives writes through this configuration.
    /// </summary>
    public static async Task TestAuditLogging()
    {
        // Configure Serilog for testing
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .MinimumLevel.Override("AuditLog", Serilog.Events.LogEventLevel.Information)
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.File("test-audit.log", 
                restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Information,
                rollingInterval: RollingInterval.Infinite,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();

        // Create service collection for dependency injection
        var services = new ServiceCollection();
        
        // Add logging
        services.AddLogging(builder => builder.AddSerilog());
        
        // Add audit logger
        services.AddScoped<IPlanManagementAuditLogger, PlanManagementAuditLogger>();
        
        // Build service provider
        var serviceProvider = services.BuildServiceProvider();
        
        // Get audit logger
        var auditLogger = serviceProvider.GetService<IPlanManagementAuditLogger>();
        
        Console.WriteLine("Testing Plan Management Audit Logging...");
        
        // Test successful create event
        var createSuccessEvent = new Predictor.Api.Events.CreatePlanSuccessEvent(
            username: "testuser@example.com",
            planId: 123,
            planName: "Test Prediction Plan",
            clientId: "test-client",
            endpointType: "API",
            remoteIp: "192.168.1.100");
            
        // Each write is awaited before the next one starts, so the events appear in the file in
        // the order written here.
        await auditLogger.LogEventAsync(createSuccessEvent);
        Console.WriteLine("✓ Logged successful plan creation");
        
        // Test failed create event
        var createFailureEvent = new Predictor.Api.Events.CreatePlanFailureEvent(
            username: "testuser@example.com",
            planName: "Failed Plan",
            errorMessage: "Validation failed: Plan name already exists",
            clientId: "test-client",
            endpointType: "UI",
            remoteIp: "192.168.1.100");
            
        // The failure event has no plan id, in the same way as the create-failure event built by
        // the plan wrapper.
        await auditLogger.LogEventAsync(createFailureEvent);
        Console.WriteLine("✓ Logged failed plan creation");
        
        // Test successful update event
        var updateSuccessEvent = new Predictor.Api.Events.UpdatePlanSuccessEvent(
            username: "admin@example.com",
            planId: 123,
            planName: "Updated Test Plan",
            changes: new[] { "Name changed from 'Test Plan' to 'Updated Test Plan'", "Description updated" },
            clientId: "admin-client",
            endpointType: "UI",
            remoteIp: "10.0.0.5");
            
        // The change list is passed in by hand in the same sentence form that the plan wrapper's
        // change detection produces.
        await auditLogger.LogEventAsync(updateSuccessEvent);
        Console.WriteLine("✓ Logged successful plan update");
        
        // Test successful delete event
        var deleteSuccessEvent = new Predictor.Api.Events.DeletePlanSuccessEvent(
            username: "admin@example.com",
            planId: 123,
            planName: "Updated Test Plan",
            clientId: "admin-client",
            endpointType: "API",
            remoteIp: "10.0.0.5");
            
        await auditLogger.LogEventAsync(deleteSuccessEvent);
        Console.WriteLine("✓ Logged successful plan deletion");
        
        // The printed messages only tell the person running it where to look; nothing here reads
        // the log back.
        Console.WriteLine("\nAudit logging test completed. Check console output and 'test-audit.log' file for results.");
        Console.WriteLine("The audit logs should contain structured JSON data for each event.");
        
        // Flush all logs
        Log.CloseAndFlush();
        
        // Dispose service provider
        serviceProvider.Dispose();
    }
}
