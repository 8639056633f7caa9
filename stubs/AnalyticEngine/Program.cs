// Stand-in for the remote analytic engine and solver: an AMQP 1.0 listener that answers the
// requests of the API server's services from the data file beside it.
using AnalyticEngine;
using Newtonsoft.Json;

var directory = AppContext.BaseDirectory;
var settingsPath = args.Length > 0 ? args[0] : Path.Combine(directory, "appsettings.json");
var settings = JsonConvert.DeserializeObject<EngineSettings>(File.ReadAllText(settingsPath));
var data = JsonConvert.DeserializeObject<EngineData>(File.ReadAllText(Path.Combine(directory, settings.DataFile)));

using var broker = new Broker(settings, new Engine(settings, data));
broker.Open();
Console.WriteLine($"Analytic engine stand-in listening on {settings.Address}.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;
