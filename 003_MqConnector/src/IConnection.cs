/*
 * Contract wrapping an AMQP library connection with the factory used to recreate it, its closed
 * state, and closing with millisecond timeouts defaulting to 60000.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;

namespace MqConnector
{
    public interface IConnection : IDisposable
    {
        Connection Connection { get; }
        bool DisableServerCertValidation { get; set; }
        IConnectionFactory Factory { get; }
        bool IsClosed { get; }
        void Close(int waitUntilEnded = 60000, Error error = null);
        Task CloseAsync(int timeout = 60000);
    }
}
