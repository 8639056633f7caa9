/*
 * Contract for receiving on a link. It settles messages with Accept, Release or Reject, and
 * receives by pulling with Receive or by pushing through Start with credit and a callback. It also
 * manages credit, opens and closes with optional millisecond timeouts, and reports its queue name.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;

namespace MqConnector
{
    public interface IReceiverLink : ILink, IDisposable
    {
        void Accept(Message message);
        Message Receive(int? timeout = null);
        Task<Message> ReceiveAsync(int? timeout = null);
        void Start(int? credit = null, MessageCallback onMessage = null);
        void SetCredit(int credit, bool autoRestore = true);
        void Release(Message message);
        void Reject(Message message, Error error = null);
        void Open(int? waitUntilEnded = null);
        Task OpenAsync(int? waitUntilEnded = null);
        void Close(int? waitUntilEnded = null, Error error = null);
        Task CloseAsync(int? timeout = null);
        string QueueName { get; }
    }
}
