// Stand-in for the remote analytic engine: the KPI views (health, logs, thresholds, efficiency,
// pricing, chargeback, reclamation), computed from the per-system KPI rows of the data file.
// Paged views say their paging in the result name, "page:totalPages:lastPageSize" ("0:0:0" when empty).
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace AnalyticEngine;

public partial class Engine
{
    private JArray KpiSystems => (JArray)data.Kpi["Systems"];

    private JObject Kpi(string view, JObject inputs)
    {
        // Only the log view refuses an unknown group; the result views answer it with no rows.
        var group = (string)inputs["group-name"] ?? (string)inputs["group"] ?? (string)inputs["cost-center"];
        if (view == "KPI Get Logs By Group" && !data.Groups.Any(x => x.Name == group))
            return UnknownObject(group);

        var systems = KpiSystems.Cast<JObject>().ToList();
        return view switch
        {
            "KPI Get Thresholds" => Table(view, [("Type", "string"), ("Low", "double"), ("High", "double")],
                data.Kpi["Thresholds"]!.Select(x => new object[] { (string)x["Type"], (double)x["Low"], (double)x["High"] })),
            "KPI Get Logs By Group" => Table(view,
                [("Time", "long"), ("TimeStorage", "long"), ("Group", "string"), ("System", "string"), ("Message", "string"),
                 ("ComponentType", "string"), ("RunType", "string"), ("LogLevel", "string")],
                data.Kpi["Logs"]!.Where(x => (string)x["Group"] == group && (long)x["Time"] >= Long(inputs["time"]))
                    .Select(x => new object[] { (long)x["Time"], (long)x["TimeStorage"], (string)x["Group"], (string)x["System"],
                        (string)x["Message"], (string)x["ComponentType"], (string)x["RunType"], (string)x["LogLevel"] })),
            // Groups come back whole, with the paging in the name: the caller takes the page.
            "KPI Get Results By Group" => Paged(view, inputs,
                [("Group", "string"), ("CountAtRisk", "long"), ("CountUnHealthy", "long"), ("SystemsInGroup", "long"), ("SystemsAnalyzed", "long"), ("Time", "date")],
                systems.Where(x => Shown(x, inputs)).GroupBy(x => (string)x["Group"]).Where(x => Matches(x.Key, inputs)).OrderBy(x => x.Key)
                    .Select(x => new object[]
                    {
                        x.Key, x.Count(s => (string)s["Type"] == "AtRisk"), x.Count(s => (string)s["Type"] == "Unhealthy"),
                        data.Groups.FirstOrDefault(g => g.Name == x.Key)?.Systems.Count ?? x.Count(), x.Count(), x.Max(s => (long)s["TimePeakDailyMax"]),
                    }), slice: false),
            "KPI Get Results By System" => Paged(view, inputs,
                [("Group", "string"), ("System", "string"), ("Type", "string"), ("Component", "string"), ("Count", "long"),
                 ("Values", "string"), ("TimePeakDailyMax", "long"), ("GrowthRate", "double")],
                // An empty group name means every group.
                systems.Where(x => (string.IsNullOrEmpty(group) || (string)x["Group"] == group) && Shown(x, inputs) && Matches((string)x["System"], inputs))
                    .Select(x => new object[] { (string)x["Group"], (string)x["System"], (string)x["Type"], (string)x["Component"], (long)x["Count"],
                        (string)x["Values"], (long)x["TimePeakDailyMax"], (double)x["GrowthRate"] })),
            "KPI Get Efficiency Results By Group" => Paged(view, inputs,
                [("Group", "string"), ("HourlySavings", "double"), ("Module", "string"), ("PricingType", "string")],
                systems.GroupBy(x => (string)x["Group"]).Where(x => Matches(x.Key, inputs)).OrderBy(x => x.Key)
                    .Select(x => new object[] { x.Key, Math.Round(x.Sum(s => (double)s["Savings"]), 2), "Azure", PricingType(inputs) })),
            "KPI Get Efficiency Results By System" => Paged(view, inputs,
                [("System", "string"), ("CurrentInstance", "string"), ("RecommendedInstance", "string"), ("HourlySavings", "double"), ("Module", "string"), ("PricingType", "string")],
                systems.Where(x => (string)x["Group"] == group && Matches((string)x["System"], inputs))
                    .Select(x => new object[] { (string)x["System"], (string)x["Instance"], (string)x["Recommended"], (double)x["Savings"], "Azure", PricingType(inputs) })),
            "KPI Custom Pricing Undefined Get" => DefaultPricing(),
            "KPI Custom Pricing Undefined Update" => UpdateDefaultPricing(inputs),
            "KPI Custom Pricing Predefined Get" => InstancePricing(),
            "KPI Custom Pricing Predefined Update" or "KPI Custom Pricing Predefined Add" or "KPI Custom Pricing Predefined Delete" =>
                ChangeInstancePricing(view, inputs),
            "KPI Get Chargeback Results By Group" => Paged(view, inputs, [("Time", "date"), ("CostCenter", "string"), ("ChargebackCost", "double")],
                ChargebackByCostCenter(systems)),
            "KPI Get Chargeback Results Summary" => Table(view, [("Time", "date"), ("CostCenter", "string"), ("ChargebackCost", "double")],
                ChargebackByCostCenter(systems).OrderByDescending(x => (double)x[2]).Take((int)Long(inputs["top"], int.MaxValue))),
            "KPI Get Chargeback Results By System" => Paged(view, inputs,
                [("Time", "date"), ("CostCenter", "string"), ("Group", "string"), ("System", "string"), ("Module", "string"), ("Instance", "string"),
                 ("CpuConfiguration", "long"), ("MemoryConfiguration", "long"), ("CpuUtilization", "double"), ("HourlyCost", "double"),
                 ("ChargebackCost", "double"), ("ChargeBackType", "string"), ("ChargeBackHours", "long"), ("IntervalHours", "long"), ("IntervalName", "string")],
                systems.Where(x => (string)x["CostCenter"] == group).Select(x => new object[]
                {
                    MonthStart(), (string)x["CostCenter"], (string)x["Group"], (string)x["System"], "Azure", (string)x["Instance"], (long)x["Cpu"], (long)x["Memory"],
                    (double)x["Utilization"], (double)x["HourlyCost"], Math.Round((double)x["HourlyCost"] * 720, 2), "OnDemand", 720, 720, "Last 30 Days",
                })),
            "KPI Get Reclamation Results By Group" => Paged(view, inputs, [("Group", "string"), ("Total", "long"), ("UnUsed", "long")],
                systems.GroupBy(x => (string)x["Group"]).OrderBy(x => x.Key).Select(x => new object[] { x.Key, x.Count(), x.Count(Reclaimable) })),
            "KPI Get Reclamation Results By System" => Paged(view, inputs,
                [("Time", "date"), ("Group", "string"), ("System", "string"), ("Platform", "string"), ("CpuConfiguration", "long"),
                 ("MemoryConfiguration", "long"), ("ReclamationType", "string"), ("IntervalHours", "long"), ("IntervalName", "string")],
                systems.Where(x => (string)x["Group"] == group && Reclaimable(x)).Select(x => new object[]
                {
                    MonthStart(), group, (string)x["System"], FindSystem((string)x["System"])?.Platform, (long)x["Cpu"], (long)x["Memory"],
                    (string)x["Reclamation"], 720, "Last 30 Days",
                })),
            "KPI Get Reclamation Results By Top" => Table(view, [("Group", "string"), ("UnUsed", "long")],
                systems.GroupBy(x => (string)x["Group"]).Select(x => new object[] { x.Key, x.Count(Reclaimable) })
                    .OrderByDescending(x => (int)x[1]).Take((int)Long(inputs["top"], int.MaxValue))),
            "KPI Get Reclamation Results By Total" => Table(view, [("Total", "long"), ("UnUsed", "long")],
                [[systems.Count, systems.Count(Reclaimable)]]),
            _ => Error("INVALID_REQUEST", $"Unknown view '{view}'."),
        };
    }

