// Stand-in for the Hangfire.Console package (not served): the members that the project calls.
// Lines written by a running job are kept in the job storage, in a set per job, and read back by
// the monitoring API.
using Hangfire.Console.Monitoring;
using Hangfire.Server;
using Hangfire.Storage;

namespace Hangfire.Console;

public static class ConsoleExtensions
{
    private static volatile bool _enabled;
    private static long _sequence;

    internal static string SetKey(string jobId) => "console:" + jobId;

    /// <summary>
    /// Turns the console on: from now on, lines that jobs write are stored.
    /// </summary>
    public static IGlobalConfiguration UseConsole(this IGlobalConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _enabled = true;
        return configuration;
    }

    /// <summary>
    /// Stores one line of the running job's console, stamped with the current time.
    /// </summary>
    public static void WriteLine(this PerformContext context, string value)
    {
        ArgumentNullException.ThrowIfNull(context);
        if (!_enabled)
            return;

        var line = new TextLineDto { Text = value ?? string.Empty, Timestamp = DateTime.UtcNow };
        // The sequence keeps two equal lines apart in the set and orders lines of the same instant.
        var entry = $"{line.Timestamp.Ticks:D19}:{Interlocked.Increment(ref _sequence):D19}:{line.Text}";
        using var transaction = context.Connection.CreateWriteTransaction();
        transaction.AddToSet(SetKey(context.BackgroundJob.Id), entry, line.Timestamp.Ticks);
        transaction.Commit();
    }

    public static IConsoleApi GetConsoleApi(this JobStorage storage)
    {
        ArgumentNullException.ThrowIfNull(storage);
        return new ConsoleApi(storage.GetConnection());
    }
}
