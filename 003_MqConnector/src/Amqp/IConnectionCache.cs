using System;
using Amqp;

namespace MqConnector.Amqp
{
    /// <summary>
    /// The open connections, one per broker address.
    /// </summary>
    public interface IConnectionCache : IDisposable
    {
        bool TryGetValue(Address address, out IConnection connection);

        IConnection this[Address address] { get; set; }
    }
}