    private static bool Reclaimable(JToken system) => (string)system["Reclamation"] != "None";

    /// <summary>
    /// A system row passes the display filter when its health type is listed ("OK,Unhealthy" …).
    /// </summary>
    private static bool Shown(JToken system, JObject inputs)
    {
        var filter = ((string)inputs["display-filter"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return filter.Length == 0 || filter.Contains((string)system["Type"], StringComparer.OrdinalIgnoreCase);
    }

    private static bool Matches(string name, JObject inputs) =>
        string.IsNullOrEmpty((string)inputs["filter"]) || name.Contains((string)inputs["filter"], StringComparison.OrdinalIgnoreCase);

    private static string PricingType(JObject inputs) =>
        string.Equals((string)inputs["display-filter"], "Reserved", StringComparison.OrdinalIgnoreCase) ? "Reserved" : "OnDemand";

    private IEnumerable<object[]> ChargebackByCostCenter(IEnumerable<JObject> systems) =>
        systems.GroupBy(x => (string)x["CostCenter"]).OrderBy(x => x.Key)
            .Select(x => new object[] { MonthStart(), x.Key, Math.Round(x.Sum(s => (double)s["HourlyCost"]) * 720, 2) });

    private static long MonthStart()
    {
        var now = DateTimeOffset.UtcNow;
        return new DateTimeOffset(now.Year, now.Month, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
    }

    private static long Long(JToken value, long otherwise = 0) =>
        long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : otherwise;

    private static double Number(JToken value) =>
        double.Parse((string)value ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// One page of the rows, by "page-number" and "page-size".
    /// </summary>
    private static JObject Paged(string view, JObject inputs, (string, string)[] columns, IEnumerable<object[]> rows, bool slice = true)
    {
        var all = rows.ToList();
        var size = (int)Math.Max(1, Long(inputs["page-size"], 10));
        var page = (int)Math.Max(1, Long(inputs["page-number"], 1));
        var pages = (all.Count + size - 1) / size;
        var result = Table(view, columns, slice ? all.Skip((page - 1) * size).Take(size) : all);
        // No rows: no page number and no total pages, which the caller's parser reads as empty.
        result["Result"]!["name"] = all.Count == 0 ? "0:0:0" : $"{page}:{pages}:{all.Count - (pages - 1) * size}";
        return result;
    }

    private JObject DefaultPricing() =>
        Table("KPI Custom Pricing Undefined Get",
            [("Time", "long"), ("Id", "long"), ("Label", "string"), ("CustomProviderType", "string"), ("PricePerCPU", "double"), ("PricePerMemoryGB", "double")],
            data.Kpi["DefaultPricing"]!.Select(x => new object[]
                { MonthStart(), (long)x["Id"], (string)x["Label"], (string)x["CustomProviderType"], (double)x["PricePerCPU"], (double)x["PricePerMemoryGB"] }));

    /// <summary>
    /// Changes the default price of the label; an unknown label changes nothing and answers no rows.
    /// </summary>
    private JObject UpdateDefaultPricing(JObject inputs)
    {
        var row = data.Kpi["DefaultPricing"]!.FirstOrDefault(x => (string)x["Label"] == (string)inputs["Label"]);
        if (row == null)
            return Table("KPI Custom Pricing Undefined Update", [("Id", "long")], []);

        row["PricePerCPU"] = Number(inputs["PricePerCPU"]);
        row["PricePerMemoryGB"] = Number(inputs["PricePerMemoryGB"]);
        return DefaultPricing();
    }

    private JObject InstancePricing() =>
        Table("KPI Custom Pricing Predefined Get",
            [("Time", "long"), ("Id", "long"), ("Label", "string"), ("CustomProviderType", "string"), ("Available", "boolean"),
             ("CPUNumber", "long"), ("MemoryNumber", "long"), ("Price", "double")],
            data.Kpi["InstancePricing"]!.Select(x => new object[]
            {
                MonthStart(), (long)x["Id"], (string)x["Label"], (string)x["CustomProviderType"], (bool)x["Available"],
                (long)x["CPUNumber"], (long)x["MemoryNumber"], (double)x["Price"],
            }));

    /// <summary>
    /// Adds, changes or deletes an instance price; a change of an unknown id answers no rows.
    /// </summary>
    private JObject ChangeInstancePricing(string view, JObject inputs)
    {
        var prices = (JArray)data.Kpi["InstancePricing"];
        var row = view.EndsWith("Add")
            ? new JObject { ["Id"] = prices.Select(x => (long)x["Id"]).DefaultIfEmpty().Max() + 1 }
            : prices.FirstOrDefault(x => (long)x["Id"] == Long(inputs["Id"])) as JObject;
        if (row == null)
            return Table(view, [("Id", "long")], []);

        if (view.EndsWith("Delete"))
        {
            prices.Remove(row);
            return InstancePricing();
        }

        row["Label"] = (string)inputs["Label"];
        row["CustomProviderType"] = (string)inputs["Provider Type"];
        row["Available"] = bool.TryParse((string)inputs["Available"], out var available) && available;
        row["CPUNumber"] = Long(inputs["Cpu Number"]);
        row["MemoryNumber"] = Long(inputs["Memory Number"]);
        row["Price"] = Number(inputs["Price"]);
        if (view.EndsWith("Add"))
            prices.Add(row);
        return InstancePricing();
    }
}
