// Stand-in for the Syslog.Framework.Logging package (not served): a logger provider that sends each
// log line as a syslog datagram (RFC 5424 header) over UDP to the configured host and port.
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Syslog.Framework.Logging;

public enum FacilityType
{
    Kern = 0, User = 1, Mail = 2, Daemon = 3, Auth = 4, Syslog = 5, Lpr = 6, News = 7, Uucp = 8, Cron = 9, AuthPriv = 10,
    Local0 = 16, Local1 = 17, Local2 = 18, Local3 = 19, Local4 = 20, Local5 = 21, Local6 = 22, Local7 = 23,
}

/// <summary>Where the log lines go.</summary>
public class SyslogLoggerSettings
{
    public string ServerHost { get; set; } = "127.0.0.1";
    public int ServerPort { get; set; } = 514;
    public FacilityType FacilityType { get; set; } = FacilityType.Local0;
}

public class SyslogLoggerProvider(SyslogLoggerSettings settings, string hostName, LogLevel logLevel) : ILoggerProvider
{
    private readonly UdpClient _client = new();

    public ILogger CreateLogger(string categoryName) => new SyslogLogger(this, categoryName);

    public void Dispose() => _client.Dispose();

    private void Send(LogLevel level, string category, string message)
    {
        var severity = level switch
        {
            LogLevel.Critical => 2, LogLevel.Error => 3, LogLevel.Warning => 4, LogLevel.Information => 6, _ => 7,
        };
        var line = $"<{(int)settings.FacilityType * 8 + severity}>1 {DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {hostName} {category} {Environment.ProcessId} - - {message}";
        var bytes = Encoding.UTF8.GetBytes(line);
        _client.Send(bytes, bytes.Length, settings.ServerHost, settings.ServerPort);
    }

    private sealed class SyslogLogger(SyslogLoggerProvider provider, string category) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel level) => level != LogLevel.None && level >= provider._logLevel;

        public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (IsEnabled(level))
                provider.Send(level, category, formatter(state, exception) + (exception == null ? string.Empty : " " + exception));
        }
    }

    private readonly LogLevel _logLevel = logLevel;
}
