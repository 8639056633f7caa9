using System;
using Amqp;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MqConnector.Configuration
{
  /// <summary>
  /// Hooks the connector into host lifetime events and routes broker client tracing to the
  /// application logger.
  /// </summary>
  public static class ApplicationBuilderExtensions
  {
    public static IApplicationBuilder UseMqConnector(this IApplicationBuilder builder)
    {
      if (builder == null) throw new ArgumentNullException(nameof(builder));

      var lifeTime = builder.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();

      // The session is resolved inside the callback, so it is created only once the application
      // has started, not when UseMqConnector runs. The open is waited for, so a failure reaches
      // the host, which logs it as an error starting the application.
      lifeTime.ApplicationStarted.Register(() =>
      {
        var session = builder.ApplicationServices.GetRequiredService<ISession>();
        session.OpenAsync().GetAwaiter().GetResult();
      });

      // On stop, the session is closed before the connection, each with a 60000 ms (one minute)
      // timeout.
      lifeTime.ApplicationStopping.Register(() =>
      {
        var session = builder.ApplicationServices.GetRequiredService<ISession>();
        session.CloseAsync(60000).GetAwaiter().GetResult();
        var connection = builder.ApplicationServices.GetRequiredService<IConnection>();
        connection.CloseAsync(60000).GetAwaiter().GetResult();
      });

      SetTraceLevel(builder.ApplicationServices.GetRequiredService<ILoggerFactory>().CreateLogger("Amqp"));

      return builder;
    }
    /// <summary>
    /// Checks run from Trace downward, so the most detailed level the "Amqp" logger allows wins.
    /// </summary>
    private static void SetTraceLevel(ILogger logger)
    {
      if (logger.IsEnabled(LogLevel.Trace))
      {
        Trace.TraceLevel = TraceLevel.Frame;
        Trace.TraceListener = (level, format, args) => logger.LogTrace(format, args);
      }
      else if (logger.IsEnabled(LogLevel.Debug))
      {
        Trace.TraceLevel = TraceLevel.Verbose;
        Trace.TraceListener = (level, format, args) => logger.LogDebug(format, args);
      }
      else if (logger.IsEnabled(LogLevel.Information))
      {
        Trace.TraceLevel = TraceLevel.Information;
        Trace.TraceListener = (level, format, args) => logger.LogInformation(format, args);
      }
      else if (logger.IsEnabled(LogLevel.Warning))
      {
        Trace.TraceLevel = TraceLevel.Warning;
        Trace.TraceListener = (level, format, args) => logger.LogWarning(format, args);
      }
      else if (logger.IsEnabled(LogLevel.Error) || logger.IsEnabled(LogLevel.Critical))
      {
        // Reached only when Warning is disabled; Error and Critical both map to error tracing.
        Trace.TraceLevel = TraceLevel.Error;
        Trace.TraceListener = (level, format, args) => logger.LogError(format, args);
      }
      else if (logger.IsEnabled(LogLevel.None))
      {
        Trace.TraceListener = null;
      }
    }
  }
}
