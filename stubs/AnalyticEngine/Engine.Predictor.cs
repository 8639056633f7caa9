// Stand-in for the remote analytic engine: the model input of a system and the solver. The solver
// is a plain one, with no queueing model: per system and step, the measured CPU and disk busy of
// the model input grow by the growth events (rates in percent) of the steps so far, and a workload's risk is the
// busiest of the two against its limit of 100 %, past which the answer carries advice and a note.
using Newtonsoft.Json.Linq;

namespace AnalyticEngine;

public partial class Engine
{
    /// <summary>
    /// "get-model-input": the measured load of a system, its workloads (a host's VMs, else the
    /// named workload set, else its first) sharing the CPU busy equally, and its disks.
    /// </summary>
    private JObject ModelInput(JObject parameters)
    {
        var name = (string)parameters["system"];
        var system = FindSystem(name);
        if (system is null)
            return UnknownObject(name);
        if (system.Load is null)
            return Error("INVALID_REQUEST", $"No measured load for '{name}'.");

        var set = (string)parameters["workloadSet"];
        var vms = VmsOf(system).Select(x => x.Name).ToList();
        var workloads = vms.Count > 0 ? vms : (set is not null && system.WorkloadSets.TryGetValue(set, out var named) ? named : system.WorkloadSets.Values.FirstOrDefault()) ?? [];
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
    /// workload figures for the baseline (step 0) and each step. Where a device passes 100 % busy,
    /// the system's workloads carry capacity-exceeded advice from that step on, and a note names
    /// each such device.
    /// </summary>
    public static JObject Solve(JObject request)
    {
        var steps = request["steps"] as JArray ?? [];
        var systems = new JArray();
        var notes = new JArray();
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
            // The busy of the CPU and of each disk at each step; the busiest sets the risk.
            var devices = range.Select(s => (List<(string Name, decimal Busy)>)
                [("CPU", workloads.Sum(x => x.Busy * factors[s][x.Name])), .. disks.Select(d => (d.Name, d.Busy * diskFactors[s]))]).ToList();

            // The first step whose busiest device passes 100 %, with the devices past it.
            var exceeded = range.Select(s => (Step: s, Devices: devices[s].Where(x => x.Busy > 100).ToList())).FirstOrDefault(x => x.Devices.Count > 0);
            var advice = exceeded.Devices is null ? null : new JObject
            {
                ["AdviceCode"] = "CapacityExceeded", ["IssueStatus"] = "Bad", ["ProblemStep"] = exceeded.Step,
                ["Devices"] = new JArray(exceeded.Devices.Select(x => new JObject { ["Name"] = x.Name })),
            };
            foreach (var device in exceeded.Devices ?? [])
                notes.Add(new JObject
                {
                    ["Message"] = $"Capacity of {device.Name} on {(string)system["name"]} is exceeded at step {exceeded.Step}: {Math.Round(device.Busy, 2)} % busy.",
                    ["Severity"] = "Warning",
                });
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
                    ["Advice"] = advice,
                    ["Projections"] = new JArray(range.Select(s => new JObject
                    {
                        ["step"] = s,
                        ["risk"] = Math.Round(devices[s].Max(d => d.Busy) / 100, 2),
                        ["Throughput"] = Math.Round(factors[s][x.Name], 2),
                        ["responseBreakdown"] = new JArray(new JObject { ["Type"] = "Cpu", ["Service"] = Math.Round(x.Busy * factors[s][x.Name] / 100, 3), ["Delay"] = 0 }),
                    })),
                })),
            });
        }

        return new JObject { ["Status"] = "Success", ["TotalSteps"] = steps.Count + 1, ["Systems"] = systems, ["Notes"] = notes };
    }

    /// <summary>
    /// A growth event without systems applies to every system.
    /// </summary>
    private static bool Names(JToken growth, string id) =>
        growth["systems"] is not JArray named || named.Any(x => (string)x["Guid"] == id || (string)x["guid"] == id);
}
