// Stand-in for the remote analytic engine: its settings.
namespace AnalyticEngine;

public class EngineSettings
{
    public string Address { get; set; } = "amqp://127.0.0.1:5672";

    /// <summary>
    /// Requests here get one reply, from the first host.
    /// </summary>
    public string RequestQueue { get; set; }

    /// <summary>
    /// Requests here are broadcast: every host replies.
    /// </summary>
    public string ControlTopic { get; set; }

    public string SolverQueue { get; set; } = "solverQueue";

    public List<string> Hosts { get; set; } = [];

    public string DataFile { get; set; } = "data.json";
}
