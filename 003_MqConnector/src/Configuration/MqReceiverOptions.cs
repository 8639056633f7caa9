/*
 * Receiver link settings. The three timeouts are in milliseconds and default to 60000, and Credit
 * defaults to 200.
 */
namespace MqConnector.Configuration
{
  public class MqReceiverOptions
  {
    public string Name { get; set; }
    public string Address { get; set; }
    public int OpenTimeout { get; set; } = 60000;
    public int CloseTimeout { get; set; } = 60000;
    public int MessageTimeout { get; set; } = 60000;
    public int Credit { get; set; } = 200;
  }
}
