/*
 * Connection settings for the broker. The defaults point to localhost on port 5672 with path "/".
 * The user name and password carry a Secured attribute naming a key. Receiver starts out null.
 */
using System.Collections.Generic;
using Extensions.Cryptography.Attributes;
using SslOptions = Core.Configuration.SslOptions;

namespace MqConnector.Configuration
{
  public class MqOptions
  {
    public string Host { get; set; } = "localhost";
    public int Port { get; set; } = 5672;
    [Secured("pass.key")] public string UserName { get; set; }
    [Secured("pass.key")] public string Password { get; set; }
    public bool UseSecure { get; set; } = false;
    public SslOptions Ssl { get; set; } = new SslOptions();
    public string Path { get; set; } = "/";
    public MqReceiverOptions Receiver { get; set; }
    public IList<MqQueueOptions> Queues { get; set; } = new List<MqQueueOptions>();
  }
}
