// Stand-in for the Hangfire.Console package (not served): the read side of the job console.
using Hangfire.Storage;

namespace Hangfire.Console.Monitoring;

public enum LineType
{
    Any,
    Text,
}

public class LineDto
{
    public DateTime Timestamp { get; set; }
}

public class TextLineDto : LineDto
{
    public string Text { get; set; }
}

public interface IConsoleApi : IDisposable
{
    /// <summary>
    /// The lines a job wrote from <paramref name="since"/> on, oldest first.
    /// </summary>
    IList<LineDto> GetLines(string jobId, DateTime since, LineType type = LineType.Any);
}

internal sealed class ConsoleApi(IStorageConnection connection) : IConsoleApi
{
    public IList<LineDto> GetLines(string jobId, DateTime since, LineType type = LineType.Any) =>
        connection.GetAllItemsFromSet(ConsoleExtensions.SetKey(jobId))
            .Select(Parse)
            .Where(x => x.Timestamp >= since.ToUniversalTime())
            .OrderBy(x => x.Timestamp)
            .Cast<LineDto>()
            .ToList();

    private static TextLineDto Parse(string entry)
    {
        var parts = entry.Split(':', 3);
        return new TextLineDto { Timestamp = new DateTime(long.Parse(parts[0]), DateTimeKind.Utc), Text = parts[2] };
    }

    public void Dispose() => connection.Dispose();
}
