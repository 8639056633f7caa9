/*
 * Settings for request logging: whether bodies are logged, paths to include (default "/api") and
 * exclude, a body length of 250, and the logger name.
 */
using System.Collections.Generic;

namespace Extensions.Logging;

public class RequestLoggingOptions
{
    public bool LogBody { get; set; }
    public IList<string> Include { get; set; } = new List<string>() { "/api" };
    public IList<string> Exclude { get; set; } = new List<string>();

    public int BodyLength { get; set; } = 250;

    public string LoggerName { get; set; } = "RequestLogging";

}
