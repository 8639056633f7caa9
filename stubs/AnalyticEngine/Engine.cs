// Stand-in for the remote analytic engine: answers each request from the data file, by the
// request's inputs, in the reply envelope that the API server's services parse.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalyticEngine;

public partial class Engine(EngineSettings settings, EngineData data)
{
    private readonly object _lock = new();
    private readonly DateTimeOffset _started = DateTimeOffset.UtcNow;
    private DateTimeOffset _lastRestore = DateTimeOffset.UtcNow;

    /// <summary>
    /// The replies to one request: one from the first host on the request queue, one from each host
    /// on the control topic, none elsewhere.
    /// </summary>
    public IEnumerable<string> Handle(string address, string body)
    {
        var request = JObject.Parse(body);
        var name = (string)request["request"];
        var parameters = request["requestParams"] as JObject ?? new JObject();

        if (address == settings.ControlTopic)
            return settings.Hosts.Select((host, index) => Reply(host, HandleControl(name, parameters, host, index))).ToList();

        if (address == settings.SolverQueue)
            return [Solve(request).ToString(Formatting.None)];

        if (address == settings.RequestQueue)
            return [Reply(settings.Hosts.FirstOrDefault() ?? "engine", HandleRequest(name, parameters))];

        // Nothing consumes other addresses.
        return [];
    }

    private JObject HandleRequest(string name, JObject parameters) => name switch
    {
        "get-model-input" => ModelInput(parameters),
        "execute-script" => ExecuteScript((string)parameters["view"], parameters["inputs"] as JObject ?? new JObject()),
        "get-groups" => Ok(JArray.FromObject(data.Groups
            .Where(x => x.Parent == ((string)parameters["from"] ?? ""))
            .Select(x => new { x.Name, x.Id, Contents = new { System = x.Systems } }))),
        _ => Error("INVALID_REQUEST", $"Unknown request '{name}'."),
    };

    private JObject ExecuteScript(string view, JObject inputs)
    {
        lock (_lock)
        {
            return view switch
            {
                "System Attributes" => Table(view,
                    [("Name", "string"), ("Environment", "string"), ("System Type", "string"), ("CP Supported", "boolean"),
                     ("PM Supported", "boolean"), ("Guid", "string"), ("Extended Properties", "string")],
                    data.Systems.Select(x => new object[] { x.Name, x.Environment, x.Platform, x.CpSupported, x.PmSupported, x.Guid, x.ExtendedProperties })),
                "Get WLVM Data" => Workloads((string)inputs["system"]),
                "License Key Count" => Table(view, [("SystemCount", "long"), ("LimitCount", "long")],
                    [[data.Systems.Count, data.License.LimitCount]]),
                // A licence server stand-in refuses every key.
                "Set License" => Table(view, [("Status", "string"), ("Expires", "date")],
                    [["The license key is not valid.", null]]),
                "VMware VirtualMachine Properties" => VmSettings((string)inputs["object"]),
                "Datasource Point Sizes" => Table(view, [("Module", "string"), ("Name", "string"), ("Value", "long"), ("Interval", "long")],
                    data.PointSizes.Select(x => new object[] { x.Module, x.Name, x.Value, x.Interval })),
                "Get System Data" => SystemData((string)inputs["object"], (string)inputs["metric"], inputs),
                "Get Metric Support" => MetricSupport((string)inputs["object"]),
                "Get System Data By Group" => MetricValues(inputs),
                "Get System Resources" => MetricResources(inputs),
                "Data Availability" => DataAvailability((string)inputs["system"]),
                "Select Representative Time" => RepresentativeTime((string)inputs["object"], FindSystem((string)inputs["object"]) is not null, inputs["interval"]),
                "Select Representative Time By Group" => RepresentativeTime((string)inputs["group"], data.Groups.Any(x => x.Name == (string)inputs["group"]), inputs["interval"]),
                "Discover CPU Types" => Discovered((string)inputs["object"], x => x.Cpu is null ? [] :
                    [[x.Cpu.Model, x.Cpu.Type, x.Cpu.Speed, x.Cpu.Chips, x.Cpu.Cores, x.Cpu.Multithreading]],
                    ("Model", "string"), ("Type", "string"), ("Speed", "string"), ("Chips", "long"), ("Cores", "long"), ("Multithreading", "string")),
                "Discover IO Types" => Discovered((string)inputs["object"], x => x.Io.Select(d => new object[] { d.Name, d.Type, d.Vendor, d.Product, d.Path }),
                    ("Name", "string"), ("Type", "string"), ("Vendor", "string"), ("Product", "string"), ("Path", "string")),
                // The instance type of each cloud instance, of Azure or else of Amazon.
                "Azure Properties" or "Amazon Properties" => Table(view, [("Name", "string"), ("Type", "string")],
                    data.Systems.Where(x => x.Environment == "Instance" && x.Properties.ContainsKey("Instance Type")
                                            && x.Platform.StartsWith("azure", StringComparison.OrdinalIgnoreCase) == (view == "Azure Properties"))
                        .Select(x => new object[] { x.Name, x.Properties["Instance Type"] })),
                _ when view?.StartsWith("KPI ") == true => Kpi(view, inputs),
                _ => Error("INVALID_REQUEST", $"Unknown view '{view}'."),
            };
        }
    }

