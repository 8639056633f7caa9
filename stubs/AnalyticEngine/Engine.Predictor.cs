// Stand-in for the remote analytic engine: the model input of a system and the solver. The solver
// is a plain one, with no queueing model: per system and step, the measured CPU and disk busy of
// the model input grow by the growth events (rates in percent) of the steps so far, and a workload's risk is the
// busiest of the two against its limit of 100 %.
using Newtonsoft.Json.Linq;

namespace AnalyticEngine;

public partial class Engine
{
    /// <summary>
    /// "get-model-input": the measured load of a system, its workloads (of the named workload set,
    /// else its first) sharing the CPU busy equally, and its disks.
    /// </summary>
    private JObject ModelInput(JObject parameters)
    {
        var name = (string)parameters["system"];
        var system = FindSystem(name);
        if (system is null)
            return UnknownObject(name);
        if (system.Load is null)
            return Error("NO_DATA", $"No measured load for '{name}'.");

        var set = (string)parameters["workloadSet"];
        var workloads = (set is not null && system.WorkloadSets.TryGetValue(set, out var named) ? named : system.WorkloadSets.Values.FirstOrDefault()) ?? [];
        return Ok(new JObject
        {
            ["system_definition"] = new JObject
            {
                ["name"] = system.Name,
                ["cpu_busy"] = system.Load.Cpu,
                ["workloads"] = new JArray(workloads.Select(x => new JObject { ["name"] = x, ["cpu_busy"] = Math.Round(system.Load.Cpu / workloads.Count, 2) })),
                ["disks"] = new JArray(system.Io.Where(x => x.Type == "disk").Select(x => new JObject { ["name"] = x.Name, ["busy"] = system.Load.Disk })),
            },
        });
    }

    /// <summary>
    /// The solver's answer to a solve request: a success result with every system's CPU, disk and
    /// workload figures for the baseline (step 0) and each step.
    /// </summary>
    public static JObject Solve(JObject request)
    {
        var steps = request["steps"] as JArray ?? [];
        var systems = new JArray();
        foreach (var system in request["systems"] as JArray ?? [])
        {
            var definition = system["abr"]?["system_definition"] as JObject ?? new JObject();
            var id = (string)definition["guid"];
            var workloads = (definition["workloads"] as JArray ?? []).Select(x => (Name: (string)x["name"], Busy: (decimal)x["cpu_busy"])).ToList();
            var disks = (definition["disks"] as JArray ?? []).Select(x => (Name: (string)x["name"], Busy: (decimal)x["busy"])).ToList();

            // Growth of each workload and of the disks, step by step.
            var factors = new List<Dictionary<string, decimal>> { workloads.ToDictionary(x => x.Name, _ => 1m) };
            var diskFactors = new List<decimal> { 1m };
            foreach (var step in steps)
            {
                var factor = new Dictionary<string, decimal>(factors[^1]);
                var diskFactor = diskFactors[^1];
                foreach (var growth in (step["events"] as JArray ?? []).Where(x => (string)x["type"] == "Growth" && Names(x, id)))
                {
                    var rate = 1 + (decimal)growth["growthRate"] / 100;
                    var named = (growth["workloads"] as JArray)?.Select(x => (string)x).ToList();
                    foreach (var workload in workloads.Where(x => named is null || named.Contains(x.Name)))
                        factor[workload.Name] *= rate;
                    diskFactor *= rate;
                }
                factors.Add(factor);
                diskFactors.Add(diskFactor);
            }

            var range = Enumerable.Range(0, factors.Count).ToList();
            decimal Cpu(int step) => workloads.Sum(x => x.Busy * factors[step][x.Name]);
            systems.Add(new JObject
            {
                ["Id"] = id,
                ["Name"] = (string)system["name"],
                ["CpuResults"] = new JObject
                {
                    ["Steps"] = new JArray(range.Select(s => new JObject
                    {
                        ["step"] = s,
                        ["Workloads"] = new JArray(workloads.Select(x => new JObject { ["Name"] = x.Name, ["Busy"] = Math.Round(x.Busy * factors[s][x.Name], 2) })),
                    })),
                },
                ["IoResults"] = new JArray(disks.Select(d => new JObject
                {
                    ["Name"] = d.Name,
                    ["Steps"] = new JArray(range.Select(s => new JObject { ["step"] = s, ["Busy"] = Math.Round(d.Busy * diskFactors[s], 2) })),
                })),
                ["WorkloadResults"] = new JArray(workloads.Select(x => new JObject
                {
                    ["Name"] = x.Name,
                    ["Projections"] = new JArray(range.Select(s => new JObject
                    {
                        ["step"] = s,
                        ["risk"] = Math.Round(Math.Max(Cpu(s), disks.Select(d => d.Busy * diskFactors[s]).DefaultIfEmpty(0).Max()) / 100, 2),
                        ["Throughput"] = Math.Round(factors[s][x.Name], 2),
                        ["responseBreakdown"] = new JArray(new JObject { ["Type"] = "Cpu", ["Service"] = Math.Round(x.Busy * factors[s][x.Name] / 100, 3), ["Delay"] = 0 }),
                    })),
                })),
            });
        }

        return new JObject { ["Status"] = "Success", ["TotalSteps"] = steps.Count + 1, ["Systems"] = systems, ["Notes"] = new JArray() };
    }

    /// <summary>
    /// A growth event without systems applies to every system.
    /// </summary>
    private static bool Names(JToken growth, string id) =>
        growth["systems"] is not JArray named || named.Any(x => (string)x["Guid"] == id || (string)x["guid"] == id);
}
