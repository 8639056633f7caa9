/*
 * Settings for one named queue; Sender starts with default values, while Receiver starts out null.
 */
namespace MqConnector.Configuration
{
  public class MqQueueOptions
  {
    public string Name { get; set; }
    public MqReceiverOptions Receiver { get; set; }
    public MqSenderOptions Sender { get; set; } = new MqSenderOptions();
  }
}
