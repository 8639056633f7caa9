/*
 * Contract for sending on a link: send with an outcome callback, block with an optional
 * millisecond timeout, or send asynchronously, plus open and close with optional timeouts.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;

namespace MqConnector
{
    public interface ISenderLink : ILink, IDisposable
    {
        void Send(Message message, OutcomeCallback callback, object state);
        void Send(Message message, int? millisecondsTimeout = null);
        Task SendAsync(Message message);

        void Open(int? waitUntilEnded = null);
        Task OpenAsync(int? timeout = null);
        void Close(int? waitUntilEnded = null, Error error = null);
        Task CloseAsync(int? timeout = null);
    }
}
