/*
 * Exercises the planning API end to end through the shared running server. It covers hardware
 * catalogue entries, system profiles, calibration settings, plans with their events, solving a
 * plan as a job and reading its results, demands, catalogue upload and import, and jobs run by
 * name. Bodies are anonymous objects serialised to JSON, and answers are read as JSON tokens
 * through the host's helpers, which send a full-access token and assert success. Names carry a
 * GUID-derived suffix so that entries from tests sharing one database do not collide. CreatedAsync
 * checks creations for a 201 reply and its Location header, and ReadShared reads audit files that
 * the server may still hold open.
 */
using System.Net;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The jobs of /api/plans, through the running API server.
/// </summary>
[Collection("ApiServer")]
public class PlansApiTests(ApiServerHost host)
{
    [Fact]
    public async Task HardwareCataloguesProfilesAndSettings()
    {
        // The CPU goes through a full round trip: it is created, its relativePerformance is
        // changed in the returned object and sent back with PUT, and then it is deleted. The 404
        // afterwards shows the delete took effect.
        var cpu = await host.GetJsonAsync("/api/plans/Hardware/Cpu", HttpMethod.Post,
            new { name = "Test CPU " + Guid.NewGuid().ToString("N")[..8], totalCores = 8, threadsPerCore = 2, relativePerformance = 1.1, mHz = 2600, platform = "Linux", speedupFactors = new[] { 1.0, 1.2 } });
        var id = (long)cpu["id"];
        cpu["relativePerformance"] = 1.2;
        Assert.Equal(1.2m, (decimal)(await host.GetJsonAsync($"/api/plans/Hardware/Cpu/{id}", HttpMethod.Put, cpu))["relativePerformance"]);
        await host.GetJsonAsync($"/api/plans/Hardware/Cpu/{id}", HttpMethod.Delete);
        Assert.Equal(HttpStatusCode.NotFound, await host.StatusAsync(HttpMethod.Get, $"/api/plans/Hardware/Cpu/{id}"));
        var suffix = Guid.NewGuid().ToString("N")[..8];
        // Controllers, disks and instances share one round trip of create, read back by id, and
        // delete. Each body carries the fields its kind needs.
        foreach (var (kind, body) in new (string, object)[]
        {
            ("Controllers", new { name = "Test controller " + suffix, overhead = 0.04, transferRate = 1500, platform = "All" }),
            ("Disks", new { name = "Test disk " + suffix, platform = "All", seekTime = 0.2, transferRate = 400, rotational = false }),
            ("Instances", new { name = "Test instance " + suffix, platform = "Azure", vCpus = 4, threadsPerCore = 2, transferRate = 500, relativePerformance = 1, memory = 16, speedupFactors = new[] { 1.0, 1.3 } }),
        })
        {
            var created = await host.GetJsonAsync($"/api/plans/Hardware/{kind}", HttpMethod.Post, body);
            Assert.Equal((string)created["name"], (string)(await host.GetJsonAsync($"/api/plans/Hardware/{kind}/{(long)created["id"]}"))["name"]);
            await host.GetJsonAsync($"/api/plans/Hardware/{kind}/{(long)created["id"]}", HttpMethod.Delete);
        }

        var db01 = await host.SystemIdAsync("db01");
        // Assign builds db01's profile. The entries it must pick are checked below: Generic Xeon
        // 2.4 for the CPU and a single Generic SAS 12G controller.
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Assign", HttpMethod.Post);
        Assert.Equal("Generic Xeon 2.4", (string)(await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile"))["cpu"]["definition"]["name"]);
        Assert.Contains(await host.GetJsonAsync("/api/plans/SystemProfiles"), x => (string)x["name"] == "db01");
        // The settings are read, one field is changed, the whole object is sent back, and a fresh
        // read must show 12.
        var calibration = await host.GetJsonAsync("/api/plans/Settings/Calibration");
        calibration["maxNumberOfIterations"] = 12;
        await host.GetJsonAsync("/api/plans/Settings/Calibration", HttpMethod.Put, calibration);
        Assert.Equal(12, (int)(await host.GetJsonAsync("/api/plans/Settings/Calibration"))["maxNumberOfIterations"]);
        Assert.NotEmpty(await host.GetJsonAsync("/api/plans/SpeedupFactors/UnknownIntel64/Threads"));
        Assert.Equal("Generic SAS 12G", (string)Assert.Single(await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Controllers"))["definition"]["name"]);
        // The removal of disk sdb persists in the shared database.
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Disks/sdb", HttpMethod.Delete);
        // The CPU part set by hand to another catalogue entry.
        var discovered = (await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Cpu"))["discoveredType"];
        // The discoveredType read just before is sent back unchanged, so only the definition
        // changes, to catalogue id 2. The next read expects that entry to be Generic EPYC 3.0.
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Cpu", HttpMethod.Put, new { definition = 2, discoveredType = discovered });
        Assert.Equal("Generic EPYC 3.0", (string)(await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Cpu"))["definition"]["name"]);
        // Live metrics of the system over the last day, a point per interval size.
        var day = $"startTime={DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds()}&endTime={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        foreach (var size in new[] { 300, 3600 })
        {
            var dates = (await host.GetJsonAsync($"/api/plans/Systems/{db01}/Groups/CPU/Metrics/Usage?{day}&intervalSize={size}"))["data"].Select(x => (long)x["date"]).ToList();
            // With one point per size seconds, consecutive dates in Unix milliseconds lie
            // size*1000 apart: 300 gives 300000 and 3600 gives 3600000. The answer needs at least
            // two points, or dates[1] throws.
            Assert.Equal(size * 1000L, dates[1] - dates[0]);
        }
        // A cloud instance's profile: the catalogue entry set by hand, the type the engine discovered.
        var vm = await host.SystemIdAsync("app-vm01");
        // The Azure entry is found by name, since the test cannot know its id in advance.
        var azure = (long)(await host.GetJsonAsync("/api/plans/Hardware/Instances")).Single(x => (string)x["name"] == "Standard_D2s_v3")["id"];
        await host.GetJsonAsync($"/api/plans/Systems/{vm}/Profile/Instances", HttpMethod.Put, new { definition = azure });
        var instance = await host.GetJsonAsync($"/api/plans/Systems/{vm}/Profile/Instances");
        // The definition follows the hand-set Standard_D2s_v3, while discoveredType still reports
        // D4s v5. So setting the definition leaves the discovered type as it was.
        Assert.Equal(("Standard_D2s_v3", "D4s v5"), ((string)instance["definition"]["name"], (string)instance["discoveredType"]["type"]));
        Assert.NotEmpty(await host.GetJsonAsync("/api/plans/Intervals"));
    }

    [Fact]
    public async Task PlanIsCreatedValidatedSolvedAndItsResultsRead()
    {
        // Both systems get their profiles assigned here, so the plan does not rely on profile
        // state left behind by other tests sharing the server.
        var db01 = await host.SystemIdAsync("db01");
        var esx02 = await host.SystemIdAsync("esx02");
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Assign", HttpMethod.Post);
        await host.GetJsonAsync($"/api/plans/Systems/{esx02}/Profile/Assign", HttpMethod.Post);
        // Two systems whose load grows by 60 % a year, past the CPU's capacity in the second.
        var plan = await CreatedAsync("/api/plans/Plans", "/api/plans/Plans", new
        {
            name = "Plan " + Guid.NewGuid().ToString("N"), description = "two years",
            steps = new { stepType = "Year", stepCount = 2, startYear = 2027 },
            solverSystems = new object[]
            {
                new { id = db01, name = "db01", platform = "linux", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                    selectedWorkloadSet = "Business", workloads = Array.Empty<object>(), vmList = Array.Empty<object>() },
                new { id = esx02, name = "esx02", platform = "vmware_host", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                    workloads = Array.Empty<object>(), vmList = Array.Empty<object>() },
            },
            events = new[] { new { id = 1, name = "grow", step = 1, stepEnd = 2, growth = 60, growthType = "PerStepCompound",
                order = new[] { new { step = 1, order = 1 }, new { step = 2, order = 1 } } } },
        });
        // CreatedAsync has already checked that the Location header points at this id.
        var planId = (int)plan["id"];
        // The creation is in the audit log.
        Assert.Contains(Directory.GetFiles(host.AuditDirectory), x => ReadShared(x).Contains("\"eventType\":\"plancreation\""));
        Assert.Equal("two years", (string)(await host.GetJsonAsync($"/api/plans/Plans/{planId}"))["description"]);
        // The creation reply itself is edited and sent back whole with PUT.
        plan["description"] = "three years";
        Assert.Equal("three years", (string)(await host.GetJsonAsync($"/api/plans/Plans/{planId}", HttpMethod.Put, plan))["description"]);
        // Validate only has to answer with a success code; its content is not checked here.
        await host.GetJsonAsync($"/api/plans/Plans/{planId}/Validate");

        // Solve starts a background job and answers with its jobId. WaitForJobAsync polls it every
        // half second, 60 times at most, and returns the last status it saw.
        var jobId = (int)(await host.GetJsonAsync($"/api/plans/Plans/{planId}/Solve", HttpMethod.Post))["jobId"];
        Assert.Equal("Succeeded", await host.WaitForJobAsync(jobId));
        Assert.Contains(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems"), x => (string)x["id"] == db01);
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Risk"));
        Assert.Contains("Orders", (await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Workloads")).ToString());
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Groups"));
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Throughput"));
        Assert.NotEmpty(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Workloads/Orders/Steps"));
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Workloads/Orders/Steps/1"));
        var advice = (await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Advice"))["data"];
        // Every advice entry must be CapacityExceeded at problem step 2. An empty list would also
        // pass Assert.All, so the next line requires entries for both db01 and esx02.
        Assert.All(advice, x => Assert.Equal(("CapacityExceeded", 2), ((string)x["adviceCode"], (int)x["problemStep"])));
        Assert.Equal(["db01", "esx02"], advice.Select(x => (string)x["system"]).Distinct().Order());
        Assert.Equal(2, (await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Notes")).Count());
        // The CPU by workload and IO groups of the result, and the resources of a step.
        var result = $"/api/plans/Jobs/{jobId}/Systems/{db01}";
        Assert.Equal(["CPUbyWL", "IO"], (await host.GetJsonAsync($"{result}/Groups")).Select(x => (string)x["name"]));
        Assert.Contains("Orders", (await host.GetJsonAsync($"{result}/Groups/CPUbyWL/Metrics/Busy")).ToString());
        Assert.Contains("sda", (await host.GetJsonAsync($"{result}/Groups/IO/Metrics/Busy/Devices")).ToString());
        Assert.NotNull(await host.GetJsonAsync($"{result}/Groups/IO/Metrics/Busy/Devices/sda"));
        Assert.NotNull(await host.GetJsonAsync($"{result}/Workloads/Orders/Steps/1/Resources"));

        // Cancelling the finished job removes it and its result.
        await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Cancel", HttpMethod.Post);
        Assert.Equal(HttpStatusCode.NotFound, await host.StatusAsync(HttpMethod.Get, $"/api/plans/Jobs/{jobId}"));

        await host.GetJsonAsync($"/api/plans/Plans/{planId}", HttpMethod.Delete);
        Assert.Equal(HttpStatusCode.NotFound, await host.StatusAsync(HttpMethod.Get, $"/api/plans/Plans/{planId}"));
        // A default time period asked without its earliest allowed time is invalid input.
        Assert.Equal(HttpStatusCode.BadRequest, await host.StatusAsync(HttpMethod.Get, $"/api/plans/Systems/{db01}/DefaultTimePeriod"));
        // Thirty days back, in Unix milliseconds, given as earliestAllowedTime makes the same
        // request valid.
        var earliest = DateTimeOffset.UtcNow.AddDays(-30).ToUnixTimeMilliseconds();
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Systems/{db01}/DefaultTimePeriod?earliestAllowedTime={earliest}"));
    }

    [Fact]
    public async Task PlanEventsAreReadBackAsTheirKinds()
    {
        var db01 = await host.SystemIdAsync("db01");
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Assign", HttpMethod.Post);
        // Three events of different kinds go into one plan, each with its own fields. The first
        // has cpuId, the second has namePrefix with numberOfCopies, and the third has a list of
        // systems.
        var planId = (int)(await host.GetJsonAsync("/api/plans/Plans", HttpMethod.Post, new
        {
            name = "Events " + Guid.NewGuid().ToString("N"),
            steps = new { stepType = "Year", stepCount = 2, startYear = 2027 },
            solverSystems = new[] { new { id = db01, name = "db01", platform = "linux", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                selectedWorkloadSet = "Business", workloads = Array.Empty<object>(), vmList = Array.Empty<object>() } },
            events = new object[]
            {
                new { id = 15, name = "cpu", step = 1, cpuId = 2, system = db01, order = new[] { new { step = 1, order = 1 } } },
                new { id = 22, name = "copy", step = 1, system = db01, namePrefix = "dbcopy", numberOfCopies = 2, order = new[] { new { step = 1, order = 2 } } },
                new { id = 21, name = "remove", step = 2, systems = new[] { db01 }, order = new[] { new { step = 2, order = 1 } } },
            },
        }))["id"];

        // The events are keyed by id (15, 22 and 21) so each can be checked for the fields of its
        // kind. A duplicate id in the answer would make ToDictionary throw.
        var events = (await host.GetJsonAsync($"/api/plans/Plans/{planId}"))["events"].ToDictionary(x => (int)x["id"]);
        Assert.Equal(2, (int)events[15]["cpuId"]);
        Assert.Equal(("dbcopy", 2), ((string)events[22]["namePrefix"], (int)events[22]["numberOfCopies"]));
        Assert.Equal([db01], events[21]["systems"].Select(x => (string)x));
        // A valid plan is answered with no validation results.
        Assert.Null(await host.GetJsonAsync($"/api/plans/Plans/{planId}/Validate"));
    }

    [Fact]
    public async Task AWorkloadMovedOntoAHostIsFoundOnItsVirtualMachine()
    {
        var (db01, esx02, web02) = (await host.SystemIdAsync("db01"), await host.SystemIdAsync("esx02"), await host.SystemIdAsync("web02"));
        // Both events use id 6. The second event names Orders on web02, which only gains it
        // through the first. The check below is that validation does not report Orders as not
        // found.
        var planId = (int)(await host.GetJsonAsync("/api/plans/Plans", HttpMethod.Post, new
        {
            name = "Move " + Guid.NewGuid().ToString("N"),
            steps = new { stepType = "Year", stepCount = 2, startYear = 2027 },
            solverSystems = new object[]
            {
                new { id = db01, name = "db01", platform = "linux", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                    selectedWorkloadSet = "Business", workloads = new[] { new { name = "Orders" } }, vmList = Array.Empty<object>() },
                new { id = esx02, name = "esx02", platform = "vmware_host", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                    workloads = Array.Empty<object>(), vmList = new[] { new { id = web02, name = "web02", platform = "vmware_guest", type = "Vm" } } },
            },
            // Orders goes to the host's virtual machine in the first step and comes back from it in the second.
            events = new object[]
            {
                new { id = 6, name = "there", step = 1, destination = esx02, destinationVm = web02, workloads = new[] { new { system = db01, name = "Orders" } },
                    order = new[] { new { step = 1, order = 1 } } },
                new { id = 6, name = "back", step = 2, destination = db01, workloads = new[] { new { system = web02, name = "Orders" } },
                    order = new[] { new { step = 2, order = 1 } } },
            },
        }))["id"];

        // Validate may answer with no body, which GetJsonAsync returns as null, hence the fallback
        // to an empty string.
        Assert.DoesNotContain("was not found", (await host.GetJsonAsync($"/api/plans/Plans/{planId}/Validate"))?.ToString() ?? "");
    }

    [Fact]
    public async Task DemandsPlansFromDemandsCatalogueUploadAndJobs()
    {
        // The demand goes through create, read, update and delete. growthRate is cast to decimal,
        // so 10 and 12 compare exactly.
        var demand = await CreatedAsync("/api/plans/Demands", "/api/plans/Demands", new
        {
            name = "Season " + Guid.NewGuid().ToString("N")[..8], service = "Web", growthRate = 10, growthType = "PerStepCompound",
            startMonth = 1, startYear = 2027, endMonth = 6, endYear = 2027,
        });
        var demandPath = $"/api/plans/Demands/{(int)demand["id"]}";
        Assert.Equal(10m, (decimal)(await host.GetJsonAsync(demandPath))["growthRate"]);
        demand["growthRate"] = 12;
        Assert.Equal(12m, (decimal)(await host.GetJsonAsync(demandPath, HttpMethod.Put, demand))["growthRate"]);
        await host.GetJsonAsync(demandPath, HttpMethod.Delete);
        Assert.DoesNotContain(await host.GetJsonAsync("/api/plans/Demands"), x => (int)x["id"] == (int)demand["id"]);
        // The plan made from the demands is created as a plan, and answered with its address.
        var plan = await CreatedAsync("/api/plans/DemandPlans", "/api/plans/Plans", new
        {
            name = "From demands " + Guid.NewGuid().ToString("N")[..8], group = "Databases",
            steps = new { stepType = "Month", stepCount = 6, startMonth = 1, startYear = 2027 }, events = Array.Empty<object>(),
        });
        Assert.Contains(await host.GetJsonAsync("/api/plans/Plans"), x => (int)x["id"] == (int)plan["id"]);

        // A newer catalogue is uploaded and imported by the job the API starts.
        var lines = File.ReadAllLines("Files/tq.tqm").Where(x => !x.Contains("Uploaded 3.2")).ToList();
        // The third space-separated field of the header is parsed as a number and raised by one,
        // for example 41 becomes 42, so the upload counts as newer. A header with fewer than three
        // fields would throw here.
        var header = lines[0].Split(' ');
        header[2] = (int.Parse(header[2]) + 1).ToString();
        // Lines naming Uploaded 3.2 were dropped on reading, so that entry appears exactly once,
        // at the end. The final empty element ends the text with a newline.
        var catalogue = string.Join("\n", [string.Join(' ', header), .. lines.Skip(1), "CPU LINUX_SERIES \"Uploaded 3.2\" 1 4 1 3200 1.2 1.0", ""]);
        // The catalogue is sent as the multipart field named file, with the file name tq.tqm.
        using var form = new MultipartFormDataContent { { new StringContent(catalogue), "file", "tq.tqm" } };
        // The upload has to be answered 200. The import runs as a separate job, which is started
        // next and must end as Succeeded.
        Assert.Equal(HttpStatusCode.OK, await host.StatusAsync(HttpMethod.Post, "/api/plans/Config/Files", form));
        var importJob = (int)(await host.GetJsonAsync("/api/plans/Hardware/import", HttpMethod.Post))["jobId"];
        Assert.Equal("Succeeded", await host.WaitForJobAsync(importJob));
        Assert.Contains(await host.GetJsonAsync("/api/plans/Hardware/Cpu"), x => (string)x["name"] == "Uploaded 3.2");

        // A job run by its name, then cancelled and deleted.
        var cleared = (int)(await host.GetJsonAsync("/api/plans/Jobs/ClearSystemModelInputCache/Execute", HttpMethod.Post))["jobId"];
        Assert.Equal("Succeeded", await host.WaitForJobAsync(cleared));
        await host.GetJsonAsync($"/api/plans/Jobs/{cleared}", HttpMethod.Delete);
        // Executing a job name the server does not know is answered with 404.
        Assert.Equal(HttpStatusCode.NotFound, await host.StatusAsync(HttpMethod.Post, "/api/plans/Jobs/NoSuchJob/Execute"));
    }

    /// <summary>
    /// Posts a new item, which must be answered 201 with the address of the item by its id.
    /// </summary>
    private async Task<Newtonsoft.Json.Linq.JToken> CreatedAsync(string path, string createdUnder, object body)
    {
        // SendAsync is used instead of GetJsonAsync, because the status must be exactly 201 and
        // the Location header has to be read.
        using var response = await host.SendAsync(HttpMethod.Post, path, host.Token(ApiServerHost.FullAccess, ApiServerHost.AllPermissions),
            new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json"));
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == HttpStatusCode.Created, $"POST {path}: {(int)response.StatusCode} {text}");
        var created = Newtonsoft.Json.Linq.JToken.Parse(text);
        // Location must be createdUnder plus the new id, for example /api/plans/Plans/7 for id 7.
        // This is how demand plans are shown to be answered under /api/plans/Plans.
        Assert.Equal($"{createdUnder}/{(int)created["id"]}", response.Headers.Location?.AbsolutePath);
        return created;
    }

    private static string ReadShared(string path)
    {
        // FileShare.ReadWrite lets the file be opened while the server's audit logger still has it
        // open for writing. A read that denies writers could fail with a sharing violation.
        using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }
}
