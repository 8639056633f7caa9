// Stand-in for the remote analytic engine: the metric views. Series are computed from each metric's
// base and amplitude over the requested interval and interval size, per system and resource.
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalyticEngine;

public partial class Engine
{
    private JObject MetricSupport(string name)
    {
        var system = FindSystem(name);
        if (system == null)
            return UnknownObject(name);

        return Table("Get Metric Support",
            [("Display Name", "string"), ("Name", "string"), ("Path", "string"), ("Description", "string"), ("Metric Group", "string"),
             ("Cacheable", "boolean"), ("Data Type", "string"), ("Units", "string"), ("Interval Dependent", "boolean")],
            MetricsOf(system).Select(x => new object[]
            {
                x.DisplayName, x.Name, $"/{x.Group}/{x.Name}", $"{x.DisplayName} of the system.", x.Group, true,
                x.Kind switch { "Resource" => "class com.sl.surveyor.data.SeriesArray", "Table" => "TableData", _ => "Double" },
                x.Units, x.Kind != "Table",
            }));
    }

    private IEnumerable<MetricData> MetricsOf(SystemData system) => system.PmSupported ? data.Metrics : [];

    private MetricData FindMetric(SystemData system, string group, string name) =>
        MetricsOf(system).FirstOrDefault(x => x.Group.Equals(group ?? "", StringComparison.OrdinalIgnoreCase)
                                              && x.Name.Equals(name ?? "", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The system and metric that the inputs name, or the error answer for the first that is unknown.
    /// </summary>
    private (SystemData System, MetricData Metric, JObject Unknown) FindInputMetric(JObject inputs)
    {
        var system = FindSystem((string)inputs["system"]);
        if (system == null)
            return (null, null, UnknownObject((string)inputs["system"]));
        var metric = FindMetric(system, (string)inputs["metric-group"], (string)inputs["metric-name"]);
        return metric == null
            ? (system, null, UnknownObject($"{inputs["metric-group"]}/{inputs["metric-name"]}"))
            : (system, metric, null);
    }

    /// <summary>
    /// "Get System Data By Group": a metric's values over the interval, one row per step of the
    /// interval size ("summary", seconds); resources and table rows ranked by their mean, "top" or
    /// "bottom", "count" of them.
    /// </summary>
    private JObject MetricValues(JObject inputs)
    {
        var (system, metric, unknown) = FindInputMetric(inputs);
        if (unknown != null)
            return unknown;

        var (start, end) = Interval(inputs["interval"]);
        var step = long.TryParse((string)inputs["summary"], out var seconds) && seconds > 0 ? seconds * 1000 : 300_000;
        step = Math.Max(step, (end - start) / 1000);
        var times = new List<long>();
        for (var t = start - start % step; t <= end; t += step)
            if (t >= start)
                times.Add(t);

        var count = int.TryParse((string)inputs["count"], out var c) ? c : int.MaxValue;
        var filter = (string)inputs["resource-filter"];
        var ranked = metric.Resources
            .Where(x => string.IsNullOrEmpty(filter) || x.Equals(filter, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => times.Count == 0 ? 0 : times.Average(t => Value(system, metric, x, t)))
            .ToList();
        if ((string)inputs["location"] != "bottom")
            ranked.Reverse();
        var resources = ranked.Take(count).ToList();

        var (columns, rows, dataType) = metric.Kind switch
        {
            "Resource" => (new[] { ("Date", "date") }.Concat(resources.Select(x => (x, "double"))).ToArray(),
                times.Select(t => new object[] { t }.Concat(resources.Select(x => (object)Value(system, metric, x, t))).ToArray()),
                "SeriesArray"),
            "Table" => (new[] { ("Name", "string"), ("Value", "double"), ("Date", "date") },
                resources.Select(x => new object[] { x, Value(system, metric, x, end), end }),
                "TableData"),
            _ => (new[] { ("Date", "date"), (metric.Name, "double") },
                times.Select(t => new object[] { t, Value(system, metric, null, t) }),
                "Double"),
        };

        var result = Table(metric.Name, columns, rows);
        result["Result"]!["metric"] = new JObject { ["path"] = $"/{metric.Group}/{metric.Name}", ["type"] = metric.Kind, ["data-type"] = dataType };
        result["Result"]!["interval"] = new JObject { ["start"] = start, ["end"] = end };
        result["Result"]!["Units"] = metric.Units;
        return result;
    }

    private JObject MetricResources(JObject inputs)
    {
        var (_, metric, unknown) = FindInputMetric(inputs);
        if (unknown != null)
            return unknown;

        return Table("Get System Resources", [("Resources", "string")], [[string.Join(",", metric.Resources)]]);
    }

    /// <summary>
    /// What each metric group of the system has been collected at, over the last week.
    /// </summary>
    private JObject DataAvailability(string name)
    {
        var system = FindSystem(name);
        if (system == null)
            return UnknownObject(name);

        var end = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var start = end - 7 * 86_400_000L;
        var groups = MetricsOf(system).Select(x => x.Group).Distinct().Select(group => new
        {
            Group = group,
            CollectionRate = new { start, end, Interval = 300 },
            Intervals = data.PointSizes.Select(x => x.Value).Distinct().Select(size => new { start, end, Interval = size }),
        }).ToList();

        return Ok(new JObject
        {
            ["Head"] = $"Data availability of {system.Name}",
            ["Body"] = JsonConvert.SerializeObject(new { Count = groups.Count, Data = groups }),
        });
    }

    /// <summary>
    /// The hours of the last day for which high-resolution data was kept.
    /// </summary>
    private JObject HighResolutionCalendar(SystemData system, string metric)
    {
        var hour = 3_600_000L;
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / hour * hour;
        var result = Table(metric, [("Time", "date")],
            system.PmSupported ? Enumerable.Range(0, 24).Select(i => new object[] { now - i * hour }) : []);
        // A system without performance data has no calendar: its reply is not table data.
        result["Result"]!["metric"] = new JObject { ["path"] = metric, ["type"] = "Table", ["data-type"] = system.PmSupported ? "TableData" : "Double" };
        result["Result"]!["interval"] = new JObject { ["start"] = now - 23 * hour, ["end"] = now };
        return result;
    }

    private static double Value(SystemData system, MetricData metric, string resource, long time)
    {
        var phase = (uint)$"{system.Name}/{metric.Group}/{metric.Name}/{resource}".Aggregate(17, (h, ch) => h * 31 + ch) % 1000 / 1000.0;
        var angle = 2 * Math.PI * (time / 86_400_000.0 + phase);
        return Math.Round(Math.Max(0, metric.Base + metric.Amplitude * Math.Sin(angle)), 2);
    }

    /// <summary>
    /// The period that stands for a system's or group's load: the last day of the interval (or the
    /// whole interval when it is shorter), for a system or group that the data holds.
    /// </summary>
    private static JObject RepresentativeTime(string name, bool known, JToken interval)
    {
        if (!known)
            return UnknownObject(name);
        var (start, end) = Interval(interval);
        return Table("Representative Time", [("Start Time", "date"), ("End Time", "date")], [[Math.Max(start, end - 86_400_000L), end]]);
    }

    /// <summary>
    /// An interval given as {start, end} (milliseconds) or by name ("Last 7 Days", "Last 24 Hours" …).
    /// </summary>
    private static (long Start, long End) Interval(JToken interval)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        if (interval is JObject range)
            return ((long)range["start"], (long)range["end"]);

        var match = Regex.Match((string)interval ?? "", @"Last\s+(\d+)\s+(Minute|Hour|Day|Week)", RegexOptions.IgnoreCase);
        var unit = !match.Success ? 86_400_000L : match.Groups[2].Value.ToLowerInvariant() switch
        {
            "minute" => 60_000L,
            "hour" => 3_600_000L,
            "day" => 86_400_000L,
            _ => 604_800_000L,
        };
        return (now - (match.Success ? long.Parse(match.Groups[1].Value) : 1) * unit, now);
    }
}
