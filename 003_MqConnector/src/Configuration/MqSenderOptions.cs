/*
 * Sender link settings; the timeouts are in milliseconds and default to 60000, which is one
 * minute.
 */
namespace MqConnector.Configuration
{
  public class MqSenderOptions
  {
    public string Name { get; set; }
    public string Address { get; set; }
    public int OpenTimeout { get; set; } = 60000;
    public int CloseTimeout { get; set; } = 60000;
    public int MessageTimeout { get; set; } = 60000;
  }
}