    /// <summary>
    /// What discovery found on a system, one row per item.
    /// </summary>
    private JObject Discovered(string name, Func<SystemData, IEnumerable<object[]>> rows, params (string Name, string Type)[] columns)
    {
        var system = FindSystem(name);
        return system is null ? UnknownObject(name) : Table("Discovered", columns, rows(system));
    }

    private JObject Workloads(string name)
    {
        var system = FindSystem(name);
        if (system == null)
            return UnknownObject(name);

        // A host or a VM answers with its VM rows; other systems with their workloads.
        var vms = VmsOf(system);
        if (vms.Count > 0)
            return Table("Get WLVM Data", [("System", "string"), ("VM", "string")], vms.Select(x => new object[] { x.Parent, x.Name }));

        return Table("Get WLVM Data", [("Workload_Set", "string"), ("Workload", "string")],
            system.WorkloadSets.SelectMany(set => set.Value.Select(workload => new object[] { set.Key, workload })));
    }

    /// <summary>
    /// The VMs that stand for a host's or a VM's workloads.
    /// </summary>
    private List<SystemData> VmsOf(SystemData system) =>
        data.Systems.Where(x => x.Environment == "Vm" && (x.Parent == system.Name || x == system)).ToList();

    private JObject VmSettings(string name)
    {
        var system = FindSystem(name);
        if (system?.VmSettings == null)
            return UnknownObject(name);

        var s = system.VmSettings;
        return Table("VMware VirtualMachine Properties",
            [("CpuCount", "long"), ("CpuLimit", "long"), ("CpuReservation", "long"), ("CpuShares", "long")],
            [[s.CpuCount, s.CpuLimit, s.CpuReservation, s.CpuShares]]);
    }

    private JObject SystemData(string name, string metric, JObject inputs)
    {
        var system = FindSystem(name);
        if (system == null)
            return UnknownObject(name);

        return metric switch
        {
            "/Performance Monitor/System Attributes" => Table(metric, [("Label", "string"), ("Value", "string")],
                system.Properties.Select(x => new object[] { x.Key, x.Value })),
            "/Config/Hosts" => Table(metric, [("Name", "string")],
                data.Systems.Where(x => x.Parent == system.Name && x.Environment != "Vm").Select(x => new object[] { x.Name })),
            "/Performance Monitor/High Resolution Calendar" => HighResolutionCalendar(system, metric),
            // The predictor's model metrics, "/Model/<group>/<display name>", are the same series; the
            // predictor sends the interval size as "summary-type".
            _ when data.Metrics.FirstOrDefault(x => metric == $"/Model/{x.Group}/{x.DisplayName}") is { } model => MetricValues(new JObject
            {
                ["system"] = system.Name, ["metric-group"] = model.Group, ["metric-name"] = model.Name,
                ["interval"] = inputs["interval"], ["summary"] = inputs["summary-type"], ["count"] = inputs["count"], ["location"] = inputs["location"],
            }),
            _ => UnknownObject(metric),
        };
    }

    private JObject HandleControl(string name, JObject parameters, string host, int index)
    {
        lock (_lock)
        {
            switch (name)
            {
                case "get-status":
                    return Ok(JObject.FromObject(new
                    {
                        Host = host,
                        AdminUrl = $"http://{host}/admin",
                        DashboardsUrl = $"http://{host}/dashboards",
                        IsLeader = index == 0,
                        IsSecondary = index != 0,
                        DataSources = data.DataSources.Select(x => new { x.Name, x.Module, x.ObjectsCount, x.Status }),
                    }));
                case "get-service-status":
                    var status = Table("service-status",
                        [("Host", "string"), ("IsPrimary", "boolean"), ("DateCreated", "date"), ("DateLastUpdated", "date"),
                         ("DateLastHeartBeat", "date"), ("IsReadyForUpdates", "boolean"), ("DisabledQueues", "list")],
                        settings.Hosts.Select((h, i) => new object[]
                        {
                            h, i == 0, _started.ToUnixTimeMilliseconds(), _lastRestore.ToUnixTimeMilliseconds(),
                            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), true, "[]"
                        }));
                    status["service-node"] = index == 0 ? "Primary" : "Secondary";
                    return status;
                case "set-service-restore":
                    _lastRestore = DateTimeOffset.UtcNow;
                    return new JObject { ["Status"] = "OK", ["service-node"] = index == 0 ? "Primary" : "Secondary" };
                case "execute-script" when (string)parameters["view"] == "Datasource Management":
                    return RefreshDataSource((string)parameters["inputs"]?["datasource"]);
                default:
                    return Error("INVALID_REQUEST", $"Unknown control request '{name}'.");
            }
        }
    }

    /// <summary>
    /// Refreshes one data source, or every one for an empty name.
    /// </summary>
    private JObject RefreshDataSource(string name)
    {
        var sources = data.DataSources.Where(x => string.IsNullOrEmpty(name) || x.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var source in sources)
            source.LastRefreshed = DateTimeOffset.UtcNow;

        return Table("Datasource Management", [("Datasource", "string"), ("Action", "string")],
            sources.Count > 0
                ? sources.Select(x => new object[] { x.Name, "Refreshed" })
                : [[name, "UnKnown"]]);
    }

    private SystemData FindSystem(string name) =>
        data.Systems.FirstOrDefault(x => x.Name.Equals(name ?? "", StringComparison.OrdinalIgnoreCase));

    public static JObject Table(string name, (string Name, string Type)[] columns, IEnumerable<object[]> rows) =>
        Ok(new JObject
        {
            ["name"] = name,
            ["cols"] = JArray.FromObject(columns.Select(x => new { x.Name, x.Type })),
            ["Rows"] = JArray.FromObject(rows.ToList()),
        });

    public static JObject Ok(JToken result) => new() { ["Status"] = "OK", ["Result"] = result };

    public static JObject UnknownObject(string name) => Error("UNKNOWN_OBJECT", $"Unknown object '{name}'.");

    public static JObject Error(string status, string message) =>
        new() { ["Status"] = status, ["error_message"] = message, ["Logs"] = new JObject { ["Error"] = new JArray(message) } };

    private static string Reply(string host, JObject reply)
    {
        reply["Host"] = host;
        reply["Logs"] ??= new JObject { ["Error"] = new JArray() };
        return reply.ToString(Formatting.None);
    }
}
